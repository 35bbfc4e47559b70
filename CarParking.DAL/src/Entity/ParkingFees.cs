using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 支付记录实体类
    /// 对应数据库表：pelriro_park_fees（支付记录表，客户端根据收费记录创建）
    /// </summary>
    public class ParkingFees : BaseEntity
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 支付金额
        /// 对应表字段：pay_money
        /// </summary>
        [Column("pay_money")]
        public decimal PayMoney { get; set; }

        /// <summary>
        /// 记录状态（1正常/2异常）
        /// 对应表字段：rec_status
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }

        /// <summary>
        /// 订单号
        /// 对应表字段：order_id
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 卡名称
        /// 对应表字段：card_no
        /// </summary>
        [Column("card_no")]
        public string CardName { get; set; } = "";

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 对应三方订单号
        /// 对应表字段：pay_order
        /// </summary>
        [Column("pay_order")]
        public string PayOrder { get; set; } = "";
        /// <summary>
        /// 停车支付方式（0=入口，1=出口，2=二维码，3=脱机，4=APP，5=卡）
        /// </summary>
        [Column("pay_type")]
        public PayTypeEnum PayType { get; set; } = PayTypeEnum.InPark;

        /// <summary>
        /// 停车支付链接名称（底层如为0，默认为入场，入口支付就入口，出场就出场）
        /// </summary>
        [Column("pay_name")]
        public string PayName { get; set; } = "";

        /// <summary>
        /// 时间戳（13位）
        /// </summary>
        [Column("fee_time")]
        public long FeeTime { get; set; } = System.DateTime.Now.ToUnixTimeStamp();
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
