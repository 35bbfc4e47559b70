/*
 * Contract for building one lane camera session from a lane's camera binding info.
 */
namespace CarParking.FeeClient.Camera;

public interface ILaneCameraFactory
{
    ILaneCameraSession Create(LaneCameraBindInfo bind);
}
