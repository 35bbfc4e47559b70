/*
 * Entry policy for temporary vehicles once the car park is full, with Month at 0 and Stored at 1
 * by declaration order.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("LinShiCheLiang")]
    public enum TempCarFullCanInEnum
    {
        //临时车在停车场满了是否还允许进入？（0:满车时，月卡和储值车需要优先,临时车不让进入以保证月卡和储值车的停车位 1:临时车满了还允许进入，月卡车和储值车最后都会没位置）
        [EnumDescription("MRCDTXSZ")]
        Month,
        [EnumDescription("WCMWSYXYJR")]
        Stored
    }
}
