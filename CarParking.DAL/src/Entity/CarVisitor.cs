/*
 * Stored visitor pass for one plate, recording who applied for it (Client as an int and ClientId
 * as a string), the card number, the visitor's name, phone, building and a remark, and an order
 * id. CreateDate and StartDate both default to the moment of construction, and EndDate to the
 * timestamp of DateTime.MaxValue, so a new pass is open-ended until an end date is set. All dates
 * are Unix timestamps (long), and string fields default to "" so none are null when saved.
 */
using System;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 访客
    /// </summary>
    public class CarVisitor : BaseEntity
    {
        /// <summary>
        /// Identity key on the aysn_id column, like the other stored records.
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>
        /// 申请者, 物业, 申请者账号
        /// </summary>
        [Column("client")]
        public int Client { get; set; }

        /// <summary>
        /// 卡类型, 卡类型ID
        /// </summary>
        [Column("card_no")]
        public int CardNo { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Column("create_date")]
        public long CreateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 结束日期
        /// </summary>
        [Column("end_date")]
        public long EndDate { get; set; } = DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 车牌, 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 申请者工号
        /// </summary>
        [Column("client_id")]
        public string ClientId { get; set; } = "";

        /// <summary>
        /// 订单号
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        /// <summary>
        /// 手机号
        /// </summary>
        [Column("phone")]
        public string Phone { get; set; } = "";

        /// <summary>
        /// 访客备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        /// <summary>
        /// 开始时间
        /// </summary>
        [Column("start_date")]
        public long StartDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 真实姓名
        /// </summary>
        [Column("true_name")]
        public string TrueName { get; set; } = "";

        /// <summary>
        /// 拜访者楼栋信息
        /// </summary>
        [Column("visitor_house")]
        public string VisitorHouse { get; set; } = "";
    }
}
