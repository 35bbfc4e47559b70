/*
 * Keeps ParkRemainLed as is under a model name, with no added members.
 */
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class ParkRemainLedModel : ParkRemainLed
    {
    }
}
