/*
 * Reads the sections belonging to a fee rule and bulk-deletes sections by id.
 */
using CarParking.DAL.Base;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Repository
{
    /// <summary>
    /// 收费规则区间表仓储
    /// </summary>
    public class FeeRuleSectionRepository : BaseRepository<FeeRuleSection>, IRepository<FeeRuleSection>   
    {
        public List<FeeRuleSection> GetByRuleId(int ruleId)
        {
            return LoadEntities().Where(item => item.FeeRuleId == ruleId).ToList();
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            // Commit runs only after the delete completes. No exception is caught here, so
            // failures propagate to the caller.
            var deleteCount = await DeleteRangeByIds(ids);
            UnitOfWork.Commit();
            return deleteCount;
        }
    }
}
