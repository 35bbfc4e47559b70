/*
 * Entity Framework Core context with one DbSet per parking table, which also serves as the
 * IUnitOfWork, plus helpers for building query filters from expressions. PredicateBuilder joins
 * two Func<T,bool> lambdas into one. Compose uses ParameterRebinder to swap the second lambda's
 * parameters for the first's, so both bodies refer to one parameter, then wraps the merged body in
 * the first lambda's parameter list. Callers start a chain with True for And chains or False for
 * Or chains.
 */
using AutoMapper;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Data;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace CarParking.DAL
{
    public partial class ParkContext : DbContext, IUnitOfWork
    {
        #region Entity
        /// <summary>
        /// DbContext fills these public get/set DbSet properties when the context is constructed,
        /// so each one is non-null on a live instance.
        /// </summary>
        public DbSet<User> Users { get; set; }

        public DbSet<FeeRuleSection> FeeRuleSection { get; set; }

        public DbSet<Car> Car { get; set; }
        public DbSet<CardType> CardType { get; set; }

        public DbSet<CardAction> CardAction { get; set; }

        public DbSet<CardTypeArea> CardTypeArea { get; set; }

        public DbSet<FeeRule> FeeRule { get; set; }

        public DbSet<BlackCar> BlackCar { get; set; }
        public DbSet<CarFree> CarFree { get; set; }

        public DbSet<ParkingAbnormal> ParkingAbnormal { get; set; }
        public DbSet<ParkingOutRecord> ParkingOutRecord { get; set; }

        public DbSet<ParkingInRecord> ParkingInRecord { get; set; }

        public DbSet<ParkingAreaRecord> ParkingAreaRecord { get; set; }

        public DbSet<ParkingWarn> ParkingWarn { get; set; }

        public DbSet<ParkingFeeAnalysis> ParkingFeeAnalysis { get; set; }

        public DbSet<ParkingDiscount> ParkingDiscount { get; set; }

        public DbSet<ParkWayStopTime> ParkWayStopTime { get; set; }

        public DbSet<ParkWayGroup> ParkWayGroup { get; set; }
        public DbSet<ParkWayCard> ParkWayCard { get; set; }
        public DbSet<ParkWay> ParkWay { get; set; }
        public DbSet<ParkWayVoice> ParkWayVoice { get; set; }
        public DbSet<ParkSetting> ParkSetting { get; set; }
        public DbSet<ParkDevice> ParkDevice { get; set; }
        public DbSet<ParkRemainLed> ParkRemainLed { get; set; }
        public DbSet<OpenGateReason> OpenGateReason { get; set; }
        public DbSet<HandOver> HandOver { get; set; }

        public DbSet<UserWay> UserWay { get; set; }

        public DbSet<OpenGateRecord> OpenGateRecord { get; set; }

        public DbSet<Calendar> Calendar { get; set; }
        public DbSet<CarTypePara> CarTypePara { get; set; }

        public DbSet<CarConvert> CarConvert { get; set; }

        public DbSet<ParkSettingCard> ParkSettingCard { get; set; }

        public DbSet<CarVisitor> CarVisitor { get; set; }

        public DbSet<ParkingArrears> ParkingArrears { get; set; }
        public DbSet<ParkingFees> ParkingFees { get; set; }

        public DbSet<OrderRefund> OrderRefund { get; set; }

        public DbSet<Order> Order { get; set; }
        public DbSet<Sum> Sum { get; set; }
        public DbSet<ParkArea> ParkArea { get; set; }

        public DbSet<Role> Role { get; set; }
        public DbSet<RolePage> RolePage { get; set; }
        public DbSet<Page> Page { get; set; }



        public DbSet<Discount> Discount { get; set; }
        public DbSet<DiscountRecord> DiscountRecord { get; set; }

        public DbSet<DiscountTicket> DiscountTicket { get; set; }

        public DbSet<SystemLog> SystemLog { get; set; }

        public DbSet<WhiteCar> WhiteCar { get; set; }

        public DbSet<ParkingHour24> ParkingHour24 { get; set; }

        #endregion

        /// <summary>
        /// Static, so one value is shared by every ParkContext in the process rather than kept per
        /// instance.
        /// </summary>
        public static bool ifDbConfig = false;
        /// <summary>
        /// Static and readonly, so every instance that locks on it contends for the same monitor.
        /// </summary>
        private static readonly object DbInitLock = new();

        /// <summary>
        /// Private and sealed, so only ParkContext can use it; each property starts as an empty
        /// string, never null unless null is assigned.
        /// </summary>
        private sealed class LegacyColumnInfo
        {
            public string TableName { get; set; } = "";
            public string ColumnName { get; set; } = "";
            public string ColumnType { get; set; } = "";
            public string DataType { get; set; } = "";
        }
    }

    public class ParameterRebinder : ExpressionVisitor
    {
        /// <summary>
        /// Keys are the parameters to find and values are their replacements. ParameterExpression
        /// does not override Equals, so lookups match node identity, not parameter names.
        /// </summary>
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            // A null map becomes an empty one, so visiting returns the expression with nothing
            // substituted.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            // Visit walks the whole tree and rebuilds only the nodes whose children changed.
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            // Parameters missing from the map pass through unchanged, so only mapped parameters
            // are rewritten.
            if (map.TryGetValue(p, out var replacement))
            {
                p = replacement;
            }
            return base.VisitParameter(p);
        }
    }

    public static class PredicateBuilder
    {
        /// <summary>
        /// These are neutral seeds: x &amp; true and x | false both equal x, so True starts And
        /// chains and False starts Or chains.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>() { return f => true; }
        public static Expression<Func<T, bool>> False<T>() { return f => false; }

        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // Pairs parameters by position, mapping the second lambda's i-th parameter to the
            // first's. Example: with first c => c.A and second d => d.B, d maps to c and the
            // rebound body becomes c.B.
            var e = ParameterRebinder.ReplaceParameters(first.Parameters.Select((f, i) => new { f, s = second.Parameters[i] }).ToDictionary(p => p.s, p => p.f), second.Body);
            // The merged body takes the first lambda's parameters, so the example above yields c
            // => c.A op c.B.
            return Expression.Lambda<T>(merge(first.Body, e), first.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.And is the non-short-circuit form. For example, True<T>() combined with p
            // => p.Id == 1 gives f => true & (f.Id == 1).
            return first.Compose(second, Expression.And);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Works like And, but merges with Expression.Or, which is also non-short-circuit.
            return first.Compose(second, Expression.Or);
        }
    }

}
