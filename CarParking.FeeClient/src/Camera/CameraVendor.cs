/*
 * Lists the camera vendor kinds a lane camera session reports, each with a fixed integer value.
 */
namespace CarParking.FeeClient.Camera;

public enum CameraVendor
{
    ZS = 0,
    HX = 1,
    QY = 2,
    ZS_HW = 3,
    HX_HW = 4,
    Card = 5,
    XLT = 6,
}
