using System;
using CarParking.DAL.Enums;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 卡类别表
    /// </summary>
    public class CardType: BaseEntity
    {
        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 卡类型名称，UTF8编码，最长64
        /// </summary>
        [Column("card_name")]
        public string CardName { get; set; }="";

        /// <summary>
        /// 卡类型，NOT NULL
        /// </summary>
        [Column("card_type")]
        public CardTypeEnum Cardtype { get; set; }

        /// <summary>
        /// 是否占用车位，卡类型：月卡，贵宾卡，储值卡
        /// </summary>
        [Column("occupy_space")]
        public bool OccupySpace { get; set; }=true;

        /// <summary>
        /// 占用车位数
        /// </summary>
        [Column("car_space")]
        public int CarSpace { get; set; }

        /// <summary>
        /// 进场检查，NOT NULL，默认为0
        /// </summary>
        [Column("in_check")]
        public int InCheck { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [Column("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 有效起始日期，NOT NULL，默认为设备日期
        /// </summary>
        [Column("start_date")]
        public long StartDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 有效截止日期，NOT NULL
        /// </summary>
        [Column("end_date")]
        public long EndDate { get; set; } =DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 过期有效日,卡过期多少天内在有效,NOT NULL，默认为0
        /// </summary>
        [Column("expire_card")]
        public int ExpireCard { get; set; }

        /// <summary>
        /// 月卡可以做储值卡天比月卡优惠n分之一
        /// </summary>
        [Column("month_to_temp_discount")]
        public float MonthToTempDiscount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        /// <summary>
        /// 超时金额
        /// </summary>
        [Column("over_card")]
        public int OverCard { get; set; }

        /// <summary>
        /// 超时车位，有效期内车辆没有出场，删除最早的几条记录
        /// </summary>
        [Column("over_car")]
        public int OverCar { get; set; }

        /// <summary>
        /// 已占用车位
        /// </summary>
        [Column("occupy_car")]
        public int OccupyCar { get; set; }

        /// <summary>
        /// 共有车位
        /// </summary>
        [Column("total_car")]
        public int TotalCar { get; set; }

        /// <summary>
        /// 标准收费规则
        /// </summary>
        [Column("fee_rule_id")]
        public int FeeRuleId { get; set; }

        /// <summary>
        /// 假日收费规则
        /// </summary>
        [Column("fee_rule_holiday_id")]
        public int FeeRuleHolidayId { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } =DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 操作员
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

        /// <summary>
        /// 记录状态
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }
    }
}
