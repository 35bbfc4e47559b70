/*
 * Stores ParkWayCard rows through BaseRepository and adds a bulk delete by id that commits at
 * once, plus a lookup of all rows for one card id.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.DAL.Repository
{
  public partial class ParkWayCardRepository : BaseRepository<ParkWayCard>, IRepository<ParkWayCard>
  {
    public async Task<int> DeleteRange(List<int> ids)
    {
      // The count comes from DeleteRangeByIds, and Commit on UnitOfWork runs right after the
      // delete and before that count is returned.
      var count = await this.DeleteRangeByIds(ids); this.UnitOfWork.Commit();
      return count;
    }
    public List<ParkWayCard> GetByCardId(int cardId)
    {
      return LoadEntities().Where(item => item.CardId == cardId).ToList();
    }
  }
}
