using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 优惠记录实体类
    /// 对应数据库表：pelriro_park_discount（WPF原生有此表，WinForm复刻）
    /// </summary>
    public class ParkingDiscount : BaseEntity
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 优惠ID
        /// </summary>
        [Column("discount_id")]
        public long DiscountId { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        [Column("spend_value")]
        public decimal SpendValue { get; set; }

        /// <summary>
        /// 转换金额（如：10元=1小时）
        /// </summary>
        [Column("convert_money")]
        public decimal ConvertMoney { get; set; }

        /// <summary>
        /// 订单号
        /// 对应表字段：order_id
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 优惠类型（1-免费停车/2-消费积分/3-其他，后期写死为1）
        /// </summary>
        [Column("discount_type")]
        public int DiscountType { get; set; } = 1; // 默认免费停车

        /// <summary>
        /// 记录状态（等待使用/已使用/过期）
        /// </summary>
        [Column("record_status")]
        public DiscountStatsEnum RecordStatus { get; set; } = DiscountStatsEnum.Wait;

        /// <summary>
        /// 修改日期
        /// 对应表字段：update_dt
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = System.DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 修改人
        /// 对应表字段：update_user
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
