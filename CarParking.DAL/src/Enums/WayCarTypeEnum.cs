/*
 * Vehicle class a lane serves, with MotorVehicle at 0 and NonMotorVehicle at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("XingNengCheLiang")]
    public enum WayCarTypeEnum
    {
        //车道车辆类型（通行车类型（0：机动车，1：非机动车））

        [EnumDescription("JiDongChe")]
        MotorVehicle,

        [EnumDescription("FeiJiDongChe")]
        NonMotorVehicle
    }
}
