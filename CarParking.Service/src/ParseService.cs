/*
 * Turns a lane's vehicle status into the text for the gate screen and the voice prompt. Parse maps
 * the status code in a DeviceResponse, and for normal entry and exit the card type, to one of the
 * comma-separated templates below, and decides whether the gate opens. ParseDisplay then replaces
 * each braced placeholder with data from a ParkWayModel and the response. ConvertLines cuts the
 * finished text into a fixed number of screen lines. Templates and placeholders are both built
 * from the same LocalizationHelper lookups on each access, so a braced token in a template matches
 * the token ParseDisplay searches for.
 */
using CarParking.Comm;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.Service.Manager;


namespace CarParking.Service
{
    /// <summary>
    /// Every member is static, and uncarno is the only stored value, so callers share no
    /// per-instance state.
    /// </summary>
    public class ParseService
    {
        #region 根据配置文件格式，展示文本
        //欢迎光临 实现自定义操作显示语音等文字
        public static string entry
        {
            get
            {
                // Each template puts the plate and vehicle-type placeholders first and then plain
                // phrases, all separated by commas so ConvertLines can split them. For example, if
                // the four lookups returned P, T, W and E, the value would be "{P},{T},W,E".
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("HuanYingGuangLin") + "," + LocalizationHelper.GetStringWithDefault("QingRuChang");
            }
        }
        public static string entryfordate
        {
            get
            {
                // The DaoQiShiJian text appears twice. The bare copy stays as a visible label, and
                // the braced copy is replaced by ParseDisplay with RemainDays followed by the Tian
                // text.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("DaoQiShiJian") + ",{" + LocalizationHelper.GetStringWithDefault("DaoQiShiJian") + "}";
            }
        }
        public static string entryforval
        {
            get
            {
                // As in entryfordate, but the braced ZhangHuYuE copy is replaced with RemainAmount
                // followed by the Yuan text.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("ZhangHuYuE") + ",{" + LocalizationHelper.GetStringWithDefault("ZhangHuYuE") + "}";
            }
        }
        public static string entryvistorl
        {
            get
            {
                // Parse shows this template for WayConfirm. Its gate stays closed.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("FangKeCheLiang") + "," + LocalizationHelper.GetStringWithDefault("QingSaoMaDengJi");
            }
        }

        public static string exit
        {
            get
            {
                // Parse uses this for GoodTrip when the card type is neither a date type nor
                // Stored.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("YiLuPingAn") + "," + LocalizationHelper.GetStringWithDefault("QingTongXing");
            }
        }
        public static string exitfordate
        {
            get
            {
                // Same text as entryfordate. Parse picks it for GoodTrip with Month or
                // Reserve.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("DaoQiShiJian") + ",{" + LocalizationHelper.GetStringWithDefault("DaoQiShiJian") + "}";
            }
        }
        public static string exitforval
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("ZhangHuYuE") + ",{" + LocalizationHelper.GetStringWithDefault("ZhangHuYuE") + "}";
            }
        }
        public static string pay
        {
            get
            {
                // Has three placeholders: parking time, filled from GetParkingTime, and the
                // amount, filled from NeedPayMoney. No comma separates the QingZhiFu text from the
                // amount placeholder, so the two stay in one segment when split.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + "{" + LocalizationHelper.GetStringWithDefault("TingCheShiChang") + "}," + LocalizationHelper.GetStringWithDefault("QingZhiFu") + "{" + LocalizationHelper.GetStringWithDefault("YingFuJinE") + "}";
            }
        }
        //禁止通行
        public static string disableclose
        {
            get
            {
                // Parse uses this template for both the Archive and CloseWay codes.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("CheDaoGuanBi") + "," + LocalizationHelper.GetStringWithDefault("JingZhiTongXing");

            }
        }
        public static string disablefull
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("CheWeiYiMan") + "," + LocalizationHelper.GetStringWithDefault("JingZhiTongXing");
            }
        }
        public static string disablecard
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("CiLeiCheLiang") + "," + LocalizationHelper.GetStringWithDefault("JingZhiTongXing");
            }
        }
        public static string disableblack
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("HeiMingDanCheLiang") + "," + LocalizationHelper.GetStringWithDefault("JingZhiTongXing");
            }
        }
        public static string disabletime
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("CiShiDuan") + "," + LocalizationHelper.GetStringWithDefault("JingZhiTongXing");
            }
        }
        //报错  禁止通行
        public static string errorway
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("CheDaoCuoWu") + "," + LocalizationHelper.GetStringWithDefault("QingJianChaPeiZhi");
            }
        }
        public static string errordevice
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("SheBeiCuoWu") + "," + LocalizationHelper.GetStringWithDefault("QingJianChaPeiZhi");
            }
        }
        public static string errorrepeat
        {
            get
            {
                // Shared by the RepeatPlate and RepeatEntry codes.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("ChongFuShiBie") + "," + LocalizationHelper.GetStringWithDefault("QingDengDai");
            }
        }
        public static string errortime
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("TingCheShiChangXiaoYuSheZhiShiJian") + "," + LocalizationHelper.GetStringWithDefault("QingDengDai");
            }
        }
        public static string errorexsit
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("YiZaiChangNei") + "," + LocalizationHelper.GetStringWithDefault("QingDengDai");
            }
        }
        public static string errorno
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("WuRuChangJiLu") + "," + LocalizationHelper.GetStringWithDefault("DengDaiKeFuChuLi");
            }
        }
        /// <summary>
        /// This is a field, not a property, so its lookup runs once when the class is initialized
        /// and every later read returns that stored string. It has no placeholders, so ParseDisplay
        /// only applies the no-plate literal replacement to it.
        /// </summary>
        public static string uncarno = LocalizationHelper.GetStringWithDefault("WJCDCLQDDRGCL");
        public static string errorin
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("RuKouCheDao") + "," + LocalizationHelper.GetStringWithDefault("QingDengDai");
            }
        }
        public static string errorsub
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," +  LocalizationHelper.GetStringWithDefault("FuZhuShiBie") + "," + LocalizationHelper.GetStringWithDefault("QingDengDaiRenGongChuLi");
            }
        }
        public static string errorsystem
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("XiTongCuoWu") + "," + LocalizationHelper.GetStringWithDefault("QingDengDaiRenGongChuLi");
            }
        }
        public static string errorcarno
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("WuCheLiangXinXi") + "," + LocalizationHelper.GetStringWithDefault("QingDengDaiRenGongChuLi");
            }
        }
        public static string unlicense
        {
            get
            {
                // Has no vehicle-type segment, only the plate placeholder and one phrase.
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + LocalizationHelper.GetStringWithDefault("WPCLQSMHTX");
            }
        }
        public static string wait
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("QingDengDai") + "," + LocalizationHelper.GetStringWithDefault("RenGongChuLi");
            }
        }
        public static string remote
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("YuanChengKaiZha") + "," + LocalizationHelper.GetStringWithDefault("QingTongXing");
            }
        }
        public static string mulcarno
        {
            get
            {
                return "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}," + "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}," + LocalizationHelper.GetStringWithDefault("DuoWeiDuoChe") + "," + LocalizationHelper.GetStringWithDefault("CheWeiYiMan");
            }
        }
        #endregion
        /// <summary>
        /// Parse returns a model rather than throwing. Status is true whenever the switch
        /// completes. For a code that no case handles, ProcessResult is left untouched and IsOpen
        /// stays false.
        /// </summary>
        public static ParseModel Parse(DeviceResponse response)
        {
            ParseModel model = new ParseModel();
            try
            {
                // The gate is set closed first, so only the Welcome and GoodTrip branches
                // below can open it.
                model.IsOpen = false;
                switch (response.Code)
                {
                    case WayCarStatus.NoThrough_Way:
                        model.ProcessResult = disableclose;
                        break;
                    case WayCarStatus.NoThrough_Black:
                        model.ProcessResult = disableblack;
                        break;
                    case WayCarStatus.NoThrough_WayTime:
                        model.ProcessResult = disabletime;
                        break;
                    case WayCarStatus.NoThrough_LotOver_In:
                        model.ProcessResult = disablefull;
                        break;
                    case WayCarStatus.NoThrough_CardNo:
                        model.ProcessResult = disablecard;
                        break;
                    case WayCarStatus.NoThrough_LotOver_Out:
                    case WayCarStatus.Error_Way:
                        model.ProcessResult = errorway;
                        break;
                    case WayCarStatus.Error_Device:
                        model.ProcessResult = errordevice;
                        break;
                    case WayCarStatus.CarPlateRepeat:
                    case WayCarStatus.WayLastCarSame:
                        model.ProcessResult = errorrepeat;
                        break;
                    case WayCarStatus.ParkingTimeLessThanSetting:
                        model.ProcessResult = errortime;
                        break;
                    case WayCarStatus.CarNo_Unlicensed:
                        model.ProcessResult = unlicense;
                        break;
                    case WayCarStatus.WaitingPay:
                        model.ProcessResult = pay;
                        break;
                    case WayCarStatus.WaitingService:
                        model.ProcessResult = wait;
                        break;
                    case WayCarStatus.Welcome:
                        // Month and Reserve cards get the days-left template, as on exit.
                        if (response.CardType == CardTypeEnum.Month || response.CardType == CardTypeEnum.Reserve)
                        {
                            model.ProcessResult = entryfordate;
                        }
                        else if (response.CardType == CardTypeEnum.Stored)
                        {
                            model.ProcessResult = entryforval;
                        }
                        else
                        {
                            model.ProcessResult = entry;
                        }
                        // The gate opens on every normal entry, whatever template was chosen.
                        model.IsOpen = true;
                        break;
                    case WayCarStatus.GoodTrip:
                        // The exit branch also treats Reserve as a date card, so its days-left
                        // value is shown on exit.
                        if (response.CardType == CardTypeEnum.Month || response.CardType == CardTypeEnum.Reserve)
                        {
                            model.ProcessResult = exitfordate;
                        }
                        else if (response.CardType == CardTypeEnum.Stored)
                        {
                            model.ProcessResult = exitforval;
                        }
                        else
                        {
                            model.ProcessResult = exit;
                        }
                        model.IsOpen = true;
                        break;
                    case WayCarStatus.CarNo_Null:
                        model.ProcessResult = uncarno;
                        break;
                    case WayCarStatus.ExistsParkingIn:
                        model.ProcessResult = errorexsit;
                        break;
                    case WayCarStatus.NotFindParkingRecord:
                    case WayCarStatus.ExistsParkingIn_No:
                        model.ProcessResult = errorno;
                        break;
                    case WayCarStatus.WayIsIn:
                        model.ProcessResult = errorin;
                        break;
                    case WayCarStatus.RemoteOpen:
                        model.ProcessResult = remote;
                        break;
                    case WayCarStatus.NoThrough_LotOver_ParkSpace:
                        model.ProcessResult = mulcarno;
                        break;
                    case WayCarStatus.WayConfirm:
                        model.ProcessResult = entryvistorl;
                        break;
                    case WayCarStatus.SubCamera:
                        model.ProcessResult = errorsub;
                        break;
                    case WayCarStatus.SystemError:
                        model.ProcessResult = errorsystem;
                        break;
                    case WayCarStatus.None:
                        model.ProcessResult = errorcarno;
                        break;
                }
                // Status and Message only report that the mapping ran. Whether the vehicle may
                // pass is carried by IsOpen.
                model.Status = true;
                model.Message = "处理成功";
            }
            catch (Exception ex)
            {
                // Any exception shows the errorsystem template with the gate closed, and the
                // exception text is kept in Message.
                model.Status = false;
                model.Message = ex.Message;
                model.ProcessResult = errorsystem;
                model.IsOpen = false;
            }
            return model;
        }
        /// <summary>
        /// ConvertLines splits the message on commas and fits the pieces to the number of screen
        /// lines given by line.
        /// </summary>
        public static List<string> ConvertLines(string message,int line)
        {
            List<string> list = new List<string>();
            var templist = message.Split(',').ToList();
            if (line < templist.Count)
            {
                if (line == 1)
                {
                    list.Add(message);
                }
                else if (line == 2)
                {
                    string str = "";
                    string str1 = "";
                    foreach (var item in templist)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            if (string.IsNullOrEmpty(str))
                            {
                                str = item;
                            }
                            else
                            {
                                str1 = str1 + "," + item;
                            }
                        }
                    }
                    list.Add(str);
                    list.Add(str1);
                }
                else if (line == 3)
                {
                    string str = "";
                    string str1 = "";
                    string str2 = "";
                    foreach (var item in templist)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            if (string.IsNullOrEmpty(str))
                            {
                                str = item;
                            }
                            else if (string.IsNullOrEmpty(str1))
                            {
                                str1 = item;
                            }
                            else
                            {
                                str2 = str2 + "," + item;
                            }
                        }
                    }
                    list.Add(str);
                    list.Add(str1);
                    list.Add(str2);
                }

            }
            else
            {
                if (templist.Count < line)
                {
                    for(int i = 0; i < line - templist.Count; i++)
                    {
                        templist.Add(" ");
                    }
                }
                return templist.ToList();
            }
            return list;
        }
        /// <summary>
        /// ParseDisplay fills a template built by Parse. The plate comes from model.CarNo, the
        /// vehicle type from model or response, and the days, balance and fee from response.
        /// Parking time comes from the database through GetParkingTime.
        /// </summary>
        public static string ParseDisplay(string message, ParkWayModel model, DeviceResponse response)
        {
            var str = message;
            try
            {
                // The placeholders are rebuilt with the same lookups and braces as the template
                // properties. That is what lets Contains and Replace find them.
                var ChePaiHaoMa = "{" + LocalizationHelper.GetStringWithDefault("ChePaiHaoMa") + "}";
                var CheLiangLeiXing = "{" + LocalizationHelper.GetStringWithDefault("CheLiangLeiXing") + "}";
                var DaoQiShiJian = "{" + LocalizationHelper.GetStringWithDefault("DaoQiShiJian") + "}";
                var ZhangHuYuE = "{" + LocalizationHelper.GetStringWithDefault("ZhangHuYuE") + "}";
                var TingCheShiChang = "{" + LocalizationHelper.GetStringWithDefault("TingCheShiChang") + "}";
                var YingFuJinE = "{" + LocalizationHelper.GetStringWithDefault("YingFuJinE") + "}";
                if (str.Contains(ChePaiHaoMa))
                {
                    str = str.Replace(ChePaiHaoMa, FormatCarNo(model.CarNo));
                }
                if (str.Contains(CheLiangLeiXing))
                {
                    // A blacklisted car takes priority over a special car. A car counts as special
                    // when SpecialCar is 1 or response.Message equals a fixed literal. Otherwise
                    // the card name is shown.
                    if (model.CarStatus == WayCarStatus.NoThrough_Black)
                    {
                        str = str.Replace(CheLiangLeiXing, LocalizationHelper.GetStringWithDefault("HeiMingDanCheLiang"));
                    }
                    else if (model.SpecialCar == 1 || response.Message == "特殊车辆")
                    {
                        str = str.Replace(CheLiangLeiXing, LocalizationHelper.GetStringWithDefault("BaiMingDanCheLiang"));
                    }
                    else
                    {
                        str = str.Replace(CheLiangLeiXing, model.CardName);
                    }
                }
                if (str.Contains(DaoQiShiJian))
                {
                    // For example, RemainDays 30 becomes "30" followed by the Tian text.
                    str = str.Replace(DaoQiShiJian, response.RemainDays.ToString() + LocalizationHelper.GetStringWithDefault("Tian"));
                }
                if (str.Contains(ZhangHuYuE))
                {
                    str = str.Replace(ZhangHuYuE, response.RemainAmount.ToString() + LocalizationHelper.GetStringWithDefault("Yuan"));
                }
                if (str.Contains(TingCheShiChang))
                {
                    // GetParkingTime is only called, and the entry record only read, when the
                    // template contains the parking-time placeholder.
                    str = str.Replace(TingCheShiChang, Formatter.SecToDateStr(GetParkingTime(model)));
                }
                if (str.Contains(YingFuJinE))
                {
                    // For a decimal, the G29 format drops trailing zeros, so 12.50 is shown as
                    // "12.5" followed by the Yuan text.
                    str = str.Replace(YingFuJinE, response.NeedPayMoney.ToString("G29") + LocalizationHelper.GetStringWithDefault("Yuan"));
                }
                // An empty replacement, such as an empty CardName, leaves ",," in the text. The
                // loop repeats because one Replace pass turns ",,," into ",,". The Trim then
                // removes commas left at either end.
                while (str.Contains(",,"))
                {
                    str = str.Replace(",,", ",");
                }
                str = str.Trim(',');
                // This runs last, so literals that came in through CarNo or CardName are localized
                // as well.
                str = LocalizeNoPlateLiteral(str);
            }
            catch (Exception)
            {

            }
            // If any step throws, the exception is swallowed and the text is returned as far as
            // substitution had got.
            return str;
           
        }
        /// <summary>
        /// 无牌车在语音、显示等场景下按本地化展示
        /// </summary>
        public static string FormatCarNo(string? carNo)
        {
            // Null becomes an empty string. A number that PlateNoHelper reports as no-plate is
            // replaced by the localized WuPaiChe text.
            if (PlateNoHelper.IsNoPlate(carNo))
                return LocalizationHelper.GetStringWithDefault("WuPaiChe");
            return carNo ?? "";
        }
        private static string LocalizeNoPlateLiteral(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string noPlate = LocalizationHelper.GetStringWithDefault("WuPaiChe");
            // The text is returned unchanged when the lookup is empty or equals either of two
            // fixed values. This way four fixed literals are never replaced by nothing or by
            // themselves.
            if (string.IsNullOrEmpty(noPlate) || noPlate == "无牌车" || noPlate == "WuPaiChe") return text;
            return text
                .Replace("无牌车", noPlate, StringComparison.Ordinal)
                .Replace("無牌車", noPlate, StringComparison.Ordinal)
                .Replace("_无_", noPlate, StringComparison.Ordinal)
                .Replace("_無_", noPlate, StringComparison.Ordinal);
        }
        /// <summary>
        /// GetParkingTime returns 0 when CarInId is not positive, when no entry record is found, or
        /// when its InTime is 0. Each call creates a new ParkingInRecordManager and does one lookup
        /// by id.
        /// </summary>
        public static double GetParkingTime(ParkWayModel way)
        {
            double time = 0;
            if (way.CarInId > 0)
            {
                var inRecord = new ParkingInRecordManager().GetById(way.CarInId);
                if (inRecord != null)
                {
                    if (inRecord.InTime == 0)
                    {
                        return 0;
                    }
                    if (inRecord.CalculateOutTime == 0)
                    {
                        // The result is the current ToUnixTimeStamp minus InTime, which
                        // ParseDisplay passes to Formatter.SecToDateStr. For example, InTime 1000
                        // and a current stamp of 4600 give 3600.
                        time = DateTime.Now.ToUnixTimeStamp() - inRecord.InTime;
                    }
                    else
                    {
                        time = DateTime.Now.ToUnixTimeStamp() - inRecord.InTime;
                    }
                }
            }
            return time;
        }
    }   
}
