/*
 * Declares the calls that report device events to the server: recognized plates, camera online and
 * offline changes for a lane and park, free-text data messages, and raw dictionary bodies.
 */
using CarParking.FeeClient.Device;

namespace CarParking.FeeClient.Services;

public interface IDeviceCallbackClient
{
    Task<PlateCallbackResult> ReportPlateAsync(DevicePlateEventArgs plate, string? userName = null, CancellationToken ct = default);
    Task ReportOnlineAsync(int wayId, int parkId, string ip, CancellationToken ct = default);
    Task ReportOfflineAsync(int wayId, int parkId, string ip, CancellationToken ct = default);
    Task ReportDataAsync(int wayId, int parkId, string ip, string message, string? plateNo = null, CancellationToken ct = default);
    /// <summary>
    /// Takes the same Dictionary payload type that the offline queue stores and hands to its flush
    /// sender.
    /// </summary>
    Task<PlateCallbackResult> PostRawAsync(Dictionary<string, object?> body, CancellationToken ct = default);
}
