/*
 * Adds display strings to a user record: creation and last-login timestamps formatted through
 * Formatter, and a role name that is looked up for any RoleId other than 0.
 */
using System.Text;
using CarParking.DAL.Entity;
using CarParking.Comm;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;

namespace CarParking.DAL.Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserModel : User
    {
        public string DateCreatedName
        {
            get
            {
                return Formatter.DateToString(DateCreated.FromUnixTimeStamp());
            }
        }

        public string LoginDateName
        {
            get
            {
                return Formatter.DateToString(LoginDate.FromUnixTimeStamp());
            }
        }

        public string RoleIdName
        {
            get
            {
                // RoleId 0 skips the lookup and shows the localized string keyed ChaoJiGuanLiYuan,
                // so a user with no role row still gets a name.
                if (this.RoleId != 0)
                {
                    return DataService.GetRoleIdNameByRoleId(this.RoleId);
                }
                else
                {
                    return LocalizationHelper.GetString("ChaoJiGuanLiYuan");
                }
            }
        }
    }
}
