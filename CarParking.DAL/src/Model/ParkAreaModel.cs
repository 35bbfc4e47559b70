/*
 * Adds localized labels to a parking area: whether temporary cars may enter when the area is full,
 * whether the area's lot count is shown, and the lot upper limit mode.
 */
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using System.Text;

namespace CarParking.DAL.Model
{
    public class ParkAreaModel : ParkArea
    {
        public string TempCarFullCanInName { get { if (this.TempCarFullCanIn) return LocalizationHelper.GetString("YuanXu"); return LocalizationHelper.GetString("BuYuanXu"); } }
        public string ShowAreaLotName { get { if (this.ShowAreaLot == 1) return LocalizationHelper.GetString("XianShi"); return LocalizationHelper.GetString("BuXianShi"); } }
        public string LotUpperLimitName
        {
            get
            {
                // There are three cases: 0 gives YuanXuJinRu, 1 gives BuYuanXuJinRu, and any other
                // value, such as 2, gives LinShiCheBuYuanXuJinRu.
                if (this.LotUpperLimit == 0) return LocalizationHelper.GetString("YuanXuJinRu");
                else if (this.LotUpperLimit == 1) return LocalizationHelper.GetString("BuYuanXuJinRu");
                else return LocalizationHelper.GetString("LinShiCheBuYuanXuJinRu");
            }
        }
    }
}
