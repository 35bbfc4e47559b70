/*
 * Keeps one SignalR connection to {ApiBaseUrl}/userHub, relays the hub's WayMessage and
 * SpaceMessage JSON strings as typed events, and keeps this client in the server's lane and space
 * groups. ConnectAsync always tears down any earlier connection and builds a new one with a fixed
 * retry schedule. JoinGroupsAsync stores the wanted lane ids and joins them, and the same list is
 * joined again after each automatic reconnect. SetSession must be called before joining for the
 * per-user join to be used, because the name and token are read only at join time. All status text
 * comes from ILocalizationService keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace CarParking.FeeClient.Services;

/// <summary>SignalR /userHub：收费口与车位分组推送。</summary>
public sealed class FeeSignalRClient : IFeeRealtimeClient, IAsyncDisposable
{
    private readonly FeeClientOptions _options;
    private readonly ILocalizationService _loc;
    private HubConnection? _hub;
    private bool _disposed;
    private string? _userName;
    private string? _token;
    /// <summary>
    /// Last requested lane ids, already filtered; while it is empty only the space group is joined.
    /// </summary>
    private int[] _joinedWayIds = [];
    private readonly object _gate = new();

    public FeeSignalRClient(FeeClientOptions options, ILocalizationService loc)
    {
        _options = options;
        _loc = loc;
    }

    public void SetSession(string? userName, string? token)
    {
        _userName = userName;
        _token = token;
    }

    public event EventHandler<WayRealtimeMessage>? WayMessageReceived;

    public event EventHandler<SpaceRealtimeMessage>? SpaceMessageReceived;

    public event EventHandler<string>? StatusChanged;

    public event EventHandler? Reconnected;

    public bool IsConnected => _hub?.State == HubConnectionState.Connected;

    public async Task ConnectAsync(CancellationToken ct = default)
    {
        // Any earlier hub is stopped and dropped first, so two connections never raise events at
        // the same time.
        await DisconnectAsync(ct).ConfigureAwait(false);

        var baseUrl = string.IsNullOrWhiteSpace(_options.ApiBaseUrl)
            ? "http://localhost:5000"
            : _options.ApiBaseUrl.TrimEnd('/');
        var hubUrl = $"{baseUrl}/userHub";

        _hub = new HubConnectionBuilder()
            .WithUrl(hubUrl)
            .WithAutomaticReconnect(new[]
            {
                TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30)
            })
            .Build();

        // Handlers are registered before StartAsync so that no message arriving right after the
        // start is missed.
        _hub.On<string>("WayMessage", payload =>
        {
            try
            {
                var msg = JsonSerializer.Deserialize<WayRealtimeMessage>(payload, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                // Lane messages without a positive Id are dropped; space messages below only need
                // to deserialize.
                if (msg is { Id: > 0 })
                    WayMessageReceived?.Invoke(this, msg);
            }
            catch
            {
                // 忽略解析失败
            }
        });

        _hub.On<string>("SpaceMessage", payload =>
        {
            try
            {
                var msg = JsonSerializer.Deserialize<SpaceRealtimeMessage>(payload, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                if (msg is not null)
                    SpaceMessageReceived?.Invoke(this, msg);
            }
            catch
            {
                // 忽略解析失败
            }
        });

        _hub.Reconnecting += error =>
        {
            var text = error is null
                ? _loc["Status.SignalRReconnecting"]
                : _loc.Format("Status.SignalRReconnectingWithError", error.Message);
            StatusChanged?.Invoke(this, text);
            return Task.CompletedTask;
        };

        // The server links group membership to the connection id, which changes on reconnect, so
        // the stored groups are joined again here.
        _hub.Reconnected += async _ =>
        {
            try
            {
                // A failed rejoin is ignored; the reconnected status and the Reconnected event are
                // still raised.
                await JoinGroupsCoreAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch
            {
                // 下次重连会再试
            }

            StatusChanged?.Invoke(this, _loc["Status.SignalRReconnected"]);
            Reconnected?.Invoke(this, EventArgs.Empty);
        };

        _hub.Closed += error =>
        {
            var text = error is null
                ? _loc["Status.SignalRDisconnected"]
                : _loc.Format("Status.SignalRDisconnectedWithError", error.Message);
            StatusChanged?.Invoke(this, text);
            return Task.CompletedTask;
        };

        StatusChanged?.Invoke(this, _loc.Format("Status.SignalRConnecting", hubUrl));
        await _hub.StartAsync(ct).ConfigureAwait(false);
        StatusChanged?.Invoke(this, _loc["Status.SignalRConnected"]);
    }

    public async Task JoinGroupsAsync(IEnumerable<int> wayIds, CancellationToken ct = default)
    {
        // Duplicates and ids of zero or less are removed, e.g. [3, 0, 3, -1, 5] becomes [3, 5].
        // The list is stored before joining, so if the hub is not connected now it is still used
        // on the next reconnect.
        _joinedWayIds = wayIds.Where(id => id > 0).Distinct().ToArray();
        await JoinGroupsCoreAsync(ct).ConfigureAwait(false);
    }

    private async Task JoinGroupsCoreAsync(CancellationToken ct)
    {
        // When the hub is absent or not connected, nothing is sent and the stored list waits for
        // the Reconnected handler.
        if (_hub is null || _hub.State != HubConnectionState.Connected)
            return;

        if (_joinedWayIds.Length > 0)
        {
            // Both a user name and a token must be non-blank for the per-user join; otherwise the
            // plain JoinWays call is used.
            if (!string.IsNullOrWhiteSpace(_userName) && !string.IsNullOrWhiteSpace(_token))
            {
                await _hub.InvokeAsync("JoinWaysForUser", _userName, _token, _joinedWayIds, ct).ConfigureAwait(false);
            }
            else
            {
                await _hub.InvokeAsync("JoinWays", _joinedWayIds, ct).ConfigureAwait(false);
            }
        }

        // The space group is always joined, even when no lanes are requested.
        await _hub.InvokeAsync("JoinSpace", ct).ConfigureAwait(false);
    }

    public async Task DisconnectAsync(CancellationToken ct = default)
    {
        if (_hub is null)
            return;

        try
        {
            await _hub.StopAsync(ct).ConfigureAwait(false);
            await _hub.DisposeAsync().ConfigureAwait(false);
        }
        catch
        {
            // 忽略关闭异常
        }

        // Cleared even when stopping failed, so the next ConnectAsync always builds a new hub.
        _hub = null;
    }

    public async ValueTask DisposeAsync()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }

        await DisconnectAsync().ConfigureAwait(false);
    }
}
