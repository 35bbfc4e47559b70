/*
 * Lists vehicles for a card id and bulk-deletes vehicles by id.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 车辆仓储
    /// </summary>
    public class CarRepository : BaseRepository<Car>, IRepository<Car>
    {
        public async Task<int> DeleteRange(List<int> ids)
        {
            int successCount = 0;
            try
            {
               
                successCount = await DeleteRangeByIds(ids);

                this.UnitOfWork.Commit();
            }
            catch (Exception e)
            {
                // Any exception from the delete or the commit turns the result into -1. This lets
                // callers tell a failure apart from a count of 0.
                successCount = -1;
            }
            return successCount;
        }

        public List<Car> GetByCardId(int cardid)
        {
            return this.LoadEntities().Where(e=>e.CardId==cardid).ToList();
        }
    }
}
