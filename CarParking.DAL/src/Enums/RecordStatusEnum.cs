/*
 * Record validity, with Normal at 0 and Over at 1. Over shares its description key with
 * UsedStatusEnum.Invalid.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum RecordStatusEnum
    {
        // 记录状态（0:生效中 1:已失效）
        [EnumDescription("ShengXiaoZhong")]
        Normal, //0:生效中

        [EnumDescription("YiShiXiao")]
        Over //1:已失效
    }
}
