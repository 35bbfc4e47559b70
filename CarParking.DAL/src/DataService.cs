/*
 * Looks up single records and names by key for the rest of the data layer. Each call builds a
 * fresh repository and a PredicateBuilder predicate, then loads one match or a list. Name lookups
 * never return null: a missing record or a missing name gives an empty string. Entity lookups,
 * GetCarNoById and GetCarUserAddr can return null. GetAreaNameByWayId chains two lookups, and both
 * fee lookups go through GetLatestParkingFeesByOrderId.
 */
using System;
using System.Linq;
using CarParking.Comm.Extension;
using CarParking.DAL.Entity;
using CarParking.DAL.Repository;
using Serilog;

namespace CarParking.DAL
{
    public class DataService
    {
        /// <summary>
        /// Matches on CardNo, not on a record id, and hands back whatever the repository loads,
        /// which may be null when no card has that number.
        /// </summary>
        public static ParkSettingCard GetParkSettingCardById(int cardId)
        {
            var cardRepository = new ParkSettingCardRepository();
            var predicate = PredicateBuilder.True<ParkSettingCard>();
            predicate = predicate.And(p => p.CardNo == cardId);
            var parkSettingCard = cardRepository.Load(predicate);
            return parkSettingCard;
        }

        /// <summary>
        /// Returns an empty string both when no user has this id and when the user's UserName is
        /// null, so callers cannot tell the two apart.
        /// </summary>
        public static string GetUserNameById(int id)
        {
            string ret = "";
            var repository = new UserRepository();
            var predicate = PredicateBuilder.True<User>();
            predicate = predicate.And(p => p.Id == id);
            var user = repository.Load(predicate);
            if (user != null) ret = user.UserName ?? "";

            return ret;
        }

        /// <summary>
        /// Also called by GetAreaNameByWayId, which passes 0 when the lane is missing.
        /// </summary>
        public static string GetAreaNameById(int id)
        {
            string ret = "";
            var repository = new ParkAreaRepository();
            var predicate = PredicateBuilder.True<ParkArea>();
            predicate = predicate.And(p => p.Id == id);
            var ParkArea = repository.Load(predicate);
            if (ParkArea != null)
            {
                ret = ParkArea.AreaName ?? "";
            }
            return ret;
        }
        public static string GetWayNameById(int id)
        {
            string ret = "";
            var repository = new ParkWayRepository();
            var predicate = PredicateBuilder.True<ParkWay>();
            predicate = predicate.And(p => p.Id == id);
            var ParkWay = repository.Load(predicate);
            if (ParkWay != null)
            {
                ret = ParkWay.WayName ?? "";
            }
            return ret;


        }

        /// <summary>
        /// Runs two lookups: the lane by id, then its area by AreaId. A missing lane falls back to
        /// area id 0, which yields an empty string unless an area with id 0 exists.
        /// </summary>
        public static string GetAreaNameByWayId(int id)
        {
            string ret = "";
            var repository = new ParkWayRepository();
            var predicate = PredicateBuilder.True<ParkWay>();
            predicate = predicate.And(p => p.Id == id);
            var ParkWay = repository.Load(predicate);
            ret = GetAreaNameById(ParkWay?.AreaId ?? 0);
            return ret;
        }

        public static string GetFeeRuleNameById(int id)
        {
            string ret = "";
            var repository = new FeeRuleRepository();
            var predicate = PredicateBuilder.True<FeeRule>();
            predicate = predicate.And(p => p.Id == id);
            var feeRule = repository.Load(predicate);
            if (feeRule != null) ret = feeRule.FeeRuleName ?? "";
            return ret;
        }


        public static CardType GetCardTypeById(int id)
        {
            var repository = new CardTypeRepository();
            var predicate = PredicateBuilder.True<CardType>();
            predicate = predicate.And(p => p.Id == id);
            var type = repository.Load(predicate);
            return type;
        }

        /// <summary>
        /// Counts cars registered to a card, and a null list from the repository counts as 0.
        /// GetCarNumByTel and GetCarNumByParkSpace count the same way, by phone and by space.
        /// </summary>
        public static int GetCarNumByCard(int card)
        {
            var repository = new CarRepository();
            var predicate = PredicateBuilder.True<Car>();
            predicate = predicate.And(p => p.CardId == card);
            var list = repository.LoadEntities(predicate);
            if (list == null) return 0;
            return list.Count();
        }

        public static int GetCarNumByTel(string tel)
        {
            var repository = new CarRepository();
            var predicate = PredicateBuilder.True<Car>();
            predicate = predicate.And(p => p.UserTel == tel);
            var list = repository.LoadEntities(predicate);
            if (list == null) return 0;
            return list.Count();
        }

        public static int GetCarNumByParkSpace(string parkSpace)
        {
            var repository = new CarRepository();
            var predicate = PredicateBuilder.True<Car>();
            predicate = predicate.And(p => p.ParkSpace == parkSpace);
            var list = repository.LoadEntities(predicate);
            if (list == null) return 0;
            return list.Count();
        }

        /// <summary>
        /// Needs both card and plate to match, and returns the car's UserRemark, or null when no
        /// car matches.
        /// </summary>
        public static string GetCarUserAddr(int card, string carno)
        {
            var repository = new CarRepository();
            var predicate = PredicateBuilder.True<Car>();
            predicate = predicate.And(p => p.CardId == card && p.CarNo == carno);
            var info = repository.Load(predicate);
            return info?.UserRemark;
        }

        /// <summary>
        /// Returns null when no car has this id, unlike the name lookups above, which return an
        /// empty string.
        /// </summary>
        public static string GetCarNoById(int id)
        {
            var repository = new CarRepository();
            var predicate = PredicateBuilder.True<Car>();
            predicate = predicate.And(p => p.Id == id);
            var car = repository.Load(predicate);
            return car?.CarNo;
        }

        /// <summary>
        /// A plain pass-through, so both names return the newest fee row for the order.
        /// </summary>
        public static ParkingFees GetParkingFeesByOrderId(string id)
        {
            return GetLatestParkingFeesByOrderId(id);
        }

        /// <summary>
        /// A null, empty or blank order id returns null without querying. Otherwise, among several
        /// fee rows for one order, the one with the latest FeeTime wins: rows at 10:00 and 12:30
        /// give the 12:30 row, and no rows give null.
        /// </summary>
        public static ParkingFees GetLatestParkingFeesByOrderId(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;

            var repository = new ParkingFeesRepository();
            return repository.LoadEntities()
                .Where(p => p.OrderId == id)
                .OrderByDescending(p => p.FeeTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// Matches on RoleId rather than Id, and like the other name lookups gives an empty string
        /// when nothing matches.
        /// </summary>
        public static string GetRoleIdNameByRoleId(int roleId)
        {
            string roleName = "";
            var repository = new RoleRepository();

            var exp = PredicateBuilder.True<Role>();
            exp = exp.And(p => p.RoleId == roleId);
            var role = repository.Load(exp);

            if (null != role) roleName = role.RoleName ?? "";
            return roleName;
        }
        public static Discount GetDiscountById(int id)
        {
            var repository = new DiscountRepository();
            var predicate = PredicateBuilder.True<Discount>();
            predicate = predicate.And(p => p.Id == id);
            var type = repository.Load(predicate);
            return type;
        }

    }
}
