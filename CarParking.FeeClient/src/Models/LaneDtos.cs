/*
 * Reply and request shapes of the booth's lane calls: space figures, per-lane plate reads and
 * events, the plate-edit context, fee recalculation, lane settings, video links, gate results and
 * the remaining-space LED boards. They travel as camelCase JSON of these property names. Numbers
 * that mean "no value" default to it here (a recalculated amount of -1 keeps the lane's amount),
 * and the lane-setting numbers are the same 0/1 flags and enum values WayDto carries.
 */
namespace CarParking.FeeClient.Models;

/// <summary>车位与今日收入。</summary>
public sealed class SpaceDto
{
    public int Total { get; set; }
    public int Used { get; set; }
    public int Remain { get; set; }
    public decimal? TodayIncome { get; set; }
    /// <summary>1 显示今日收入；为空时保持当前设置。</summary>
    public int? ShowTodayIncome { get; set; }
    public int? CurrencyDisplayType { get; set; }
    public string? CountryCode { get; set; }
}

/// <summary>车道历史识别记录。</summary>
public sealed class WayOcrRecordDto
{
    public int WayId { get; set; }
    public string CarNo { get; set; } = "";
    public string Card { get; set; } = "";
    /// <summary>显示用时间；为空时按 Date 格式化。</summary>
    public string Time { get; set; } = "";
    public DateTime Date { get; set; }
    /// <summary>抓拍图相对路径或完整地址。</summary>
    public string Image { get; set; } = "";
}

/// <summary>车道事件记录。</summary>
public sealed class WayEventDto
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Desc { get; set; } = "";
    /// <summary>事件时间（Unix 秒）；为 0 时使用 CreateDateName。</summary>
    public long CreateDate { get; set; }
    public string CreateDateName { get; set; } = "";
    public string OrderId { get; set; } = "";
}

/// <summary>改牌所需的在场记录。</summary>
public sealed class ModifyContextDto
{
    public int WayId { get; set; }
    public int ParkingInId { get; set; }
    public string CarNo { get; set; } = "";
    /// <summary>当前车辆类型编号。</summary>
    public int CardNo { get; set; }
}

/// <summary>重新计费结果。</summary>
public sealed class RecalcResultDto
{
    public string CarNo { get; set; } = "";
    /// <summary>应缴金额；-1 表示不改变车道当前金额。</summary>
    public decimal NeedPayMoney { get; set; } = -1m;
    public string CardName { get; set; } = "";
    public int CarTypeId { get; set; }
    /// <summary>服务器要求本机开闸（本地设备模式）。</summary>
    public bool RequireClientOpen { get; set; }
}

/// <summary>车道配置保存请求。</summary>
public sealed class SaveLaneRequest
{
    public int WayId { get; set; }
    public string WayName { get; set; } = "";
    public string WayNo { get; set; } = "";
    public int WayType { get; set; }
    public string Note { get; set; } = "";
    public int HasCamera { get; set; }
    public int CameraType { get; set; }
    public string CameraIp { get; set; } = "";
    public int CameraPort { get; set; }
    public string CameraSn { get; set; } = "";
    /// <summary>相机密钥；"********" 表示保持原值。</summary>
    public string CameraKey { get; set; } = "";
    public int Camera485 { get; set; }
    public int CameraIo { get; set; }
    public int CameraRecomeFilter { get; set; }
    public int AllowCloseGate { get; set; }
    public int HasOffline { get; set; }
    public int TwoGate { get; set; }
    public int LedType { get; set; }
    public string LedIp { get; set; } = "";
    public int LedLines { get; set; }
    public string LedDisplay { get; set; } = "";
    public int QrCode { get; set; }
    public int SetVoice { get; set; }
}

/// <summary>车道视频页面地址。</summary>
public sealed class VideoUrlDto
{
    public string AbsoluteUrl { get; set; } = "";
    public string RelativeUrl { get; set; } = "";
    public string DebugUrl { get; set; } = "";
}

/// <summary>开闸结果。</summary>
public sealed class GateActionResult : ApiResult
{
    public bool Success { get; set; }
}

/// <summary>余位屏设备。</summary>
public sealed class RemainLedDeviceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Enabled { get; set; }
    public string IpAddress { get; set; } = "";
    public int TcpPort { get; set; }
    public string TextTemplate { get; set; } = "";
    public string FontColor { get; set; } = "";
    public int FontSize { get; set; }
    public int Wid { get; set; }
    public int Temporary { get; set; }
    public int EntryEffect { get; set; }
    public int Speed { get; set; }
    public int StayTime { get; set; }
    public int AlignH { get; set; }
    public int AlignV { get; set; }
}
