/*
 * Carries one lane's camera binding to a session; User and Password default to "admin", and the
 * factory ignores a binding whose HasCamera is false.
 */
namespace CarParking.FeeClient.Camera;

/// <summary>从服务端 WayInfo 映射的摄像头绑定。</summary>
public sealed class LaneCameraBindInfo
{
    public int WayId { get; init; }
    public string Ip { get; init; } = "";
    public int Port { get; init; }
    public CameraVendor Vendor { get; init; }
    public string User { get; init; } = "admin";
    public string Password { get; init; } = "admin";
    public string CameraKey { get; init; } = "";
    public bool HasCamera { get; init; }
}
