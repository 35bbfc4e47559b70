/*
 * Picks the camera for a lane binding. It returns no camera when the binding has none or lacks an
 * IP, and a stub for QY off Windows. Every other case, on any platform, gets the SDK bridge.
 */
using CarParking.FeeClient.Camera;
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Device;

public sealed class ServiceBridgeDeviceCameraFactory : IDeviceCameraFactory
{
    private readonly FeeClientOptions _options;

    public ServiceBridgeDeviceCameraFactory(FeeClientOptions options)
    {
        _options = options;
    }

    public IDeviceCamera? Create(DeviceBindInfo bind)
    {
        // A blank IP counts as no camera even when HasCamera is set.
        if (!bind.HasCamera || string.IsNullOrWhiteSpace(bind.Ip))
        {
            return null;
        }

        if (!OperatingSystem.IsWindows())
        {
            if (CameraVendorHelper.FromInt(bind.CameraType) == CameraVendor.QY)
            {
                return new StubDeviceCamera(bind, Localization.LocalizationService.Instance["Cam.QyLinuxStub"]);
            }

            // 硬件：统一桥接，由 SDK 加载层按 RID 尝试对应 .so（仍可能失败，但不与 TCP Stub 混用）。
            return new ServiceBridgeDeviceCamera(bind, _options);
        }

        return new ServiceBridgeDeviceCamera(bind, _options);
    }
}
