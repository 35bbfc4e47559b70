/*
 * Fetches card types either by id or by CardTypeEnum category.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 卡类型仓储
    /// </summary>
    public class CardTypeRepository : BaseRepository<CardType>, IRepository<CardType>
    {

        public CardType GetById(int Id)
        {
            // Starts from an always-true predicate and narrows it to the single Id, which Load
            // then evaluates.
            System.Linq.Expressions.Expression<Func<CardType, bool>> whereExpression = PredicateBuilder.True<CardType>();

            whereExpression = whereExpression.And(o => o.Id == Id);

            return Load(whereExpression);
        }

        public List<CardType> GetAll(Enums.CardTypeEnum type)
        {
            // Filters on the Cardtype property, so only card types of the given category come back
            // in the list.
            return LoadEntities().Where(e => e.Cardtype == type).ToList();
        }
    }
}
