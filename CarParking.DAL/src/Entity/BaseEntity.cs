/*
 * Empty common base class that every stored record here derives from.
 */
namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 实体类基类
    /// </summary>
    public class BaseEntity
    {
        public BaseEntity()
        {
        }
    }
}
