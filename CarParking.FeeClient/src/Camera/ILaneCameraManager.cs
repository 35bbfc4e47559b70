/*
 * Declares the manager that holds lane camera sessions by lane id, passes on their plate, status
 * and preview events, and sends local barrier and trigger commands.
 */
using Avalonia.Media.Imaging;
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Camera;

public interface ILaneCameraManager : IAsyncDisposable
{
    event EventHandler<PlateRecognizedEventArgs>? PlateRecognized;
    event EventHandler<CameraStatusEventArgs>? StatusChanged;
    event EventHandler<CameraPreviewEventArgs>? PreviewFrameReady;

    /// <summary>
    /// Callers pass the current lane list. GetSession returns a nullable session, so a lane id may
    /// have no session.
    /// </summary>
    Task SyncWaysAsync(IEnumerable<WayInfo> ways, CancellationToken ct = default);
    ILaneCameraSession? GetSession(int wayId);
    /// <summary>
    /// Each local command returns a bool success flag for the given lane id.
    /// </summary>
    Task<bool> TryLocalOpenAsync(int wayId, CancellationToken ct = default);
    Task<bool> TryLocalCloseAsync(int wayId, CancellationToken ct = default);
    Task<bool> TryLocalTriggerAsync(int wayId, CancellationToken ct = default);
}
