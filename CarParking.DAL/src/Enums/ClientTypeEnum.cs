/*
 * Client channels numbered explicitly from 0 to 5, from H5 to Cash, with Unkown set apart at 99.
 * H5 is 0, so it is also the value of an unset field.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("KeHuDuanLeiXing")]
    public enum ClientTypeEnum
    {
        [EnumDescription("H5")]
        H5 = 0,

        [EnumDescription("WeiXin")]
        Wechat = 1,

        [EnumDescription("ZhiFuBao")]
        Alipay = 2,

        [EnumDescription("App")]
        App = 3,

        [EnumDescription("POS")]
        POS = 4,

        [EnumDescription("XianJinZhiFu")]
        Cash = 5,

        [EnumDescription("WeiZhi")]
        Unkown = 99,
    }
}
