/*
 * A two-valued flag for fields, with No at 0 and Yes at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ZiDuanZhuangTai")]
    public enum FieldStatusEnum
    {
        [EnumDescription("Fou")]
        No,

        [EnumDescription("Shi")]
        Yes
    }
}
