/*
 * Holds one vehicle's entry record as an Entity Framework Core entity. Each property is bound by a
 * Column attribute to a snake_case column, and Id is a database-generated identity key stored as
 * aysn_id. The class contains no logic and every accessor is auto-implemented, so rules on values
 * such as colour codes, record status and money balances must be kept by the code that fills it.
 * Text columns start as empty strings, InType starts as Auto, and both timestamps are set when the
 * object is constructed: InTime from DateTime.MinValue, and UpdateDate from the clock at creation
 * rather than at save.
 */
using System;
using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 入场(停车)记录实体类
    /// 对应数据库表：pelriro_park_inrd
    /// 核心职责：
    /// 1. 映射数据库表字段并支持跨数据库适配
    /// 2. 兼容原项目业务逻辑，简化字段访问
    /// 3. 修复驼峰字段映射问题，适配SQLite/MySQL
    /// </summary>
    public class ParkingInRecord : BaseEntity
    {
        /// <summary>
        /// 主键ID（特色：对应SQLite的aysn_id，自增）
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        // ==================== 核心业务字段 ====================
        /// <summary>
        /// 应收金额
        /// 对应表字段：amount_money
        /// </summary>
        [Column("amount_money")]
        public decimal AmountMoney
        {
            // Stored exactly as given, with no link to PaidMoney or DiscountMoney. For example,
            // with 20 due and 15 paid, the remaining 5 is left for callers to work out.
            get;
            set;
        }

        /// <summary>
        /// 是否自动续费（0=否，1=是）
        /// 对应表字段：auto_pay
        /// </summary>
        [Column("auto_pay")]
        public int AutoPay
        {
            // A plain int flag with no validation, so values other than 0 and 1 are stored
            // unchanged.
            get;
            set;
        }

        /// <summary>
        /// 转时租计算离场时间戳
        /// 对应表字段：calculate_out_time
        /// </summary>
        [Column("calculate_out_time")]
        public long CalculateOutTime
        {
            // A long timestamp like InTime, but with no initializer, so it stays 0 until a caller
            // assigns it.
            get;
            set;
        }

        /// <summary>
        /// 车牌颜色（0=蓝，1=黄，2=白，3=黑）
        /// 对应表字段：car_color
        /// </summary>
        [Column("car_color")]
        public int CarColor
        {
            // The colour codes in the summary are not enforced, so any int reaches the column.
            get;
            set;
        }

        /// <summary>
        /// 卡变更时间
        /// 对应表字段：card_change_time
        /// </summary>
        [Column("card_change_time")]
        public long CardChangeTime
        {
            get;
            set;
        }
        /// <summary>
        /// 监测卡号（时租临时车为0，其他为车牌号哈希值）
        /// 对应表字段：card_no
        /// </summary>
        [Column("card_no")]
        public int CardNo
        {
            // The summary gives 0 for an hourly temporary vehicle, but this class computes no
            // hash, so the caller must set the value.
            get;
            set;
        }
        /// <summary>
        /// 车辆状态
        /// 对应表字段：car_status
        /// </summary>
        [Column("car_status")]
        public int CarStatus
        {
            get;
            set;
        }
        /// <summary>
        /// 车牌类型（关联停车场类别）
        /// 对应表字段：car_type
        /// </summary>
        [Column("car_type")]
        public int CarType
        {
            get;
            set;
        }

        /// <summary>
        /// 区域ID
        /// 对应表字段：area_id
        /// </summary>
        [Column("area_id")]
        public int AreaId
        {
            get;
            set;
        }
        /// <summary>
        /// 优惠金额（临时车多收钱给车主）
        /// 对应表字段：discount_money
        /// </summary>
        [Column("discount_money")]
        public decimal DiscountMoney
        {
            get;
            set;
        }

        /// <summary>
        /// 总车位变更计数（入场时为-1，其他情况为1）
        /// 对应表字段：incp_changed
        /// </summary>
        [Column("incp_changed")]
        public int IncpChanged
        {
            // Defaults to 0, which is neither -1 nor 1, so the caller must assign the sign
            // explicitly.
            get;
            set;
        }
        /// <summary>
        /// 入口车道ID（关联停车场车道表）
        /// 对应表字段：in_way_id
        /// </summary>
        [Column("in_way_id")]
        public int InWayId
        {
            get;
            set;
        }

        /// <summary>
        /// 月转临时天数
        /// 对应表字段：month_to_temp_number
        /// </summary>
        [Column("month_to_temp_number")]
        public int MonthToTempNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 开闸方式（0=地感/自动，1=手动，2=ID卡，3=其他）
        /// 对应表字段：open_type
        /// </summary>
        [Column("open_type")]
        public int OpenType
        {
            get;
            set;
        }

        /// <summary>
        /// 原始卡号（保留原始卡号关联关系）
        /// 对应表字段：origin_card_no
        /// </summary>
        [Column("origin_card_no")]
        public int OriginCardNo
        {
            get;
            set;
        }

        /// <summary>
        /// 已缴金额
        /// 对应表字段：paid_money
        /// </summary>
        [Column("paid_money")]
        public decimal PaidMoney
        {
            // Decimal keeps money amounts exact, so values such as 0.1 carry no binary rounding
            // error.
            get;
            set;
        }

        /// <summary>
        /// 记录状态（1=正常，2=异常）
        /// 对应表字段：rec_status
        /// </summary>
        [Column("rec_status")]
        public int RecStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 自动续费id
        /// 对应表字段：auto_pay_id
        /// </summary>
        [Column("auto_pay_id")]
        public string AutoPayId
        {
            // Empty by default, like every text column here, so a new record writes null only if a
            // caller assigns null.
            get;
            set;
        } = "";
        /// <summary>
        /// 车牌号
        /// 对应表字段：car_no
        /// </summary>
        [Column("car_no")]
        public string CarNo
        {
            get;
            set;
        } = "";

        /// <summary>
        /// 入场图片URL
        /// 对应表字段：in_img
        /// </summary>
        [Column("in_img")]
        public string InImg
        {
            get;
            set;
        } = "";

        /// <summary>
        /// 入场操作员ID
        /// 对应表字段：in_operator_id
        /// </summary>
        [Column("in_operator_id")]
        public string InOperatorId
        {
            get;
            set;
        } = "";

        /// <summary>
        /// 入场时间
        /// 对应表字段：in_time
        /// </summary>
        [Column("in_time")]
        public long InTime { get; set; } = DateTime.MinValue.ToUnixTimeStamp();

        /// <summary>
        /// 入场方式（0=自动，1=手动，3=包月）
        /// 对应表字段：in_type
        /// </summary>
        [Column("in_type")]
        public TranTypeEnum InType
        {
            // Defaults to Auto, so a record created without an explicit mode reads as an automatic
            // entry.
            get;
            set;
        } = TranTypeEnum.Auto;

        /// <summary>
        /// 订单号
        /// 对应表字段：order_id
        /// </summary>
        [Column("order_id")]
        public string OrderId
        {
            // Starts empty, and nothing here generates the order number or checks that it is
            // unique.
            get;
            set;
        } = "";
        /// <summary>
        /// 卡中车牌
        /// 对应表字段：plate_id
        /// </summary>
        [Column("plate_id")]
        public string PlateId
        {
            get;
            set;
        } = "";

        /// <summary>
        /// 备注
        /// 对应表字段：remark
        /// </summary>
        [Column("remark")]
        public string Remark
        {
            // An auto-implemented property with no length check, so any length limit comes from
            // the column definition.
            get;
            set;
        } = "";
        /// <summary>
        /// 修改日期
        /// 对应表字段：update_dt
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 修改人
        /// 对应表字段：update_user
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

    }
}
