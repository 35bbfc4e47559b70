/*
 * ParkingArrears query fields covering the entry and exit details and the amounts owed, discounted
 * and paid. AmountMoney, DiscountMoney and PaidMoney are strings, while Fee is a decimal.
 */
namespace CarParking.DAL.Request
{
    public class ParkingArrearsRequest : BaseRequest
    {
        public string AmountMoney { get; set; } // 应缴金额(元)
        public int CarColor { get; set; } // 车辆颜色
        public int CardNo { get; set; } // 卡号
        public string CarNo { get; set; } // 车牌号码
        public int CarOutId { get; set; } // 出场记录
        public int CarType { get; set; } // 车辆类型
        public string DiscountMoney { get; set; }  // 优惠折扣(元)
        public decimal Fee { get; set; } // 缴费金额
        public int InOperatorId { get; set; } // 入场操作员ID
        public string InRemark { get; set; }  // 入场备注
        public string InTime { get; set; }  // 入场时间
        public int InType { get; set; } // 入场方式
        public int InWayId { get; set; } // 入场方向ID
        public string OrderId { get; set; }  // 对应停车订单ID
        public int OutOperatorId { get; set; } // 出场操作员ID
        public string OutRemark { get; set; }  // 出场备注
        public string OutTime { get; set; }  // 出场时间
        public int OutType { get; set; } // 出场方式
        public int OutWayId { get; set; } // 出场口ID
        public string PaidMoney { get; set; } // 实收金额(元)
        public int RecStatus { get; set; } // 记录状态
        /// <summary>
        /// There are two independent windows, one on entry time and one on exit time, and each
        /// defaults to the full DateTime range. Callers can narrow either one alone, for example
        /// setting only StartOutTime while the entry window stays open.
        /// </summary>
        public DateTime StartInTime { get; set; } = DateTime.MinValue;
        public DateTime EndInTime { get; set; } = DateTime.MaxValue;
        public DateTime StartOutTime { get; set; } = DateTime.MinValue;
        public DateTime EndOutTime { get; set; } = DateTime.MaxValue;
    }
}
