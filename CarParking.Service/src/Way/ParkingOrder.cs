/*
 * Records parking fees and unpaid balances and settles them. SplitPaidAmount divides a payment
 * into a share for the current stay and a share for older arrears. SettleCombinedPayment writes a
 * ParkingFees row for the current share, passes the arrears share to ArrearsByMoney, then marks or
 * creates the matching Order through SyncPaidOrderRecord. The ArrearsBy methods pay arrears rows
 * one at a time from cash, stored-value balances or a card's Amount, and ProcessArrearRecord adds
 * each fully paid row to an exit record. CompleteElectronicPaidExit ties these steps together for
 * a paid exit, then deletes the in-record, its warnings and its area records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Service.Manager;
using Serilog;

namespace CarParking.Service.Way;

/// <summary>
/// Every method is static and creates its managers per call, so no state is shared between calls
/// except the stored records.
/// </summary>
public class ParkingOrder
{
        /// <summary>
    /// 创建账单 收取费用
    /// </summary>
    public static BaseResponse CreateArrearsOrder(ParkingArrears arrears, PayTypeEnum payType,string payOrder,decimal money)
    {
        // Status is true only when every step below finishes; on any exception the message is
        // returned instead, and rows already written by earlier steps stay written.
        var br = new BaseResponse();
        try
        {           
            // The fee row is written with an empty user name and the arrears' plate, since the
            // stay's in-record is gone; a blank payOrder makes SavePakingFees generate a
            // timestamp pay order.
            SavePakingFees(arrears.OrderId, money, payType,"",payOrder, arrears.CarNo);

            //保存离场和欠费记录
            ProcessArrearRecord(arrears, money);

            // The arrear is closed (RecStatus 1) whether or not money equals Fee; Fee keeps its
            // value and only PaidMoney and PaidTime change.
            arrears.RecStatus = 1;
            arrears.PaidMoney += money;
            arrears.PaidTime = DateExtensions.NowStamp;

            new ParkingArrearsManager().Update(arrears);
            CarArrivalHandling.WriteLog(arrears.CarNo, arrears.OrderId, LocalizationHelper.GetString("ShouQuQianFei") + money, 0);
            br.Status = true;
            br.Message = LocalizationHelper.GetString("ChengGong");
        }
        catch (Exception e)
        {
            br.Status = false;
            br.Message = e.Message;
        }

        return br;
    }

    /// <summary>
    /// 保存异常停车记录
    /// </summary>
    /// <param name="time">入场时间</param>
    /// <param name="Img">车牌照片</param>
    public static void SaveParkingAbnormal(int wayId, int InCpChanged, AbnormalTypeEnum AdNormalType, string Img,long time, string CarNo, string orderID,string userName,string remark,int cardNo,int carNoColor,int carNoType,TranTypeEnum inType)
    {
        // Builds one abnormal-entry row from the arguments and adds it at once; the in-side fields
        // copy the flagged entry.
        ParkingAbnormal pa = new ParkingAbnormal();
        pa.OrderId = orderID;
        pa.AbnormalType = AdNormalType;

        // A card number of zero or below means no card class, so the localized free-car name is
        // stored; any other number is looked up as a card type and its CardName is used.
        if (cardNo <= 0)
        {
            pa.CardName = LocalizationHelper.GetString("MianFeiChe");
        }
        else
        {
            pa.CardName = new CardTypeManager().GetById(cardNo).CardName;
        }

        pa.CarNo = CarNo;
        pa.CarColor = carNoColor;
        pa.CarType = carNoType;
        pa.InType = inType;
        pa.InTime = time;
        pa.InImg = Img;
        pa.InCpChanged = InCpChanged;
        pa.InWayId = wayId;
        pa.Remark = remark;
        // Stored as a Unix timestamp, like the other time fields.
        pa.UpdateDate = DateTime.Now.ToUnixTimeStamp();
        pa.UpdateUser = userName;
        new ParkingAbnormalManager().Add(pa);
    } 

    /// <summary>
    /// 保存欠费信息
    /// </summary>
    /// <param name="car">停车记录</param>
    /// <param name="Money">当前所需缴费金额</param>
    public static void SaveParkingArrears(ParkingInRecord car, decimal Money)
    {
        // Builds an arrears row from an in-record that has no exit yet: OutTime is set to the
        // entry time, and no exit way, image or operator is filled.
        ParkingArrears arrears = new ParkingArrears();
        arrears.CarNo = car.CarNo;
        arrears.Fee = Money;
        arrears.OrderId = car.OrderId;
        arrears.OutTime = car.InTime;

        arrears.AmountMoney = car.AmountMoney;
        arrears.CarColor = car.CarColor;
        arrears.CarType = car.CarType;
        arrears.CardNo = car.CardNo;
        arrears.DiscountMoney = car.DiscountMoney;
        arrears.PaidMoney = car.PaidMoney;
        arrears.InImg = car.InImg;
        arrears.InRemark = car.Remark;
        arrears.InTime = car.InTime;
        arrears.InType = car.InType;
        arrears.InWayId = car.InWayId;
        arrears.InOperatorId = car.InOperatorId;
        ParkingArrearsManager manager = new ParkingArrearsManager();
        manager.Add(arrears);
    }

    /// <summary>
    /// A call with only car and Money binds to the two-parameter overload above, because C# prefers
    /// the candidate that needs no default argument; this overload runs only when isCheckWarn is
    /// passed.
    /// </summary>
    public static void SaveParkingArrears(ParkingInRecord car, decimal Money,bool isCheckWarn=false)
    {
        ParkingArrears arrears = new ParkingArrears();
        arrears.OrderId = car.OrderId;
        arrears.CarNo = car.CarNo;
        arrears.CardNo = car.CardNo;
        arrears.CarColor = car.CarColor;
        arrears.CarType = car.CarType;
        arrears.AmountMoney = car.AmountMoney;
        arrears.DiscountMoney = car.DiscountMoney;
        arrears.PaidMoney = car.PaidMoney;
        arrears.Fee = Money;

        arrears.InWayId = car.InWayId;
        arrears.InType = car.InType;
        arrears.InImg = car.InImg;
        arrears.InRemark = car.Remark;
        arrears.InTime = car.InTime;
        arrears.InOperatorId = car.InOperatorId;


        arrears.OutTime = car.InTime;
        // With the check on, the first warning stored for the order supplies the exit side: its
        // CreateDate, WayId and CarImage, OutType Auto and an empty operator. If no warning
        // exists, OutTime stays at InTime and OutRemark stays unset.
        if (isCheckWarn)
        {
            var warns = new ParkingWarnManager().GetByOrderId(car.OrderId);
            if (warns.Count > 0)
            {
                arrears.OutTime = warns[0].CreateDate;
                arrears.OutWayId = warns[0].WayId;
                arrears.OutType = TranTypeEnum.Auto;
                arrears.OutImg = warns[0].CarImage;
                arrears.OutRemark = LocalizationHelper.GetString("ShiBeiWeiChu-ZiDongZhuanQianFei");
                arrears.OutOperatorId = "";
            }
        }
        else
        {
            // Without the warning check, the row gets the entry-charging remark.
            arrears.OutRemark = LocalizationHelper.GetString("RuKouShouFei-QianFeiRuChang");
        }


        ParkingArrearsManager manager = new ParkingArrearsManager();
        manager.Add(arrears);
    }

    /// <summary>
    /// 保存欠费信息
    /// </summary>
    /// <param name="car">出场记录</param>
    /// <param name="Money">当前所需缴费金额</param>
    public static ParkingArrears SaveParkingArrears(ParkingOutRecord car, decimal Money)
    {
        // Copies a finished exit record; plate colour and type come from the exit side, and the
        // row returned is the one Add gives back.
        ParkingArrears arrears = new ParkingArrears();
        arrears.CarNo = car.CarNo;
        arrears.Fee = Money;
        arrears.OrderId = car.OrderId;
        arrears.OutTime = car.OutTime;

        arrears.AmountMoney = car.AmountMoney;
        arrears.CarColor = car.OutCarColor;
        arrears.CarType = car.OutCarType;
        arrears.CardNo = car.CardNo;
        arrears.DiscountMoney = car.DiscountMoney;
        arrears.PaidMoney = car.PaidMoney;
        arrears.InImg = car.InImg;
        arrears.InRemark = car.InRemark;
        arrears.InTime = car.InTime;
        arrears.InType = car.InType;
        arrears.InWayId = car.InWayId;
        arrears.OutImg = car.OutImg;
        arrears.OutRemark = car.Remark;
        arrears.OutType = car.OutType;
        arrears.OutWayId = car.OutWayId;
        arrears.InOperatorId = car.InOperatorId;
        arrears.OutOperatorId = car.OutOperatorId;
        arrears = new ParkingArrearsManager().Add(arrears);
        return arrears;
    }
    /// <summary>
    /// 保存账单信息
    /// </summary>
    /// <param name="orderID">账单号码</param>
    /// <param name="payMoney">缴费金额</param>
    /// <param name="payType">缴费方式</param>
    /// <param name="userName">操作用户名</param>
    /// <param name="payOrder">支付订单</param>
    /// <param name="carNoHint">车牌提示</param>
    /// <param name="payNameOverride">前端指定的支付名；空则由 payType 推导</param>
    public static ParkingFees SavePakingFees(string orderID, decimal payMoney,PayTypeEnum payType,string userName,string payOrder = "",string carNoHint = "", string payNameOverride = null)
    {
        // Adds one row per call and never checks for an existing one, so a caller that must avoid
        // duplicates checks first, as SettleCombinedPayment does.
        ParkingFees fee = new ParkingFees();
        fee.OrderId = orderID;
        fee.PayMoney = payMoney;
        // An override such as "POS" is trimmed and kept; otherwise the pay type maps to its stable
        // key, for example Cash to "Cash".
        fee.PayName = string.IsNullOrWhiteSpace(payNameOverride) ? GetStablePayName(payType) : payNameOverride.Trim();
        fee.PayType = payType;

        if (string.IsNullOrWhiteSpace(payOrder))
        {
            // With no pay order given, the local time to the millisecond in yyyyMMddHHmmssfff form
            // (17 digits) is used.
            fee.PayOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
        else
        {
            fee.PayOrder = payOrder;
        }
        fee.FeeTime = DateTime.Now.ToUnixTimeStamp();

        fee.UpdateUser = userName;
        // UpdateDate reuses FeeTime, so both carry the same stamp.
        fee.UpdateDate = fee.FeeTime;

        fee.RecStatus = 0;

        if (!string.IsNullOrWhiteSpace(orderID))
        {
            // Plate and card class come from the open in-record for this order; if the card type
            // is not found, the card name is empty.
            var rec = new ParkingInRecordManager().GetByOrderId(orderID);
            if (rec != null)
            {
                fee.CarNo = rec.CarNo;
                fee.CardName = DataService.GetCardTypeById(rec.CardNo)?.CardName ?? "";
            }
        }
        // The hint fills the plate only when the lookup gave none, for example when the in-record
        // has already been deleted.
        if (string.IsNullOrWhiteSpace(fee.CarNo) && !string.IsNullOrWhiteSpace(carNoHint))
        {
            fee.CarNo = carNoHint;
        }

        fee = new ParkingFeesManager().Add(fee);

        return fee;
    }

    /// <summary>
    /// Splits paidTotal between the current stay and the arrears, current stay first; negative dues
    /// count as zero.
    /// </summary>
    public static void SplitPaidAmount(decimal currentWaitPay, decimal arrearsMoney, decimal paidTotal,
        out decimal currentPay, out decimal arrearPay)
    {
        currentWaitPay = Math.Max(0, currentWaitPay);
        arrearsMoney = Math.Max(0, arrearsMoney);

        // With nothing paid, the outputs are the full dues: wait 20, arrears 30, paid 0 gives 20
        // and 30, and SettleCombinedPayment then acts on those amounts.
        if (paidTotal <= 0)
        {
            currentPay = currentWaitPay;
            arrearPay = arrearsMoney;
            return;
        }

        // When nothing is due now, money beyond the arrears counts as the current stay's charge:
        // wait 0, arrears 30, paid 50 sets wait to 20 and gives 20 and 30.
        if (currentWaitPay <= 0 && paidTotal > arrearsMoney)
        {
            currentWaitPay = paidTotal - arrearsMoney;
        }

        // Everything covers the current stay: wait 20, arrears 30, paid 15 gives 15 and 0.
        if (paidTotal <= currentWaitPay)
        {
            currentPay = paidTotal;
            arrearPay = 0;
            return;
        }

        // The rest goes to arrears but never above them: wait 20, arrears 30, paid 60 gives 20 and
        // 30, so 10 of the payment appears in neither output.
        currentPay = currentWaitPay;
        arrearPay = paidTotal - currentWaitPay;
        if (arrearPay > arrearsMoney)
        {
            arrearPay = arrearsMoney;
        }
    }

    /// <summary>
    /// 统一处理当前账单与欠费结清账务，避免生成两条相同缴费记录
    /// </summary>
    public static void SettleCombinedPayment(string carNo, string currentOrderId, decimal currentWaitPay, decimal arrearsMoney,
        decimal paidTotal, PayTypeEnum payType, string userName, string payOrder = "", string payNameOverride = null)
    {
        // All three later steps use this one split, so the fee row, the arrears settled and the
        // synced order total agree.
        SplitPaidAmount(currentWaitPay, arrearsMoney, paidTotal, out var currentPay, out var arrearPay);

        if (currentPay > 0 && !string.IsNullOrWhiteSpace(currentOrderId))
        {
            // If a non-blank payOrder is already recorded as a fee for this order, the payment was
            // saved before and no second row is added; a blank payOrder always adds a row.
            var shouldAddCurrentFee = string.IsNullOrWhiteSpace(payOrder) || !HasFeeByPayOrder(currentOrderId, payOrder);
            if (shouldAddCurrentFee)
            {
                SavePakingFees(currentOrderId, currentPay, payType, userName, payOrder, carNo, payNameOverride);
            }
        }

        if (arrearPay > 0 && !string.IsNullOrWhiteSpace(carNo))
        {
            // The arrears share is settled by plate through ArrearsByMoney, which writes its own
            // fee rows with fresh timestamp pay orders and does not use payOrder.
            ArrearsByMoney(carNo, arrearPay, payType, userName);
        }

        // The order is synced with the amount actually applied, for example 50 in the paid-60 case
        // of SplitPaidAmount, not the full paidTotal.
        var actualPaidTotal = currentPay + arrearPay;
        if (actualPaidTotal > 0)
        {
            SyncPaidOrderRecord(carNo, currentOrderId, actualPaidTotal, payType, payOrder, userName, payNameOverride);
        }
    }

    public static void SyncPaidOrderRecord(string carNo, string parkingOrderId, decimal payMoney, PayTypeEnum payType,
        string payOrder, string userName, string payNameOverride = null)
    {
        // Any exception is logged as a warning and not rethrown, so a failed sync never stops the
        // payment flow that called it.
        try
        {
            if (payMoney <= 0)
                return;

            var payName = string.IsNullOrWhiteSpace(payNameOverride)
                ? GetStablePayName(payType)
                : payNameOverride.Trim();
            var clientType = ResolveClientType(payType, payName);
            var paidTime = DateExtensions.NowStamp;
            var orderManager = new OrderManager();
            CarParking.DAL.Entity.Order bestMatch = null;
            // All orders are loaded and filtered in memory; a null result counts as an empty list.
            var orders = orderManager.GetAll() ?? new List<OrderModel>();

            // Tries three keys in turn and stops at the first hit: the pay order as TransactionId,
            // then the parking order id as TransactionId or ProductId, then the newest unpaid
            // order whose Buyer is the plate. All comparisons ignore case.
            if (!string.IsNullOrWhiteSpace(payOrder))
            {
                bestMatch = orders.FirstOrDefault(o =>
                    string.Equals(o.TransactionId, payOrder, StringComparison.OrdinalIgnoreCase));
            }

            if (bestMatch == null && !string.IsNullOrWhiteSpace(parkingOrderId))
            {
                // When several orders share the parking order id, the one with the latest
                // CreateDate wins.
                bestMatch = orders
                    .Where(o =>
                        string.Equals(o.TransactionId, parkingOrderId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(o.ProductId, parkingOrderId, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(o => o.CreateDate)
                    .FirstOrDefault();
            }

            if (bestMatch == null && !string.IsNullOrWhiteSpace(carNo))
            {
                bestMatch = orders
                    .Where(o =>
                        string.Equals(o.Buyer, carNo, StringComparison.OrdinalIgnoreCase) &&
                        o.PayStatus == PayStatusEnum.WaitPay)
                    .OrderByDescending(o => o.CreateDate)
                    .FirstOrDefault();
            }

            if (bestMatch != null)
            {
                // The order is read again by id and that copy is updated; if it no longer exists,
                // nothing is written.
                var updated = orderManager.GetById(bestMatch.Id);
                if (updated == null)
                    return;
                // Paid status, pay name, type, client type, amount and paid time are overwritten;
                // Buyer, ProductId and TransactionId are filled only when blank.
                updated.PayStatus = PayStatusEnum.PayFinish;
                updated.PayName = payName;
                updated.PayType = payType;
                updated.ClientType = clientType;
                updated.PayMoney = payMoney;
                updated.PaidDate = paidTime;
                if (string.IsNullOrWhiteSpace(updated.Buyer) && !string.IsNullOrWhiteSpace(carNo))
                    updated.Buyer = carNo;
                if (string.IsNullOrWhiteSpace(updated.ProductId) && !string.IsNullOrWhiteSpace(parkingOrderId))
                    updated.ProductId = parkingOrderId;
                // TransactionId falls back to the pay order, then the parking order id, then an
                // empty string.
                if (string.IsNullOrWhiteSpace(updated.TransactionId))
                    updated.TransactionId = string.IsNullOrWhiteSpace(payOrder) ? (parkingOrderId ?? "") : payOrder;
                // Cash is detected by either the pay type or the "Cash" name; the remark then
                // names the operator when one is known.
                if (string.Equals(payName, "Cash", StringComparison.OrdinalIgnoreCase)
                    || payType == PayTypeEnum.Cash)
                {
                    updated.Remark = string.IsNullOrWhiteSpace(userName) ? "现金支付" : $"现金支付:{userName}";
                }
                orderManager.Update(updated);
                return;
            }

            // With no matching order, only cash payments create a new one; other payment types
            // leave orders unchanged.
            if (payType == PayTypeEnum.Cash || string.Equals(payName, "Cash", StringComparison.OrdinalIgnoreCase))
            {
                // TransactionId falls back to the pay order, then the parking order id; the
                // timestamp is used only when that id is null, because ?? does not replace an
                // empty string.
                orderManager.Add(new CarParking.DAL.Entity.Order
                {
                    Buyer = carNo ?? "",
                    ProductType = ProductTypeEnum.Temp,
                    ProductId = parkingOrderId ?? "",
                    PayMoney = payMoney,
                    PayStatus = PayStatusEnum.PayFinish,
                    PayType = PayTypeEnum.Cash,
                    ClientType = ClientTypeEnum.Cash,
                    PayName = "Cash",
                    TransactionId = string.IsNullOrWhiteSpace(payOrder) ? (parkingOrderId ?? DateTime.Now.ToString("yyyyMMddHHmmssfff")) : payOrder,
                    CreateDate = paidTime,
                    PaidDate = paidTime,
                    Remark = string.IsNullOrWhiteSpace(userName) ? "现金支付" : $"现金支付:{userName}",
                });
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "[ParkingOrder.SyncPaidOrderRecord] 同步订单支付方式失败 car={CarNo} order={OrderId}", carNo, parkingOrderId);
        }
    }

    /// <summary>
    /// Checks run in this order: cash by type or name gives Cash, a "POS" name gives POS, stored
    /// value by type or a "Store" name gives Wechat, and anything else gives Unkown. A cash pay
    /// type therefore wins even when the name is "POS".
    /// </summary>
    private static ClientTypeEnum ResolveClientType(PayTypeEnum payType, string payName)
    {
        if (payType == PayTypeEnum.Cash || string.Equals(payName, "Cash", StringComparison.OrdinalIgnoreCase))
            return ClientTypeEnum.Cash;
        if (string.Equals(payName, "POS", StringComparison.OrdinalIgnoreCase))
            return ClientTypeEnum.POS;
        if (payType == PayTypeEnum.Store || string.Equals(payName, "Store", StringComparison.OrdinalIgnoreCase))
            return ClientTypeEnum.Wechat;
        return ClientTypeEnum.Unkown;
    }

    /// <summary>
    /// Settles a paid exit in four steps: find the in-record, work out the current and arrears
    /// dues, settle the payment, then either add the payment to the in-record (isExit false) or
    /// write the exit record and close the stay.
    /// </summary>
    public static void CompleteElectronicPaidExit(string carNo, int wayId, decimal paidTotal,
        PayTypeEnum payType, string userName, string payOrder, bool isExit = true)
    {
        // A way id of zero or below skips the way lookup; an empty plate is then taken from the
        // way, if there is one.
        var way = wayId > 0 ? new ParkWayManager().GetById(wayId) : null;
        if (string.IsNullOrWhiteSpace(carNo))
        {
            carNo = way?.CarNo ?? "";
        }

        var inManager = new ParkingInRecordManager();
        ParkingInRecord carIn = null;
        // The in-record is looked up by the way's CarInId, then the way's OrderId, then the plate;
        // a record whose Id is zero or below counts as not found.
        if (way != null)
        {
            if (way.CarInId > 0) carIn = inManager.GetById(way.CarInId);
            if (carIn == null || carIn.Id <= 0) if (!string.IsNullOrWhiteSpace(way.OrderId)) carIn = inManager.GetByOrderId(way.OrderId);
        }

        if (carIn == null || carIn.Id <= 0)
        {
            if (!string.IsNullOrWhiteSpace(carNo)) carIn = inManager.GetByCarNo(carNo);
        }

        decimal currentWaitPay = 0;
        decimal arrearsMoney = 0;
        var orderId = carIn?.OrderId ?? way?.OrderId ?? "";

        if (carIn != null && carIn.Id > 0)
        {
            // Dues come from CalculateFee for this in-record and way; plate and order id are then
            // taken from the in-record.
            CalculateFee calculate = new CalculateFee(carIn, wayId);
            currentWaitPay = calculate.AmountWaitPay;
            arrearsMoney = calculate.AmountArrears;
            carNo = carIn.CarNo;
            orderId = carIn.OrderId;
        }
        else if (!string.IsNullOrWhiteSpace(carNo))
        {
            // Without an in-record only the plate's arrears are known, so the current due is 0.
            // Paying 50 against 30 of arrears then splits into 20 current and 30 arrears, and the
            // 20 is recorded only if the way supplied an order id.
            arrearsMoney = new ParkingArrearsManager().GetMoneyByCar(carNo);
        }

        // The operator is the caller's user name, or else the way's watcher.
        var operId = !string.IsNullOrWhiteSpace(userName) ? userName : (way?.Watcher ?? "");
        // A user name of "POS" forces the pay name "POS", which yields the POS client type;
        // otherwise the name follows the pay type.
        var payNameOverride = string.Equals(userName, "POS", StringComparison.OrdinalIgnoreCase)
            ? "POS"
            : null;

        SettleCombinedPayment(carNo, orderId, currentWaitPay, arrearsMoney,
            paidTotal, payType, operId, payOrder, payNameOverride);

        if (!isExit)
        {
            if (carIn != null && carIn.Id > 0)
            {
                // The split is recomputed from the same inputs, so it matches the one used in
                // settlement. Only the current share is added, and the in-record stays open.
                SplitPaidAmount(currentWaitPay, arrearsMoney, paidTotal, out var actualCurrentPay, out _);
                carIn.PaidMoney += actualCurrentPay;
                inManager.Update(carIn);
            }
            return;
        }

        if (carIn == null || carIn.Id <= 0)
            return;

        var outManager = new ParkingOutRecordManager();
        // If an exit record already exists for this order, no second one is written; the stay is
        // only closed.
        if (!string.IsNullOrWhiteSpace(carIn.OrderId) && outManager.GetByOrderId(carIn.OrderId) != null)
        {
            CloseInRecordAfterPaidExit(carIn);
            return;
        }

        var carOut = new ParkingOutRecord();
        // With a way, UpdateParkingOut fills the record from the in-record and the way; without
        // one, the plate, card, way id, exit time and charge type are set here.
        if (way != null)
            CarArrivalHandling.UpdateParkingOut(carOut, carIn, way, CarPayEnum.Normal);
        else
        {
            CarArrivalHandling.UpdateParkingOut(carOut, carIn);
            carOut.CarNo = carIn.CarNo;
            carOut.CardNo = carIn.CardNo;
            carOut.OutWayId = wayId;
            carOut.OutTime = DateExtensions.NowStamp;
            carOut.ChargeType = CarPayEnum.Normal;
        }

        SplitPaidAmount(currentWaitPay, arrearsMoney, paidTotal, out var currentPay, out var arrearPay);
        // The amount falls back to the current due when the in-record has none. PaidMoney includes
        // only the current share; the arrears share goes into the remark.
        carOut.AmountMoney = carIn.AmountMoney > 0 ? carIn.AmountMoney : currentWaitPay;
        carOut.DiscountMoney = carIn.DiscountMoney;
        carOut.PaidMoney = carIn.PaidMoney + currentPay;
        carOut.OutType = TranTypeEnum.Manual;
        carOut.OutOperatorId = operId;
        carOut.UpdateUser = operId;
        carOut.UpdateDate = DateExtensions.NowStamp;
        carOut.Remark = LocalizationHelper.GetString("PaySccess-Welcom");
        if (arrearPay > 0)
        {
            // G29 drops trailing zeros, so 30.00 is written as 30.
            carOut.Remark += "," + LocalizationHelper.GetString("ShouQuQianFei") + arrearPay.ToString("G29");
        }

        // The exit record is added before the in-record is deleted.
        outManager.Add(carOut);
        CloseInRecordAfterPaidExit(carIn);
    }

    private static bool HasFeeByPayOrder(string orderId, string payOrder)
    {
        // Blank ids never match; PayOrder is compared with ==, so the match is exact and
        // case-sensitive.
        if (string.IsNullOrWhiteSpace(orderId) || string.IsNullOrWhiteSpace(payOrder))
            return false;
        var fees = new ParkingFeesManager().GetByOrderId(orderId);
        return fees != null && fees.Exists(f => f.PayOrder == payOrder);
    }

    private static void CloseInRecordAfterPaidExit(ParkingInRecord parkIn)
    {
        if (parkIn == null || parkIn.Id <= 0)
            return;

        var inManager = new ParkingInRecordManager();
        // Deletion by id is tried first; if it returns false, deletion by entity is tried.
        if (!inManager.Delete(parkIn.Id))
            inManager.Delete(parkIn);

        // Warnings for the order are cleared and every area record for the plate is deleted, so
        // nothing of the stay remains.
        if (!string.IsNullOrWhiteSpace(parkIn.OrderId))
            new ParkingWarnManager().Clear(parkIn.OrderId);

        if (string.IsNullOrWhiteSpace(parkIn.CarNo))
            return;

        var areaRecordManager = new ParkingAreaRecordManager();
        var areaRecords = areaRecordManager.GetByCarNo(parkIn.CarNo);
        if (areaRecords == null)
            return;

        foreach (var areaRecord in areaRecords)
            areaRecordManager.Delete(areaRecord.Id);
    }

    /// <summary>
    /// 稳定的 PayName 持久化键（英文）
    /// </summary>
    private static string GetStablePayName(PayTypeEnum payType)
    {
        // Listed pay types map to fixed English keys; any other type is stored under its enum
        // member name.
        return payType switch
        {
            PayTypeEnum.Cash => "Cash",
            PayTypeEnum.Store => "Store",
            PayTypeEnum.Auto => "Auto",
            PayTypeEnum.Qrcode => "Qrcode",
            PayTypeEnum.InPark => "InPark",
            PayTypeEnum.OnWay => "OnWay",
            _ => payType.ToString(),
        };
    }

    /// <summary>
    /// 使用储值车余额 来冲抵欠费金额
    /// </summary>
    public static void ArrearsByValueCard(Car parkCar, List<ParkingArrears> arrearsArr,string userName)
    {
        try
        {           
            var arrearsManager = new ParkingArrearsManager();
            // Arrears are paid from the end of the list backwards, each fully or partly from the
            // balance. With a balance of 50 and list [20, 40], the 40 is paid first, then 10 of
            // the 20, leaving 10 due.
            for (var j = arrearsArr.Count - 1; j >= 0; j--)
            {
                if (parkCar.Balance <= 0)
                {
                    break;
                }
                decimal paidMoney = 0;
                var arrearsMoney = arrearsArr[j].Fee;
                var arrearsCarNo = arrearsArr[j].CarNo;
                if (parkCar.Balance >= arrearsArr[j].Fee)
                {
                    paidMoney = arrearsArr[j].Fee;
                    arrearsArr[j].Fee = 0;
                }
                else
                {
                    paidMoney = parkCar.Balance;
                    arrearsArr[j].Fee -= paidMoney;
                }
                // Each payment gets its own stored-value fee row, with the car's Id as the pay
                // order.
                SavePakingFees(arrearsArr[j].OrderId, paidMoney, PayTypeEnum.Store, userName, parkCar.Id.ToString());
                arrearsArr[j].PaidMoney += paidMoney;
                arrearsArr[j].PaidTime = DateExtensions.NowStamp;
                //如果已缴清，那就停止追缴
                if (arrearsArr[j].Fee <= 0)
                {
                    // Only a fully paid arrear is added to its exit record and closed; a partly
                    // paid one keeps its reduced Fee and stays open.
                    ProcessArrearRecord(arrearsArr[j],paidMoney);
                    arrearsArr[j].RecStatus = 1;
                }
                arrearsManager.Update(arrearsArr[j]);

                parkCar.Balance -= paidMoney;
            }
            // The reduced balance is saved once, after the loop.
            new CarManager().Update(parkCar);
        }
        catch (Exception ex)
        {
            // Errors are logged and not passed to the caller.
            Log.Error(ex.Message + "\r\n" + ex.StackTrace);
        }
    }
    /// <summary>
    /// 用于冲抵刷卡带走的现金. 
    /// </summary>
    /// <param name="carNo">车牌号码</param>
    /// <param name="payMoney">缴现金额</param>
    public static void ArrearsByMoney(string carNo, decimal payMoney,PayTypeEnum payType,string userName)
    {
        try
        {           

            var arrearsManager = new ParkingArrearsManager();
            // The plate's arrears are paid from the last one returned backwards until the cash
            // runs out. With 25 and list [10, 30], 25 of the 30 is paid, leaving 5 due and the 10
            // untouched.
            var arrearsArr = arrearsManager.GetByCarNo(carNo);
            for (var j = arrearsArr.Count - 1; j >= 0; j--)
            {
                if (payMoney <= 0)
                {
                    break;
                }
                decimal paidMoney = 0;
                var arrearsMoney = arrearsArr[j].Fee;
                if (payMoney >= arrearsArr[j].Fee)
                {
                    paidMoney = arrearsArr[j].Fee;
                    arrearsArr[j].Fee = 0;
                }
                else
                {
                    paidMoney = payMoney;
                    arrearsArr[j].Fee -= paidMoney;
                }
                // Each fee row gets a fresh timestamp pay order and the caller's pay type.
                SavePakingFees(arrearsArr[j].OrderId,paidMoney,payType, userName, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                arrearsArr[j].PaidMoney += paidMoney;
                arrearsArr[j].PaidTime = DateExtensions.NowStamp;
                //如果已缴清，那就停止追缴
                if (arrearsArr[j].Fee <= 0)
                {
                    ProcessArrearRecord(arrearsArr[j], paidMoney);
                    arrearsArr[j].RecStatus = 1;
                }
                arrearsManager.Update(arrearsArr[j]);
                // Cash left over after all arrears are paid is not recorded here.
                payMoney -= paidMoney;

            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the plate and not rethrown, so SettleCombinedPayment still
            // goes on to the order sync.
            Log.Error(LocalizationHelper.GetString("ChuLiQianFeiCuoWu") + "(" + carNo + "):" + ex.Message + "\r\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// 使用储值车余额 来冲抵欠费金额
    /// </summary>
    public static void ArrearsByValueCard(List<Car> parkCars, List<ParkingArrears> arrearsArr,string userName)
    {
        try
        {
           
            var arrearsManager = new ParkingArrearsManager();
            // Each arrear, from the last backwards, is paid from the cars in list order, skipping
            // empty balances. A fee of 50 with balances 30 and 40 takes 30 from the first car and
            // 20 from the second, leaving 20 on it.
            for (var j = arrearsArr.Count - 1; j >= 0; j--)
            {
                var residueMoney = arrearsArr[j].Fee;
                foreach (var parkCar in parkCars)
                {
                    // A fully paid fee is exactly 0, so this test stops the next car from being
                    // charged.
                    if (residueMoney == 0)
                    {
                        break;
                    }
                    if (parkCar.Balance <= 0)
                    {
                        continue;
                    }
                    decimal paidMoney = 0;
                    var arrearsMoney = arrearsArr[j].Fee;
                    var arrearsCarNo = arrearsArr[j].CarNo;
                    var parkCarNo = parkCar.CarNo;
                    var parkCarBalance = parkCar.Balance;
                    if (parkCar.Balance >= arrearsArr[j].Fee)
                    {
                        paidMoney = arrearsArr[j].Fee;
                        arrearsArr[j].Fee = 0;
                    }
                    else
                    {
                        paidMoney = parkCar.Balance;
                        arrearsArr[j].Fee -= paidMoney;
                    }
                    // One fee row is written for each car that pays, with that car's Id as the pay
                    // order.
                    SavePakingFees(arrearsArr[j].OrderId, paidMoney, PayTypeEnum.Store, userName, parkCar.Id.ToString());
                    residueMoney = arrearsArr[j].Fee;
                    arrearsArr[j].PaidMoney += paidMoney;
                    arrearsArr[j].PaidTime = DateExtensions.NowStamp;
                    //如果已缴清，那就停止追缴
                    if (arrearsArr[j].Fee <= 0)
                    {
                        ProcessArrearRecord(arrearsArr[j],paidMoney);
                        arrearsArr[j].RecStatus = 1;
                    }
                    arrearsManager.Update(arrearsArr[j]);
                    parkCar.Balance -= paidMoney;
                    // Each car's balance is saved right after it pays, not once at the end.
                    new CarManager().Update(parkCar);

                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message + "\r\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// 使用计次卡减时间 来冲抵欠费金额
    /// </summary>
    /// <param name="carCard">卡片信息</param>
    /// <param name="arrearsArr">欠费明细</param>
    public static void ArrearsByShareAmount(CardType carCard, List<ParkingArrears> arrearsArr, string userName)
    {
        try
        {
            var arrearsManager = new ParkingArrearsManager();
            // Spends the card type's Amount on arrears the same way a balance is spent above, from
            // the last arrear backwards.
            for (var j = arrearsArr.Count - 1; j >= 0; j--)
            {
                if (carCard.Amount <= 0) //如果计时卡剩余时间为0
                {
                    break;
                }

                decimal paidMoney = 0;
                if (carCard.Amount >= arrearsArr[j].Fee)
                {
                    paidMoney = arrearsArr[j].Fee;
                    arrearsArr[j].Fee = 0;
                }
                else
                {
                    paidMoney = carCard.Amount;
                    arrearsArr[j].Fee -= paidMoney;
                }
                // These fee rows use the stored-value pay type and the card type's Id as the pay
                // order.
                SavePakingFees(arrearsArr[j].OrderId, paidMoney, PayTypeEnum.Store, userName, carCard.Id.ToString());
                arrearsArr[j].PaidMoney += paidMoney;
                arrearsArr[j].PaidTime = DateExtensions.NowStamp;
                //如果已缴清，那就停止追缴
                if (arrearsArr[j].Fee <= 0)
                {
                    
                    ProcessArrearRecord(arrearsArr[j],paidMoney);
                    arrearsArr[j].RecStatus = 1;
                }
                arrearsManager.Update(arrearsArr[j]);
            
                carCard.Amount -=paidMoney;
            }

            // The reduced Amount is saved once, after the loop.
            new CardTypeManager().Update(carCard);
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message + "\r\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// 通过欠费记录生成出场记录
    /// </summary>
    public static void ProcessArrearRecord(ParkingArrears arrear,decimal amount)
    {
        ParkingOutRecord record = new ParkingOutRecord();
        // An arrear with exit type ArreaAdd gets a new exit record. For any other arrear, amount is
        // added to PaidMoney on the order's existing exit record; nothing changes if there is
        // none.
        if (arrear.OutType == TranTypeEnum.ArreaAdd)
        {
            record = SaveParkingOutByArrear(arrear, amount);
        }
        else
        {
            var outRecordRepo = new ParkingOutRecordManager();
            record = outRecordRepo.GetByOrderId(arrear.OrderId);
            if (record != null)
            {
                record.PaidMoney += amount;
                outRecordRepo.Update(record);
            }
        }

        // The log entry links to the exit record's id, or to 0 when none was found.
        CarArrivalHandling.WriteLog(arrear.CarNo,arrear.OrderId, LocalizationHelper.GetString("ShouQuQianFei") + amount,record == null?0:record.Id);
    }

    /// <summary>
    /// 保存一条新的出场记录（停车记录转欠费的时候）
    /// </summary>
    public static ParkingOutRecord SaveParkingOutByArrear(ParkingArrears arrear,decimal money)
    {
        // Builds an exit record from the arrear with charge type ArrearagePaid; the arrear's colour
        // and type fill both the in and out sides.
        var record = new ParkingOutRecord();

        record.OrderId = arrear.OrderId;
        record.CarNo = arrear.CarNo;
        record.ChargeType = CarPayEnum.ArrearagePaid;
        record.OutCarColor = arrear.CarColor;
        record.OutCarType = arrear.CarType;
        record.OutWayId = arrear.OutWayId;
        record.CardNo = arrear.CardNo;
        record.OutTime = arrear.OutTime;
        record.OutImg = arrear.OutImg;
        record.OutCpChanged = 0;
        record.OutOperatorId = arrear.OutOperatorId;
        record.UpdateUser = arrear.OutOperatorId;
        record.UpdateDate = DateTime.Now.ToUnixTimeStamp();
        record.AmountMoney = arrear.AmountMoney;
        record.DiscountMoney = arrear.DiscountMoney;
        // PaidMoney is the arrear's PaidMoney at the time of the call plus money.
        record.PaidMoney = arrear.PaidMoney + money;
        record.RecStatus = 0;
        record.Remark = LocalizationHelper.GetString("QianFeiBuJiaoChuChang");
        record.PlateId = "0";
        record.InImg = arrear.InImg;
        record.InOperatorId = arrear.InOperatorId;
        record.InTime = arrear.InTime;
        record.InType = arrear.InType;
        record.InWayId = arrear.InWayId;
        record.InCarColor = arrear.CarColor;
        record.InCarType = arrear.CarType;
        record.InCpChanged = 0;
        record.InRemark = arrear.InRemark;
        record = new ParkingOutRecordManager().Add(record);
        return record;
    }
}
