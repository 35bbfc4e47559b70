/*
 * Status snapshot raised by DeviceSessionManager each time a lane camera reports a status change.
 */
namespace CarParking.FeeClient.Device;

public sealed class DeviceStatusEventArgs : EventArgs
{
    public required int WayId { get; init; }
    public required string Status { get; init; }
    public bool IsConnected { get; init; }
}
