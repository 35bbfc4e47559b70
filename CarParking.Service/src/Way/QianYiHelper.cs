/*
 * Translates a plate type id from an older numbering into the current CarNoType value, remapping
 * ids 7 and 10 through 15 and returning every other id unchanged.
 */
using CarParking.DAL.Enums;

namespace CarParking.Service.Way
{
    /// <summary>
    /// 车牌类型转换/迁移助手
    /// </summary>
    public class QianYiHelper
    {
        /// <summary>
        /// 车牌类型id转换
        /// </summary>
        /// <param name="carNoType"></param>
        /// <returns></returns>
        public static int GetCarNoType(int carNoType)
        {
            switch (carNoType)
            {
                case 7:
                    return (int)CarNoType.CarNoTypeNong;//15
                case 10:
                    return (int)CarNoType.CarNoTypeBlack;//7
                case 11:
                case 12:
                    return (int)CarNoType.CarNoTypeNewEnergyBlack;//19
                case 13:
                case 14:
                    return (int)CarNoType.CarNoTypeNewEnergyGreen;//10
                case 15:
                    return (int)CarNoType.CarNoTypeNewEnergyYellow;//18
                default:
                    break;
            }

            // Ids outside the remapped set fall through to here, so for example 3 comes back as 3
            // and 16 as 16.
            return carNoType;
        }
    }
}
