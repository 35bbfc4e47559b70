using CarParking.Comm.Extension;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
	/// 免费车辆记录
	/// </summary>
    public class CarFree : BaseEntity
    {
        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 车牌号，NOT NULL
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 生效开始日期
        /// </summary>
        [Column("from_time")]
        public long FromTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 生效结束日期
        /// </summary>
        [Column("end_time")]
        public long EndTime { get; set; } = DateTime.MaxValue.ToUnixTimeStamp();
        /// <summary>
        ///优惠原因
        /// </summary>
        [Column("free_desc")]
        public string FreeDesc { get; set; } = "";

        /// <summary>
        /// 上次一修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 操作员
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

        /// <summary>
        /// 用户地址
        /// </summary>
        [Column("user_addr")]
        public string UserAddr { get; set; } = "";

        /// <summary>
        /// 车主姓名
        /// </summary>
        [Column("username")]
        public string Username { get; set; } = "";

        /// <summary>
        /// 车主电话
        /// </summary>
        [Column("user_phone")]
        public string UserPhone { get; set; } = "";

        /// <summary>
        /// 0: 普通白名单车辆 1: 贵宾车辆
        /// </summary>
        [Column("user_type")]
        public int UserType { get; set; }

        /// <summary>
        /// 微信用户唯一标识
        /// </summary>
        [Column("wx_open_id")]
        public string WxOpenId { get; set; } = "";

        /// <summary>
        /// 记录状态
        /// </summary>
        [Column("rec_status")]
        public int RecStatus { get; set; }
    }
}
