/*
 * Holds one vehicle's exit record as an Entity Framework Core entity: the entry half copied from
 * the in-park record (lane, time, image, operator, car type and colour) beside the exit half, the
 * charge type and the amounts charged, paid and discounted. Each property is bound by a Column
 * attribute to a snake_case column and Id is a database-generated identity key stored as aysn_id.
 */
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 出场记录实体类
    /// </summary>
    public class ParkingOutRecord : BaseEntity
    {
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("order_id")]
        public string OrderId { get; set; } = "";

        [Column("car_no")]
        public string CarNo { get; set; } = "";

        [Column("card_no")]
        public int CardNo { get; set; }

        [Column("in_way_id")]
        public int InWayId { get; set; }

        [Column("out_way_id")]
        public int OutWayId { get; set; }

        [Column("in_car_color")]
        public int InCarColor { get; set; }

        [Column("in_car_type")]
        public int InCarType { get; set; }

        [Column("out_car_color")]
        public int OutCarColor { get; set; }

        [Column("out_car_type")]
        public int OutCarType { get; set; }

        [Column("incp_changed")]
        public int InCpChanged { get; set; }

        [Column("outcp_changed")]
        public int OutCpChanged { get; set; }

        [Column("in_time")]
        public long InTime { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        [Column("out_time")]
        public long OutTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        [Column("in_type")]
        public TranTypeEnum InType { get; set; }

        [Column("out_type")]
        public TranTypeEnum OutType { get; set; }

        [Column("charge_type")]
        public CarPayEnum ChargeType { get; set; }

        [Column("amount_money")]
        public decimal AmountMoney { get; set; }

        [Column("paid_money")]
        public decimal PaidMoney { get; set; }

        [Column("discount_money")]
        public decimal DiscountMoney { get; set; }

        [Column("in_img")]
        public string InImg { get; set; } = "";

        [Column("out_img")]
        public string OutImg { get; set; } = "";

        [Column("in_operator_id")]
        public string InOperatorId { get; set; } = "";

        [Column("out_operator_id")]
        public string OutOperatorId { get; set; } = "";

        [Column("in_remark")]
        public string InRemark { get; set; } = "";

        [Column("remark")]
        public string Remark { get; set; } = "";

        [Column("plate_id")]
        public string PlateId { get; set; } = "";

        [Column("rec_status")]
        public int RecStatus { get; set; }

        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
