using CarParking.Comm.Extension;
using CarParking.DAL.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车库入口和出口表
    /// </summary>
    public class ParkWay : BaseEntity
    {

        ///<summary>
        ///主键
        ///</summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;

        ///<summary>
        ///停车区域标识
        ///</summary>
        [Column("area_id")]
        public int AreaId { get; set; } = 0;

        ///<summary>
        ///通道卡类
        ///</summary>
        [Column("way_car_type")]
        public int WayCarType { get; set; } = 0;

        ///<summary>
        ///道闸类型
        ///</summary>
        [Column("way_type")]
        public int WayType { get; set; } = 0;
        /// <summary>
        /// 是否结过账
        /// 0否1是
        /// </summary>
        [Column("is_paid")]
        public int IsPaid { get; set; } = 0;

        /// <summary>
        /// 是否双向车道
        /// 0不是1是
        /// </summary>
        [Column("fromto_area_flag")]
        public int FromToAreaFlag { get; set; } = 0;

        ///<summary>
        ///金额
        ///</summary>
        [Column("amount")]
        public decimal Amount { get; set; } = 0;

        ///<summary>
        ///车辆进场计数
        ///</summary>
        [Column("car_in_id")]
        public int CarInId { get; set; } = 0;

        ///<summary>
        ///车牌颜色
        ///</summary>
        [Column("car_no_color")]
        public int CarNoColor { get; set; } = 0;

        ///<summary>
        ///车牌类型
        ///</summary>
        [Column("car_no_type")]
        public int CarNoType { get; set; } = 0;

        ///<summary>
        ///车辆类型
        ///</summary>
        [Column("car_type_id")]
        public int CarTypeId { get; set; } = 0;

        ///<summary>
        ///换卡计数
        ///</summary>
        [Column("changed_car_no")]
        public int ChangedCarNo { get; set; } = 0;

        ///<summary>
        ///优惠金额
        ///</summary>
        [Column("discount")]
        public decimal Discount { get; set; } = 0;

        ///<summary>
        ///是否允许进出
        ///</summary>
        [Column("is_allow_enter")]
        public int IsAllowEnter { get; set; } = 0;

        ///<summary>
        ///管理员确认
        ///</summary>
        [Column("is_cs_confirm")]
        public int IsCsConfirm { get; set; } = 0;
        ///<summary>
        ///是否需要OCR
        ///</summary>
        [Column("is_need_aysn")]
        public int IsNeedAysn { get; set; } = 0;

        ///<summary>
        ///是否锁车道
        ///</summary>
        [Column("is_lock")]
        public bool IsLock { get; set; } = false;

        ///<summary>
        ///已缴金额
        ///</summary>
        [Column("paid")]
        public decimal Paid { get; set; } = 0;
        /// <summary>
        /// 欠款金额
        /// </summary>
        [Column("arrears_money")]
        public decimal ArrearsMoney { get; set; } = 0;

        ///<summary>
        ///记录状态
        ///</summary>
        [Column("rec_status")]
        public int RecStatus { get; set; } = 0;

        ///<summary>
        ///VIP车辆
        ///</summary>
        [Column("special_car")]
        public int SpecialCar { get; set; } = 0;

        ///<summary>
        ///抓拍标识
        ///</summary>
        [Column("trigger_flag")]
        public int TriggerFlag { get; set; } = 0;

        ///<summary>
        ///摄像机IO
        ///</summary>
        [Column("camera_io")]
        public int CameraIO { get; set; } = 0;

        ///<summary>
        ///视频触发
        ///</summary>
        [Column("video_call")]
        public int VideoCall { get; set; } = 0;

        ///<summary>
        ///视频触发二维码
        ///</summary>
        [Column("video_call_qrcode")]
        public int VideoCallQrcode { get; set; } = 0;

        ///<summary>
        ///等待缴费
        ///</summary>
        [Column("wait_pay")]
        public decimal WaitPay { get; set; } = 0;

        ///<summary>
        ///服务器状态
        ///</summary>
        [Column("way_connect")]
        public int WayConnect { get; set; } = 0;

        ///<summary>
        ///通道状态
        ///</summary>
        [Column("way_status")]
        public int WayStatus { get; set; } = 0;

        ///<summary>
        ///通道编号
        ///</summary>
        [Column("way_no")]
        public string WayNo { get; set; } = "";

        ///<summary>
        ///通道名称
        ///</summary>
        [Column("way_name")]
        public string WayName { get; set; } = "";
        /// <summary>
        /// 车牌
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";
        /// <summary>
        /// 车辆状态
        /// </summary>
        [Column("car_status")]
        public WayCarStatus CarStatus { get; set; } = WayCarStatus.None;

        ///<summary>
        ///LED语音内容
        ///</summary>
        [Column("display")]
        public string Display { get; set; } = "";

        ///<summary>
        ///入场图片
        ///</summary>
        [Column("in_image")]
        public string InImage { get; set; } = "";

        ///<summary>
        ///入场时间
        ///</summary>
        [Column("in_time")]
        public Int64 InTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        ///<summary>
        ///OCR时间
        ///</summary>
        [Column("ocr_time")]
        public Int64 OcrTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        ///<summary>
        ///上一辆车号
        ///</summary>
        [Column("last_car_no")]
        public string LastCarNo { get; set; } = "";

        ///<summary>
        ///上一辆入场时间
        ///</summary>
        [Column("last_car_time")]
        public Int64 LastCarTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        ///<summary>
        ///业务流水号
        ///</summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        ///<summary>
        ///管理员
        ///</summary>
        [Column("watcher")]
        public string Watcher { get; set; } = "";

        ///<summary>
        ///OCR识别标识
        ///</summary>
        [Column("plate_id")]
        public string PlateId { get; set; } = "";

        ///<summary>
        ///备注
        ///</summary>
        [Column("remark")]
        public string Remark { get; set; } = "";

        ///<summary>
        ///修改时间
        ///</summary>
        [Column("update_dt")]
        public Int64 UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        ///<summary>
        ///修改人
        ///</summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";

        ///<summary>
        ///视频触发时间
        ///</summary>
        [Column("video_call_time")]
        public Int64 VideoCallTime { get; set; } = DateTime.Now.ToUnixTimeStamp();

        ///<summary>
        ///通道播报语语音内容
        ///</summary>
        [Column("voice")]
        public string Voice { get; set; } = "";
    }
}
