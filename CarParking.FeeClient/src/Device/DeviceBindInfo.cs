/*
 * Connection parameters for one lane camera, which DeviceSessionManager fills from the lane record
 * and camera options and passes to the camera factory. Fields left unset keep the defaults below,
 * including LED type 2.
 */
namespace CarParking.FeeClient.Device;

/// <summary>后台下发的单路设备连接参数。</summary>
public sealed class DeviceBindInfo
{
    public int WayId { get; init; }
    public int ParkId { get; init; }
    public string Ip { get; init; } = "";
    public int Port { get; init; }
    public string User { get; init; } = "admin";
    public string Password { get; init; } = "admin";
    public int CameraType { get; init; }
    public string CameraKey { get; init; } = "";
    public string? DeviceSn { get; init; }
    public bool HasCamera { get; init; }
    public int LedType { get; init; } = 2;
}
