/*
 * Pushes the booth receives while it runs: a lane change and the space count from the SignalR hub
 * (WayMessage / SpaceMessage, JSON text), and a lane change from the MQTT feed. A lane push carries
 * only what changed, so every field but the lane id is nullable and a null keeps the lane's value.
 */
namespace CarParking.FeeClient.Models;

/// <summary>SignalR WayMessage：车道变化。</summary>
public sealed class WayRealtimeMessage
{
    public int Id { get; set; }
    public string? WayName { get; set; }
    public string? CarNo { get; set; }
    public string? CardName { get; set; }
    public decimal? WaitPay { get; set; }
    public decimal? Amount { get; set; }
    public decimal? Discount { get; set; }
    public decimal? Paid { get; set; }
    public string? Remark { get; set; }
    public int? CarStatus { get; set; }
    public string? OrderId { get; set; }
    public int? CarInId { get; set; }
    public int? CarTypeId { get; set; }
    public bool? IsLock { get; set; }
    public int? IsAllowEnter { get; set; }
    /// <summary>入场时间（Unix 秒）。</summary>
    public long? InTime { get; set; }
    public string? InImage { get; set; }
    /// <summary>入口车道名称。</summary>
    public string? EntryWayName { get; set; }
}

/// <summary>SignalR SpaceMessage：车位数。</summary>
public sealed class SpaceRealtimeMessage
{
    public int Total { get; set; }
    public int Used { get; set; }
    public int Remain { get; set; }
}

/// <summary>MQTT 车道消息。</summary>
public sealed class WayMqttMessage
{
    public int WayId { get; set; }
    public string? CarNo { get; set; }
    public string? CarType { get; set; }
    public decimal? AmountWaitPay { get; set; }
    public string? Remark { get; set; }
}
