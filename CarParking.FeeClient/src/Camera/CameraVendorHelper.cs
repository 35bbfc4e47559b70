/*
 * Turns the camera type number a lane carries (the numbering of CameraTypeEnum) into a
 * CameraVendor and names it: ShortCode gives the code shown on lane cards and in the vendor picker,
 * DisplayName the vendor's name for status lines. NormalizeForConfig maps a stored type onto one of
 * the four vendors the lane editor offers (ZS, HX, QY, XLT), folding the HW variants into their
 * base vendor and anything else into ZS.
 */
namespace CarParking.FeeClient.Camera;

public static class CameraVendorHelper
{
    /// <summary>未知的类型编号按 ZS 处理（与相机类型 0 一致）。</summary>
    public static CameraVendor FromInt(int cameraType)
        => Enum.IsDefined(typeof(CameraVendor), cameraType) ? (CameraVendor)cameraType : CameraVendor.ZS;

    public static string ShortCode(CameraVendor vendor) => vendor switch
    {
        CameraVendor.ZS => "ZS",
        CameraVendor.HX => "HX",
        CameraVendor.QY => "QY",
        CameraVendor.ZS_HW => "ZS_HW",
        CameraVendor.HX_HW => "HX_HW",
        CameraVendor.Card => "CARD",
        CameraVendor.XLT => "XLT",
        _ => vendor.ToString()
    };

    public static string DisplayName(CameraVendor vendor) => vendor switch
    {
        CameraVendor.ZS => "臻识",
        CameraVendor.HX => "华夏",
        CameraVendor.QY => "芊熠",
        CameraVendor.ZS_HW => "臻识(HW)",
        CameraVendor.HX_HW => "华夏(HW)",
        CameraVendor.Card => "安卓控制卡",
        CameraVendor.XLT => "信路通",
        _ => vendor.ToString()
    };

    /// <summary>车道配置只提供 ZS / HX / QY / XLT 四种。</summary>
    public static CameraVendor NormalizeForConfig(int cameraType) => FromInt(cameraType) switch
    {
        CameraVendor.HX or CameraVendor.HX_HW => CameraVendor.HX,
        CameraVendor.QY => CameraVendor.QY,
        CameraVendor.XLT => CameraVendor.XLT,
        _ => CameraVendor.ZS
    };
}
