/*
 * Lists camera models by code, numbered 0 to 6, with description keys that repeat the member
 * names. ZS is 0, so an unset field reads as ZS.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("XiangJiXingHao")]
    public enum CameraTypeEnum
    {
        [EnumDescription("ZS")]
        ZS = 0,

        [EnumDescription("HX")]
        HX = 1,

        [EnumDescription("QY")]
        QY=2,

        [EnumDescription("ZS_HW")]
        ZS_HW = 3,

        [EnumDescription("HX_HW")]
        HX_HW=4,

        [EnumDescription("Card")]
        Card = 5,

        [EnumDescription("XLT")]
        XLT=6
    }
}
