/*
 * One plate recognition from a lane camera, handed unchanged by DeviceSessionManager to its
 * PlateRecognized subscribers. WayId, Ip and PlateNo must be set when the object is created. Only
 * ImagePath can still be changed afterwards, and TimestampUtc defaults to the moment the object is
 * built.
 */
namespace CarParking.FeeClient.Device;

public sealed class DevicePlateEventArgs : EventArgs
{
    public required int WayId { get; init; }
    public int ParkId { get; init; }
    public required string Ip { get; init; }
    public required string PlateNo { get; init; }
    public int PlateColor { get; init; }
    public int PlateType { get; init; }
    public string? ImagePath { get; set; }
    /// <summary>识别小图本地路径。</summary>
    public string? SmallImagePath { get; init; }
    /// <summary>设备识别会话 ID。</summary>
    public string? ResultId { get; init; }
    /// <summary>设备 SN。</summary>
    public string? DeviceSn { get; init; }
    /// <summary>相机厂商类型。</summary>
    public int CameraType { get; init; }
    public bool IsIoTrigger { get; init; }
    public DateTime TimestampUtc { get; init; } = DateTime.UtcNow;
}
