/*
 * Adds an entry-or-exit label to a gate-opening reason record.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System.Text;

namespace CarParking.DAL.Model
{
    public class OpenGateReasonModel : OpenGateReason
    {
        /// <summary>
        /// 进出类型
        /// </summary>
        public string IsOutName
        {
            get
            {
                // Only IsOut equal to 1 gives the ChuKou text; 0 and every other value give RuKou.
                if (this.IsOut == 1)
                {
                    return LocalizationHelper.GetString("ChuKou");
                }
                return LocalizationHelper.GetString("RuKou");
            }

        }
    }
}
