/*
 * Sends total, used and remaining space counts over TCP to the remain-space display boards,
 * calling RemainLedPushService directly. Each push fetches the device list from the fee API, maps
 * every DTO to a ParkRemainLed entity with defaults filled in, and passes the list to the push
 * service. One lock guards both the debounce timestamp and the stored device list.
 * PushFireAndForget lets a caller start a push without awaiting it.
 */
using CarParking.DAL.Entity;
using CarParking.FeeClient.Models;
using CarParking.Service.Device.RemainLed;

namespace CarParking.FeeClient.Services;

/// <summary>
/// 客户端侧余位屏 TCP 推送（复用 Service 层 RemainLedPushService，不经服务端 API）。
/// </summary>
public sealed class RemainLedTcpPusher
{
    private readonly IFeeApiClient _api;
    /// <summary>
    /// Tick time and counts of the last push that got past the 400 ms debounce.
    /// </summary>
    private long _lastPushTicks;
    private (int Total, int Used, int Remain) _lastCounts;
    private IReadOnlyList<RemainLedDeviceDto> _cache = Array.Empty<RemainLedDeviceDto>();
    private long _cacheTicks;
    private readonly object _gate = new();

    public RemainLedTcpPusher(IFeeApiClient api) => _api = api;

    /// <summary>
    /// 后台推送，不阻塞车牌识别主流程。
    /// </summary>
    public void PushFireAndForget(int total, int used, int remain)
    {
        // Exceptions are swallowed, so a failed push never reaches the caller.
        _ = Task.Run(async () =>
        {
            try
            {
                await PushAsync(total, used, remain).ConfigureAwait(false);
            }
            catch
            {
                // 推送失败不影响出入场业务
            }
        });
    }

    public async Task<(bool Ok, string Message, int Channels)> PushAsync(
        int total, int used, int remain, CancellationToken ct = default)
    {
        var now = Environment.TickCount64;
        lock (_gate)
        {
            // A call with the same counts within 400 ms of the last accepted one reports success
            // with zero channels: calls at 1000 and 1300 ms send only the first, and a call at
            // 1450 ms is sent. New counts are always sent, so the boards never keep an old figure.
            // The timestamp is set before sending, so a failed push still blocks repeats for 400 ms.
            if (now - _lastPushTicks < 400 && _lastCounts == (total, used, remain))
                return (true, "debounced", 0);
            _lastPushTicks = now;
            _lastCounts = (total, used, remain);
        }

        var list = await GetDevicesCachedAsync(ct).ConfigureAwait(false);
        if (list.Count == 0)
            return (true, "无启用余位屏", 0);

        var entities = list.Select(ToEntity).ToList();
        return await RemainLedPushService.PushDevicesAsync(entities, total, used, remain, ct).ConfigureAwait(false);
    }

    private async Task<IReadOnlyList<RemainLedDeviceDto>> GetDevicesCachedAsync(CancellationToken ct)
    {
        // A failed API call gives an empty list, which PushAsync then reports as success with no
        // channels.
        var (ok, _, list) = await _api.GetRemainLedDevicesAsync(ct).ConfigureAwait(false);
        if (!ok)
            return Array.Empty<RemainLedDeviceDto>();

        lock (_gate)
        {
            _cache = list;
            _cacheTicks = Environment.TickCount64;
            return _cache;
        }
    }

    /// <summary>车道配置变更时调用，下次推送前重新拉取设备列表。</summary>
    public void InvalidateCache()
    {
        lock (_gate)
        {
            _cache = Array.Empty<RemainLedDeviceDto>();
            _cacheTicks = 0;
        }
    }

    /// <summary>
    /// Out-of-range values get defaults: port 0 becomes 30000, font size 5 becomes 0, width 0
    /// becomes 1, and an empty template becomes the built-in one with its {0} placeholder.
    /// </summary>
    private static ParkRemainLed ToEntity(RemainLedDeviceDto d) => new()
    {
        Id = d.Id,
        Name = d.Name ?? "",
        Enabled = d.Enabled != 0 ? 1 : 0,
        IpAddress = d.IpAddress ?? "",
        TcpPort = d.TcpPort > 0 ? d.TcpPort : 30000,
        TextTemplate = string.IsNullOrWhiteSpace(d.TextTemplate) ? "剩余车位:{0}" : d.TextTemplate,
        FontColor = d.FontColor ?? "green",
        FontSize = d.FontSize is < 0 or > 4 ? (byte)0 : d.FontSize,
        Wid = d.Wid > 0 ? d.Wid : 1,
        Temporary = d.Temporary,
        EntryEffect = d.EntryEffect,
        Speed = d.Speed,
        StayTime = d.StayTime,
        AlignH = d.AlignH,
        AlignV = d.AlignV,
    };
}
