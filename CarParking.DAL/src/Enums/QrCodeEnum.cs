/*
 * Whether a QR code is shown, with Hiden at 0 and Visible at 1.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ErWeiMa")]
    public enum QrCodeEnum
    {
        //是否显示二维码（0:不显示,1:显示）
        [EnumDescription("BuXianShiErWeiMa")]
        Hiden,
        [EnumDescription("XianShiErWeiMa")]
        Visible
    }
}
