/*
 * Holds one page of query results together with the total count of matching rows across all pages.
 */
namespace CarParking.DAL
{
    public class PagedResult<T>
    {
        public int TotalCount { get; set; }
        public IEnumerable<T> Items { get; set; } = new List<T>();
        public PagedResult(IEnumerable<T> items, int totalCount)
        {
            TotalCount = totalCount;
            Items = items;
        }
        public PagedResult() { }
    }
}
