/*
 * Keeps one daily totals row for the car park in a static cache and adds to it on each entry,
 * exit, fee and card operation. Every public method first calls getObj, which returns the cached
 * row for today or loads or creates it through SumManager. The method then changes that row and
 * writes it back with SumManager.Update. Fee records are sorted into cash, stored-value or
 * electronic takings by ClassifyPayChannel. Every method catches and drops its own exceptions, so
 * a failed count is lost without notice.
 */
using System;
using System.Linq;
using CarParking.Comm.Extension;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.Service.Manager;
using Newtonsoft.Json;

namespace CarParking.Service;

public class SumService
{
    /// <summary>
    /// Shared by all callers. Every method changes this one object in place and saves it.
    /// </summary>
    public static Sum sumObj = new Sum();


    public static Sum GetToday()
    {
        return getObj();
    }



    /// <summary>
    /// The cache is reused only when it has a stored Id and its date is today. Otherwise today's
    /// row is read from the database, or inserted when there is none. After midnight the first call
    /// moves the cache to a new row. If an exception occurs, whatever sumObj holds at that point is
    /// returned.
    /// </summary>
    private static Sum getObj()
    {
        try
        {
            DateTime dt = DateTime.Today;
            if(sumObj!=null && sumObj.Id>0)
            {
                if (sumObj.Dt.Date == dt)
                {
                    return sumObj;
                }
            }


            SumManager sumManager = new SumManager();

            sumObj = sumManager.GetByDate(dt);
            if (sumObj == null)
            {
                sumObj = new Sum();
                sumObj.Dt = dt;
                sumObj = sumManager.Add(sumObj);
            }


        }catch(Exception e)
        {
        }

        return sumObj;
    }


    public static void  SumIn(ParkingInRecord record)
    {


        try
        {
            var sum = getObj();

            sum.CarInCount = sum.CarInCount + 1;
            SumManager sumManager = new SumManager();
            // Saving sumObj saves the change made through sum, because getObj always returns
            // sumObj itself.
            sumManager.Update(sumObj);

        }
        catch (Exception e)
        {
        }
    
       
    }


    //出场收入-次数
    public static void SumOut(ParkingOutRecord record)
    {
        try
        {
            var sum = getObj();
            sum.CarOutCount = sum.CarOutCount + 1;

            if (record.AmountMoney > 0)
            {//需支付
                sum.NeedPay += record.AmountMoney;
            }


            if (record.DiscountMoney > 0)
            {//优惠活动
                // Counts exits that had any discount, not the amount of money discounted.
                sum.Discount += 1;
            }
            if (record.PaidMoney > 0)
            {//已支付
                sum.Paid += record.PaidMoney;

                sum.CarPaidCount = sum.CarPaidCount + 1;
            }

            // Stay length in hours picks exactly one bucket, and each bound is exclusive. For
            // example, an entry at 10:00 and an exit at 12:30 gives 2.5 hours, so TimeIn3 is
            // counted. A stay of exactly 1 hour also lands in TimeIn3.
            var tim = record.OutTime.FromUnixTimeStamp() - record.InTime.FromUnixTimeStamp();
            if (tim.TotalHours < 1)
            {
                sum.TimeIn1 = sum.TimeIn1 + 1;
            }
            else if (tim.TotalHours < 3)
            {
                sum.TimeIn3 = sum.TimeIn3 + 1;
            }
            else if (tim.TotalHours < 6)
            {
                sum.TimeIn6 = sum.TimeIn6 + 1;
            }
            else if (tim.TotalHours < 12)
            {
                sum.TimeIn12 = sum.TimeIn12 + 1;
            }
            else if (tim.TotalHours < 24)
            {
                sum.TimeIn24 = sum.TimeIn24 + 1;
            }
            else
            {
                sum.TimeInUp = sum.TimeInUp + 1;
            }


            // CardNo 0 counts as a free vehicle. Any other value is looked up as a card type. A
            // type that is missing or not one of the three listed adds to no vehicle category.
            if (record.CardNo == 0)
            {
                sum.CarByFree  = sum.CarByFree + 1; //免费车
            }
            else
            {
                //查询卡类型
                CardTypeManager cardTypeManager = new CardTypeManager();
                var cardTypeEntity = cardTypeManager.GetById(record.CardNo);
                if (cardTypeEntity != null)
                {
                    if (cardTypeEntity.Cardtype == CardTypeEnum.Temp)
                    {
                        sum.CarByTemp = sum.CarByTemp + 1; //临时车
                    }
                    else if (cardTypeEntity.Cardtype == CardTypeEnum.Month)
                    {
                        sum.CarByMonth = sum.CarByMonth + 1; //固定车
                    }
                    else if (cardTypeEntity.Cardtype == CardTypeEnum.Stored)
                    {
                        sum.CarByStore = sum.CarByStore + 1; //储值车
                    }
                }
            }



            
         

            SumManager sumManager = new SumManager();
            sumManager.Update(sumObj);

        }
        catch (Exception e)
        {
        }
    }

    public static void SumFee(ParkingFees record)
    {

        try
        {
            var Sum = getObj();
            // Any channel value other than 0 or 1 adds to Epay.
            int channel = ClassifyPayChannel(record);
            if (channel == 0)
            {
                Sum.Cash = Sum.Cash + record.PayMoney; //现金支付
            }
            else if (channel == 1)
            {
                Sum.Chuzhika = Sum.Chuzhika + record.PayMoney; //储值卡
            }
            else
            {
                Sum.Epay = Sum.Epay + record.PayMoney; //电子支付
            }

            SumManager sumManager = new SumManager();
            sumManager.Update(sumObj);

        }
        catch (Exception e)
        {
        }
    }


    /// <summary>
    /// 按支付方式归类：0现金支付 1储值支付 2电子支付（微信/扫码等）。与 PayTypeEnum 一致，并兼容英文名与中文名。
    /// </summary>
    public static int ClassifyPayChannel(ParkingFees record)
    {
        if (record.PayType == PayTypeEnum.Cash)
            return 0;
        if (record.PayType == PayTypeEnum.Store)
            return 1;
        var n = (record.PayName ?? "").Trim();
        if (n.Length == 0)
            return 2;
        if (IsCashPayName(n))
            return 0;
        if (IsStorePayName(n))
            return 1;
        return 2;
    }

    private static bool IsCashPayName(string n)
    {
        // Contains makes any name that includes the cash word count as cash, not just an exact
        // match.
        if (n.Equals("Cash", StringComparison.OrdinalIgnoreCase) ||
            n.Equals("XianJinZhiFu", StringComparison.OrdinalIgnoreCase) ||
            n.Equals("现金支付", StringComparison.Ordinal) ||
            n.Contains("现金", StringComparison.Ordinal))
            return true;
        // Also matches the localized text for the cash key. A blank result is ignored, so it never
        // matches everything.
        var cn = CarParking.Comm.Helper.LocalizationHelper.GetString("XianJinZhiFu");
        return !string.IsNullOrWhiteSpace(cn) && n.Equals(cn, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsStorePayName(string n)
    {
        if (n.Equals("Store", StringComparison.OrdinalIgnoreCase) ||
            n.Equals("Card", StringComparison.OrdinalIgnoreCase) ||
            n.Equals("ChuZhiZhiFu", StringComparison.OrdinalIgnoreCase) ||
            n.Equals("储值支付", StringComparison.Ordinal) ||
            n.Contains("储值", StringComparison.Ordinal))
            return true;
        // Same localized match as for cash, using the stored-value key.
        var cn = CarParking.Comm.Helper.LocalizationHelper.GetString("ChuZhiZhiFu");
        return !string.IsNullOrWhiteSpace(cn) && n.Equals(cn, StringComparison.OrdinalIgnoreCase);
    }

    //卡的收款
    public static void SumAction(CardAction record)
    {
        try
        {
            var Sum = getObj();
            // OpKind 0 adds to Yueka. Every other value adds to Chuzhi.
            if (record.OpKind == 0)
            {
                Sum.Yueka = Sum.Yueka + record.OpMoney; //月卡
            }
            else
            {
                Sum.Chuzhi = Sum.Chuzhi + record.OpMoney; //储值
            }

            SumManager sumManager = new SumManager();
            sumManager.Update(sumObj);

        }
        catch (Exception e)
        {
        }
    }

}
