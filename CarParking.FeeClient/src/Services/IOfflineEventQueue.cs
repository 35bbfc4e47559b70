/*
 * Declares a queue that holds event payloads with a plate id while offline. It later hands each
 * payload to a sender delegate and reports how many remain.
 */
namespace CarParking.FeeClient.Services;

public interface IOfflineEventQueue
{
    /// <summary>写入离线队列。</summary>
    Task EnqueueAsync(Dictionary<string, object?> payload, string plateId, CancellationToken ct = default);
    /// <summary>
    /// The sender returns a bool for each payload it gets. FlushAsync returns an int, and
    /// PendingCount gives the number still queued.
    /// </summary>
    Task<int> FlushAsync(Func<Dictionary<string, object?>, CancellationToken, Task<bool>> sender, CancellationToken ct = default);
    int PendingCount { get; }
}
