/*
 * Reads CardTypeArea rows for a card id and bulk-deletes rows by id.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CarParking.DAL.Repository
{
    public class CardTypeAreaRepository : BaseRepository<CardTypeArea>, IRepository<CardTypeArea>
    {

        
        public List<CardTypeArea> GetByCardId(int cardId)
        {
            return LoadEntities().Where(item => item.CardId == cardId).ToList();
        }

        public async Task<int> DeleteRange(List<int> ids)
        {
            // Commit runs only after DeleteRangeByIds completes. There is no try block, so a
            // failure from either call reaches the caller instead of producing a -1 result.
            var deleteCount = await DeleteRangeByIds(ids);
            UnitOfWork.Commit();
            return deleteCount;
        }
    }
}
