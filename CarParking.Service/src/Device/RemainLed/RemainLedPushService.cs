/*
 * Computes free spaces from the number of cars currently parked and the configured total, keeps
 * the stored used-lot figure in step, and sends a formatted line to every enabled remaining-space
 * sign through WsLedTcpClient. PushCurrentFireAndForget runs PushCurrentAsync in the background.
 * PushCurrentAsync reads the counts, PushAsync loads the enabled signs, and PushDevicesAsync sends
 * to them one after another. All callers in the process share the static Sync lock and
 * _lastPushTicks, which drop pushes that arrive within 400 ms of the last accepted one. Every step
 * of that chain reports (ok, message, pushed) instead of throwing, except cancellation inside
 * PushDevicesAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.Service.Manager;

namespace CarParking.Service.Device.RemainLed;

/// <summary>
/// 余位屏统一推送服务：通过 <see cref="PushCurrentFireAndForget"/> 或 <see cref="PushCurrentAsync"/> 按当前数据推送。
/// </summary>
public static class RemainLedPushService
{
    private static readonly ILogServices Log = new LogServices();
    private const string ClassName = "RemainLedPushService";
    private static readonly object Sync = new();
    /// <summary>
    /// Environment.TickCount64 value, in milliseconds, of the last push that passed the debounce;
    /// it is read and written only under Sync.
    /// </summary>
    private static long _lastPushTicks;

    /// <summary>入车/出车等火并忘；失败仅记日志。</summary>
    public static void PushCurrentFireAndForget()
    {
        // Discarding the task lets entry/exit handling continue at once; a (false, …) result is
        // dropped here, and only thrown exceptions reach the log.
        _ = Task.Run(async () =>
        {
            try
            {
                await PushCurrentAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, ClassName, "PushCurrentFireAndForget", null);
            }
        });
    }

    /// <summary>按当前已停数据计算剩余车位并推送；同一进程内 400ms 防抖。</summary>
    public static async Task<(bool ok, string message, int pushed)> PushCurrentAsync(CancellationToken ct = default)
    {
        var now = Environment.TickCount64;
        // The check and the new stamp happen together under the lock, so of two calls 100 ms apart
        // only the first proceeds. The stamp is set before any data is read, so even a push that
        // later fails blocks other pushes for the next 400 ms.
        lock (Sync)
        {
            if (now - _lastPushTicks < 400)
            {
                return (true, "debounced", 0);
            }
            _lastPushTicks = now;
        }

        int total;
        int used;
        int remain;
        try
        {
            used = new ParkingInRecordManager().GetCount();
            var setting = new ParkSettingManager().GetEntity();
            if (setting == null)
            {
                return (false, "无车场设置", 0);
            }
            total = setting.TotalCars;
            // Writes the live count back only when it differs, which keeps UsedLots equal to the
            // number of parked-in records without an update on every push.
            if (setting.UsedLots != used)
            {
                setting.UsedLots = used;
                new ParkSettingManager().Update(setting);
            }
            // Clamped at zero: a total of 100 with 103 recorded cars gives 0, not -3.
            remain = Math.Max(0, total - used);
        }
        catch (Exception ex)
        {
            return (false, ex.Message, 0);
        }

        return await PushAsync(total, used, remain, ct).ConfigureAwait(false);
    }

    /// <summary>推送到全部启用的余位屏。</summary>
    public static async Task<(bool ok, string message, int pushed)> PushAsync(
        int total,
        int used,
        int remain,
        CancellationToken ct = default)
    {
        List<ParkRemainLedModel> devices;
        try
        {
            devices = new ParkRemainLedManager().GetEnabled();
        }
        catch (Exception ex)
        {
            return (false, ex.Message, 0);
        }

        if (devices.Count == 0)
        {
            return (true, "无启用余位屏", 0);
        }

        return await PushDevicesAsync(devices, total, used, remain, ct).ConfigureAwait(false);
    }

    /// <summary>推送到指定设备列表。</summary>
    public static async Task<(bool ok, string message, int pushed)> PushDevicesAsync(
        IEnumerable<ParkRemainLed> devices,
        int total,
        int used,
        int remain,
        CancellationToken ct = default)
    {
        // Filters again for non-null, Enabled == 1 devices because callers may pass any list; a
        // null list becomes empty and is returned as success with nothing pushed.
        var list = devices?.Where(d => d != null && d.Enabled == 1).ToList() ?? new List<ParkRemainLed>();
        if (list.Count == 0)
        {
            return (true, "无启用余位屏", 0);
        }

        var okCount = 0;
        var errors = new List<string>();
        foreach (var dev in list)
        {
            // Signs are sent to one at a time; cancellation throws here, between devices, instead
            // of producing a tuple.
            ct.ThrowIfCancellationRequested();
            var text = FormatText(dev.TextTemplate, remain, total, used);
            var (ok, msg) = await WsLedTcpClient.SendTextAsync(dev, text, ct).ConfigureAwait(false);
            if (ok)
            {
                okCount++;
            }
            else
            {
                errors.Add($"{dev.Name}: {msg}");
            }
        }

        // Partial success still reports ok true: with 2 of 3 signs answering, the message is "部分成功
        // 2/3；" followed by the failing sign's name and reason.
        if (okCount == list.Count)
        {
            return (true, $"已推送 {okCount} 台", okCount);
        }

        if (okCount > 0)
        {
            return (true, $"部分成功 {okCount}/{list.Count}；{string.Join("; ", errors)}", okCount);
        }

        return (false, string.Join("; ", errors), 0);
    }

    /// <summary>向单台余位屏推送（测试用）。</summary>
    public static async Task<(bool ok, string message)> PushOneAsync(
        ParkRemainLed device,
        int? remainOverride = null,
        CancellationToken ct = default)
    {
        // Unlike PushCurrentAsync, this skips the debounce, does not update UsedLots or check
        // Enabled, and does not catch exceptions from the managers; with no settings the total is
        // 0.
        var used = new ParkingInRecordManager().GetCount();
        var setting = new ParkSettingManager().GetEntity();
        var total = setting?.TotalCars ?? 0;
        // When remainOverride is given it replaces the computed value, so a test number can be
        // shown whatever the occupancy.
        var remain = remainOverride ?? Math.Max(0, total - used);
        var text = FormatText(device.TextTemplate, remain, total, used);
        return await WsLedTcpClient.SendTextAsync(device, text, ct).ConfigureAwait(false);
    }

    public static string FormatText(string? template, int remain, int total, int used)
    {
        // Placeholders are {0} for remain, {1} for total and {2} for used: template "空位{0}/{1}"
        // with remain 12 and total 80 gives "空位12/80". A blank template uses the built-in
        // remaining-space text. A malformed one such as "{3}" raises FormatException and falls
        // back to that same text.
        var tpl = string.IsNullOrWhiteSpace(template) ? "剩余车位:{0}" : template;
        try
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, tpl, remain, total, used);
        }
        catch (FormatException)
        {
            return $"剩余车位:{remain}";
        }
    }
}
