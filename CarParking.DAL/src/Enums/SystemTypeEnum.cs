/*
 * Which management client is in use, with AvaloinaManager at 0 and WebManager at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("XiTongLeiXing")]
    public enum SystemTypeEnum
    {
        //系统类型（Avaloina管理端-0；web管理端-1）
        [EnumDescription("AvaloinaGuanLiDuan")]
        AvaloinaManager,

        [EnumDescription("WebGuanLiDuan")]
        WebManager
    }
}
