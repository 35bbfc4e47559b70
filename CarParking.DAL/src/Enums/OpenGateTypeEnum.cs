/*
 * Whether a gate was opened with no vehicle present (0) or with a vehicle present (1).
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("KaiZhiLeiXing")]
    public enum OpenGateTypeEnum
    {
        //开闸类型（0:无车开闸 1:有车开闸）

        [EnumDescription("WuCheKaiZha")]
        NoCar, //0:无车开闸

        [EnumDescription("YouCheKaiZha")]
        HasCar, //1:有车开闸
    }
}
