/*
 * Skip is 0 and Cover takes 1 implicitly; an unset value reads as Skip.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChongFuJianCe")]
    public enum CheckRepeatEnum
    {
        [EnumDescription("TGGCXXBGD")]
        Skip = 0,
        [EnumDescription("ZDFGYLCXX")]
        Cover
    }
}
