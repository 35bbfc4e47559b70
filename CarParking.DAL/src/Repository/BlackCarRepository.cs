/*
 * Looks up blacklisted vehicles by plate number by building a predicate that Load evaluates.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Request;
using System.Linq.Expressions;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 黑名单仓储
    /// </summary>
    public class BlackCarRepository : BaseRepository<BlackCar>, IRepository<BlackCar>
    {
        public BlackCar? FirstOrDefault(BlackCarRequest request)
        {
             Expression<Func<BlackCar, bool>> whereExpression = PredicateBuilder.True<BlackCar>();
            // A null or empty CarNo adds no condition, so Load receives the always-true predicate
            // from PredicateBuilder.True.
            if (!string.IsNullOrEmpty(request.CarNo))
            {
                whereExpression = whereExpression.And(o => o.CarNo == request.CarNo );
            }
            return this.Load(whereExpression);
        }
    }
}
