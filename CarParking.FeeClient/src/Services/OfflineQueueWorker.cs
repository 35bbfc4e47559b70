/*
 * Polls the offline queue on a fixed interval from a thread-pool task that the constructor starts,
 * and flushes pending items through the device callback client. A payload counts as done when the
 * post succeeds, when it is reported as a duplicate, or when it fails with a message judged
 * permanent, so only transient failures stay queued. DisposeAsync cancels the token, waits for the
 * loop to end and then disposes the token source; App and the service container both dispose the
 * worker, so only the first call does this.
 */
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Services;

/// <summary>后台定时尝试补发离线队列。</summary>
public sealed class OfflineQueueWorker : IAsyncDisposable
{
    private readonly IOfflineEventQueue _queue;
    private readonly IDeviceCallbackClient _client;
    private readonly FeeClientOptions _options;
    private readonly CancellationTokenSource _cts = new();
    private readonly Task _loop;
    private int _disposed;

    public OfflineQueueWorker(IOfflineEventQueue queue, IDeviceCallbackClient client, FeeClientOptions options)
    {
        _queue = queue;
        _client = client;
        _options = options;
        _loop = Task.Run(LoopAsync);
    }

    private async Task LoopAsync()
    {
        // The interval never drops below 1000 ms: a configured 200 becomes 1000, and a missing
        // setting gives 3000.
        var interval = Math.Max(1000, _options.Device?.RetryIntervalMs ?? 3000);
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                if (_queue.PendingCount > 0)
                {
                    await _queue.FlushAsync(async (payload, ct) =>
                    {
                        var r = await _client.PostRawAsync(payload, ct).ConfigureAwait(false);
                        // 永久性错误（参数非法/4xx）不再回队列，避免堆积导致内存溢出
                        if (!r.Ok && !r.Duplicate && IsPermanentFailure(r.Message)) return true;
                        // A duplicate response counts as delivered, so the item leaves the queue.
                        return r.Ok || r.Duplicate;
                    }, _cts.Token).ConfigureAwait(false);
                }
            }
            catch
            {
                // ignore
            }

            try
            {
                // Cancellation during the wait ends the loop at once instead of after the full
                // interval.
                await Task.Delay(interval, _cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Decides by substring matches on the client's message text; an empty message counts as
    /// transient, so the item is retried.
    /// </summary>
    private static bool IsPermanentFailure(string? message)
    {
        if (string.IsNullOrWhiteSpace(message)) return false;
        return message.Contains("HTTP 400", StringComparison.OrdinalIgnoreCase)
               || message.Contains("参数缺失", StringComparison.Ordinal)
               || message.Contains("WayId 或 Ip", StringComparison.Ordinal)
               || message.Contains("未知事件", StringComparison.Ordinal)
               || message.Contains("HTTP 401", StringComparison.OrdinalIgnoreCase)
               || message.Contains("HTTP 403", StringComparison.OrdinalIgnoreCase);
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        _cts.Cancel();
        try
        {
            await _loop.ConfigureAwait(false);
        }
        catch
        {
            // ignore
        }

        _cts.Dispose();
    }
}
