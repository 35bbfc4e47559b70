/*
 * Keeps device callback payloads in an in-memory FIFO that is mirrored to a JSON-lines file, so
 * queued items survive a restart and can be resent later. The constructor resolves the directory
 * and starts loading the file in the background without waiting for it. EnqueueAsync appends one
 * line per item while holding the semaphore. FlushAsync drains the memory queue through a sender
 * that the caller supplies, puts failed items back at the tail, and then rewrites the whole file
 * from what remains, unless the file could not be read at start. _pending is updated alongside
 * the queue, so PendingCount is cheap to read.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Services;

/// <summary>
/// 设备回调离线队列：网络异常时本地排队，恢复后按序补发。
/// </summary>
public sealed class OfflineEventQueue : IOfflineEventQueue, IAsyncDisposable
{
    private readonly FeeClientOptions _options;
    private readonly string _filePath;
    private readonly ConcurrentQueue<QueueItem> _memory = new();
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Changed on every enqueue, dequeue and trim so it matches _memory; PendingCount and the trim
    /// check read it.
    /// </summary>
    private int _pending;
    /// <summary>
    /// Set when the file could not be read at start; the file then still holds events that are not
    /// in memory, so it is only appended to, never rewritten.
    /// </summary>
    private bool _loadFailed;

    public OfflineEventQueue(FeeClientOptions options)
    {
        _options = options;
        // A relative path is anchored to the application directory rather than the working
        // directory, so "offline-queue" becomes a subfolder of AppContext.BaseDirectory.
        var dir = options.Device?.OfflineQueuePath ?? "offline-queue";
        if (!Path.IsPathRooted(dir))
            dir = Path.Combine(AppContext.BaseDirectory, dir);

        Directory.CreateDirectory(dir);
        _filePath = Path.Combine(dir, "events.jsonl");
        // The load holds the semaphore until it finishes, so enqueues and rewrites wait for it and
        // loaded items stay ahead of new ones.
        _ = LoadFromDiskAsync();
    }

    public int PendingCount => _pending;

    public async Task EnqueueAsync(Dictionary<string, object?> payload, string? plateId, CancellationToken ct = default)
    {
        var item = new QueueItem
        {
            Id = Guid.NewGuid().ToString("N"),
            PlateId = plateId,
            EnqueuedUtc = DateTime.UtcNow,
            Payload = payload
        };

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Trimming runs before the new item is added, and the oldest items go first; trimmed
            // items stay in the file until the next rewrite.
            TrimIfNeeded_NoLock();
            _memory.Enqueue(item);
            Interlocked.Increment(ref _pending);

            var line = JsonSerializer.Serialize(item) + Environment.NewLine;
            await File.AppendAllTextAsync(_filePath, line, ct).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<int> FlushAsync(Func<Dictionary<string, object?>, CancellationToken, Task<bool>> sender,
        CancellationToken ct = default)
    {
        var sent = 0;
        var failed = new List<QueueItem>();

        // Failed items are collected instead of re-enqueued at once, because otherwise this loop
        // would dequeue them again and never end.
        while (_memory.TryDequeue(out var item))
        {
            Interlocked.Decrement(ref _pending);
            try
            {
                var ok = await sender(item.Payload, ct).ConfigureAwait(false);
                if (ok)
                    sent++;
                else
                    failed.Add(item);
            }
            catch
            {
                // A sender that throws counts as a failure, so the item is kept rather than lost.
                failed.Add(item);
            }
        }

        // Failed items go back to the tail in their original relative order, behind anything
        // enqueued while the flush was running.
        foreach (var f in failed)
        {
            _memory.Enqueue(f);
            Interlocked.Increment(ref _pending);
        }

        // The file is rewritten even when nothing was sent, so afterwards it holds exactly the
        // memory queue, including the effect of trims; a file that could not be read at start is
        // left as it is.
        await RewriteDiskAsync(ct).ConfigureAwait(false);
        return sent;
    }

    private void TrimIfNeeded_NoLock()
    {
        var max = _options.Device?.OfflineQueueMaxItems ?? 500;
        // With a limit of 500 and 500 pending, one oldest item is removed to make room; the
        // TryDequeue check stops the loop once the queue is empty.
        while (_pending >= max && _memory.TryDequeue(out _))
            Interlocked.Decrement(ref _pending);
    }

    private async Task LoadFromDiskAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!File.Exists(_filePath)) return;
            var lines = await File.ReadAllLinesAsync(_filePath).ConfigureAwait(false);
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    // A line that parses but has no payload is skipped, just like a line that
                    // fails to parse.
                    var item = JsonSerializer.Deserialize<QueueItem>(line);
                    if (item?.Payload != null)
                    {
                        _memory.Enqueue(item);
                        Interlocked.Increment(ref _pending);
                    }
                }
                catch
                {
                    // 跳过损坏行
                }
            }
        }
        catch
        {
            // 读取失败：保持空队列，文件留待下次启动
            _loadFailed = true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task RewriteDiskAsync(CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_loadFailed) return;
            var snapshot = _memory.ToArray();
            // FileMode.Create truncates the existing file, so the snapshot replaces every earlier
            // line.
            await using var fs = new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            await using var sw = new StreamWriter(fs);
            foreach (var item in snapshot)
            {
                var line = JsonSerializer.Serialize(item);
                await sw.WriteLineAsync(line).ConfigureAwait(false);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Whatever is still queued is written out before the semaphore that the rewrite uses
            // is disposed.
            await RewriteDiskAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // ignore
        }

        _gate.Dispose();
    }

    private sealed class QueueItem
    {
        public string Id { get; set; } = "";
        public string? PlateId { get; set; }
        public DateTime EnqueuedUtc { get; set; }
        public Dictionary<string, object?> Payload { get; set; } = new();
    }
}
