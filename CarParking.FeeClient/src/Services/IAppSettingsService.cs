/*
 * Exposes the current fee client options and an async call that saves new ones.
 */
using CarParking.FeeClient.Configuration;

namespace CarParking.FeeClient.Services;

public interface IAppSettingsService
{
    FeeClientOptions Current { get; }
    Task SaveAsync(FeeClientOptions options, CancellationToken ct = default);
}
