using System;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
	/// 记录修改月卡记录
	/// </summary>
    public class CardAction: BaseEntity
    {
        /// <summary>
        ///记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }


        /// <summary>
        /// 操作类型，NOT NULL
        /// </summary>
        [Column("op_kind")]
        public int OpKind { get; set; }

        /// <summary>
        /// 操作金额，NOT NULL
        /// </summary>
        [Column("op_money")]
        public decimal OpMoney { get; set; }

        /// <summary>
        /// 卡名称，与车无关
        /// </summary>
        [Column("card_name")]
        public string CardName { get; set; } = "";

        /// <summary>
        /// 车牌号，NOT NULL
        /// </summary>
         [Column("car_id")]
         public string CarNo { get; set; } = "";

        /// <summary>
        /// 开始日期，操作时间，NOT NULL，自动为设备日期
        /// </summary>
        [Column("valid_from")]
        public long ValidFrom { get; set; } =DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 结束日期
        /// </summary>
        [Column("valid_end")]
        public long ValidEnd { get; set; } =DateTime.MaxValue.ToUnixTimeStamp();

        /// <summary>
        /// 备注
        /// </summary>
        [Column("remark")]
        public string Remark { get; set; }="";

        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 操作员
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; }="";

        /// <summary>
        /// 付款方式
        /// </summary>
        [Column("pay_type")]
        public string PayType { get; set; } = "";

        /// <summary>
        /// 第三方订单号
        /// </summary>
        [Column("pay_order")]
        public string PayOrder { get; set; } = "";

        /// <summary>
        /// 第三方流水号
        /// </summary>
        [Column("transaction_id")]
        public string TransactionId { get; set; } = "";


    }
}
