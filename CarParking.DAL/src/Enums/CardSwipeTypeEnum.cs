/*
 * Four variants, A, W, Q and L, valued 0 to 3; A, at 0, is what an unset field holds.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ShuaKaSheBeiLeiXing")]
    public enum CardSwipeTypeEnum
    {
        [EnumDescription("A Kuan")]
        A = 0,

        [EnumDescription("W Kuan")]
        W = 1,

        [EnumDescription("Q Kuan")]
        Q = 2,

        [EnumDescription("L Kuan")]
        L = 3,
      }
}
