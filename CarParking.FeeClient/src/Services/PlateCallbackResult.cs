/*
 * The fee server's answer to a device callback: whether the report was taken (Ok) or had been
 * taken before (Duplicate), the lane outcome code (WayCarStatus) with the open-gate decision, the
 * LED text and voice to play, the amount due, the car's card type and remark, and a message. A
 * report that could not be delivered comes back as Ok false with the reason in Message.
 */
namespace CarParking.FeeClient.Services;

/// <summary>设备回调回执。</summary>
public sealed class PlateCallbackResult
{
    public bool Ok { get; set; }
    public bool Duplicate { get; set; }
    /// <summary>车道处理结果（WayCarStatus 数值）。</summary>
    public int Code { get; set; }
    public bool IsOpen { get; set; }
    public string Display { get; set; } = "";
    public string Voice { get; set; } = "";
    public decimal NeedPayMoney { get; set; }
    public string CardName { get; set; } = "";
    /// <summary>车辆类型编号；-2 为黑名单。</summary>
    public int CarTypeId { get; set; }
    public string Remark { get; set; } = "";
    public string Message { get; set; } = "";
}
