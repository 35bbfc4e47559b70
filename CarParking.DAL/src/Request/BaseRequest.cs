/*
 * Paging, sorting and export fields inherited by every derived request, which adds its own filters
 * on top.
 */
namespace CarParking.DAL.Request
{
    public class BaseRequest
    {
        public int Id { get; set; }
        public int Page { get; set; } // 页数
        public int PageSize { get; set; } = 10; // 每页数量
        public string SortName { get; set; } = ""; // 排序字段
        public bool IsDesc { get; set; } // 是否降序
        public bool IsExport { get; set; } = false; // 是否导出
    }
}
