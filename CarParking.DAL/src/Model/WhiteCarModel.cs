/*
 * Adds the enum description text of CheckType, read again on every access.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
	/// 白名单
	/// </summary>
	public class WhiteCarModel : WhiteCar
    {
        public string CheckTypeName
        {
            get
            {
                return EnumDescription.GetFieldText(CheckType);
            }
        }
    }
}
