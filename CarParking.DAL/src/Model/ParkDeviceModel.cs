/*
 * Reuses ParkDevice as is under a model name, with nothing added.
 */
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class ParkDeviceModel : ParkDevice
    {
    }
}
