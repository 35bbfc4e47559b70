/*
 * Lists park-setting card rows for a card number and bulk-deletes them by id.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 停车场卡类型设置仓储
    /// </summary>
    public class ParkSettingCardRepository : BaseRepository<ParkSettingCard>, IRepository<ParkSettingCard>
    {

        public List<ParkSettingCard> GetByCardId(int cardid)
        {
            // The cardid argument is compared against CardNo, not against an Id field.
            return this.LoadEntities().Where(e=>e.CardNo==cardid).ToList();
        }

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
                // A failure in either the delete or the commit yields -1 in place of a count.
                successCount = -1;
            }
            return successCount;
        }
    }
}
