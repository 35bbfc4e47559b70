/*
 * Exposes CarConvert unchanged under the model namespace; it adds no members.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace CarParking.DAL.Model
{
    public class CarConvertModel : CarConvert
    {

    }
}
