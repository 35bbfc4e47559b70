/*
 * Declares the push channel for lane and space updates. After connecting, callers join per-lane
 * groups, and they must request that membership again whenever Reconnected fires.
 */
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Services;

/// <summary>
/// 实时通道抽象：接收车道与车位的推送。
/// </summary>
public interface IFeeRealtimeClient : IAsyncDisposable
{
    /// <summary>
    /// Lane and space messages arrive on separate events with their own message types, and
    /// StatusChanged carries a text status.
    /// </summary>
    event EventHandler<WayRealtimeMessage>? WayMessageReceived;
    event EventHandler<SpaceRealtimeMessage>? SpaceMessageReceived;
    event EventHandler<string>? StatusChanged;
    /// <summary>连接重连成功时触发，订阅方应据此重新 JoinGroupsAsync。</summary>
    event EventHandler? Reconnected;

    bool IsConnected { get; }
    Task ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);

    /// <summary>更新会话。</summary>
    void SetSession(string userName, string token);

    /// <summary>为当前连接批量订阅多个车道的推送组。</summary>
    Task JoinGroupsAsync(IEnumerable<int> wayIds, CancellationToken ct = default);
}
