/*
 * Product kinds, with the monthly card at 0 and the temporary voucher at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChanPinLeiXing")]
    public enum ProductTypeEnum
    {
        // 产品类型（0:月卡 1:临时券）
        [EnumDescription("YueKa")]
        Month, //0:月卡

        [EnumDescription("LinTing")]
        Temp //1:临时券
    }
}
