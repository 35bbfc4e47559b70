/*
 * Stored vehicle record that links a plate to a card type, a card, a balance, a parking space and
 * owner contact details. All dates are Unix timestamps (long) made with ToUnixTimeStamp. The
 * validity and property-fee windows default to the range from DateTime.MinValue to
 * DateTime.MaxValue, so a new car has no date limit until one is set. UpdateDate defaults to the
 * time the object is built, not the time it is saved. String fields default to "" so they are
 * never null when written. Several property names differ from their columns, for example CardId
 * maps to "card".
 */
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车辆信息
    /// </summary>
    public class Car : BaseEntity
    {
        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        [Column("card_type")]
        public CardTypeEnum Cardtype { get; set; }

        /// <summary>
        /// 余额，NOT NULL，默认0
        /// </summary>
        [Column("balance")]
        public decimal Balance { get; set; }

        /// <summary>
        /// 卡序号，NOT NULL，没有对应卡则为0
        /// </summary>
        [Column("card")]
        public int CardId { get; set; }

        /// <summary>
        /// 卡编号
        /// </summary>
        [Column("card_code")]
        public string CardCode { get;set;} = "";

        /// <summary>
        /// CarCode maps to car_code. It is a separate column from CardCode (card_code) and CarNo
        /// (car_no), so take care not to swap these three when mapping or querying.
        /// </summary>
        [Column("car_code")]
        public string CarCode { get; set; } = "";

        /// <summary>
        /// 车牌号，NOT NULL
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 手续费<div>预留</div>
        /// </summary>
        [Column("deposit")]
        public decimal Deposit { get; set; }

        /// <summary>
        /// 月卡车库ID
        /// </summary>
        [Column("park_space_type")]
        public int ParkSpaceType { get; set; }

        /// <summary>
        /// 停车场编号：UTF8编码，比如：A201，最长32字节；
        /// </summary>
        [Column("park_space")]
        public string ParkSpace { get; set; } = "";

        /// <summary>
        /// 记录状态
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        /// <summary>
        /// 根据车库类型得到的车位数
        /// </summary>
        [Column("space_num")]
        public int SpaceNum { get; set; }

        /// <summary>
        /// 车场编号
        /// </summary>
        [Column("space_name")]
        public string SpaceName { get; set; } = "";

        /// <summary>
        /// 车主姓名
        /// </summary>
        [Column("username")]
        public string Username { get; set; }="";

        /// <summary>
        /// 车主备注，预留
        /// </summary>
        [Column("user_remark")]
        public string UserRemark { get; set; } = "";

        /// <summary>
        /// 车主电话
        /// </summary>
        [Column("user_tel")]
        public string UserTel { get; set; } = "";

        /// <summary>
        /// 月卡/储值卡有效期截止日期
        /// </summary>
        [Column("valid_end")]
        public long ValidEnd { get; set; } =DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 月卡/储值卡有效期开始日期
        /// </summary>
        [Column("valid_from")]
        public long ValidFrom { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        /// <summary>
        /// 物业费缴费时间(开始)
        /// </summary>
        [Column("property_fee_start")]
        public long PropertyFeeStart { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        /// <summary>
        /// 物业费缴费时间(截止)
        /// </summary>
        [Column("property_fee_end")]
        public long PropertyFeeEnd { get; set; } = DateTime.MaxValue.ToUnixTimeStamp();


        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; }= DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 操作员
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
