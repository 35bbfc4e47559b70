/*
 * Contract for creating a device camera from a lane's device binding info.
 */
namespace CarParking.FeeClient.Device;

public interface IDeviceCameraFactory
{
    IDeviceCamera Create(DeviceBindInfo bind);
}
