/*
 * Reply shapes of the booth's look-up calls: card types, the registered-car roster, traffic
 * records and their detail, and the operator's shift summary. The server sends the stored fields
 * (camelCase JSON of these property names); the Display* and Is* members are worked out here from
 * those fields, so a plateless mark, a remark key or a status kind shows the same way in every
 * window. The validity fields of CarRowDto and the status fields of RecordRowDto are filled by
 * the view models before a row is shown.
 */
using CarParking.Comm.Helper;
using CarParking.FeeClient.Localization;

namespace CarParking.FeeClient.Models;

/// <summary>编号 + 名称（车辆类型等下拉项）。</summary>
public sealed class IdNameDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Name 为空时的备用名称。</summary>
    public string? CardName { get; set; }
}

/// <summary>入库车辆（月卡、储值、免费、黑名单等）。</summary>
public sealed class CarRowDto
{
    public int Id { get; set; }
    public int CardTypeId { get; set; }
    /// <summary>卡类别，取值同 CardTypeEnum：0 临时、1 月卡、2 储值、3 免费、4 预约、5 黑名单。</summary>
    public int CardKind { get; set; }
    public string CarNo { get; set; } = "";
    public string CardName { get; set; } = "";
    public string TrueName { get; set; } = "";
    public string Phone { get; set; } = "";
    public string StartDate { get; set; } = "";
    public string EndDate { get; set; } = "";
    public string Balance { get; set; } = "";
    public string Remark { get; set; } = "";
    public bool HasBalance { get; set; }
    /// <summary>valid / expiring / expired / blacklist，由列表页判定。</summary>
    public string ValidityKind { get; set; } = "";
    public string ValidityText { get; set; } = "";

    public bool IsStoredValue => CardKind == 2;
    public bool IsValid => ValidityKind == "valid";
    public bool IsExpiring => ValidityKind == "expiring";
    public bool IsExpired => ValidityKind == "expired";
    public bool IsBlacklist => ValidityKind == "blacklist";
    public string DisplayRemark => RemarkTranslator.Translate(Remark);
}

/// <summary>通行记录列表行（入场 / 出场 / 欠费 / 异常）。</summary>
public sealed class RecordRowDto
{
    public int Id { get; set; }
    public string CarNo { get; set; } = "";
    public string CardName { get; set; } = "";
    public string InTime { get; set; } = "";
    public string OutTime { get; set; } = "";
    public string Amount { get; set; } = "";
    public string AmountInfo { get; set; } = "";
    public string TimeInfo { get; set; } = "";
    public string Remark { get; set; } = "";
    public bool HasAmount { get; set; }
    /// <summary>in / out / arrear / ab，由列表页按查询类别填写。</summary>
    public string StatusKind { get; set; } = "";
    public string StatusText { get; set; } = "";

    public bool IsExited => StatusKind == "out";
    public bool IsArrear => StatusKind == "arrear";
    public bool IsAbnormal => StatusKind == "ab";
    public bool IsOnSite => !IsExited && !IsArrear && !IsAbnormal;
    public string DisplayCarNo => PlateText.Display(CarNo);
    public string DisplayRemark => RemarkTranslator.Translate(Remark);
}

/// <summary>通行记录详情。</summary>
public sealed class RecordDetailDto
{
    public string Kind { get; set; } = "";
    public int Id { get; set; }
    public string CarNo { get; set; } = "";
    public string CardName { get; set; } = "";
    public string InTime { get; set; } = "";
    public string OutTime { get; set; } = "";
    public string InWayName { get; set; } = "";
    public string OutWayName { get; set; } = "";
    public string InOperator { get; set; } = "";
    public string OutOperator { get; set; } = "";
    public string InTypeName { get; set; } = "";
    public string OutTypeName { get; set; } = "";
    public decimal AmountMoney { get; set; }
    public decimal PaidMoney { get; set; }
    public decimal DiscountMoney { get; set; }
    public decimal Fee { get; set; }
    public string ParkingTime { get; set; } = "";
    public string Remark { get; set; } = "";
    public string InRemark { get; set; } = "";
    public string InImg { get; set; } = "";
    public string OutImg { get; set; } = "";

    public string DisplayCarNo => PlateText.Display(CarNo);
    public string DisplayRemark => RemarkTranslator.Translate(Remark);
    public string DisplayInRemark => RemarkTranslator.Translate(InRemark);
}

/// <summary>收费员当班汇总（交接班）。</summary>
public sealed class WorkInfoDto
{
    public int Id { get; set; }
    public string UserName { get; set; } = "";
    /// <summary>上班时间（Unix 秒），StartDateName 为其文本。</summary>
    public long StartDate { get; set; }
    public string StartDateName { get; set; } = "";
    /// <summary>0 表示仍在当班。</summary>
    public int IsFinished { get; set; }
    public long EndDate { get; set; }
    public string EndDateName { get; set; } = "";
    public int InCar { get; set; }
    public int OutCar { get; set; }
    public int AbCar { get; set; }
    public int ArrearsCar { get; set; }
    public decimal CashFee { get; set; }
    public decimal PhoneFee { get; set; }
    public decimal TotalFee { get; set; }
    public string PrintUrl { get; set; } = "";
}

/// <summary>车牌显示：空为破折号，无牌标记为本地化「无牌车」。</summary>
internal static class PlateText
{
    public static string Display(string? carNo)
    {
        if (string.IsNullOrWhiteSpace(carNo))
            return LocalizationService.Instance["Common.Dash"];
        return PlateNoHelper.IsNoPlate(carNo) ? LocalizationService.Instance["Way.NoPlate"] : carNo;
    }
}
