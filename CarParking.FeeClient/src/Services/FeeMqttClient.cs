/*
 * Wraps one MQTT client that connects to the configured broker, subscribes to a topic and turns
 * each JSON payload into a WayMqttMessage raised through WayMessageReceived. Callers connect
 * first, or let SubscribeAsync connect on demand, and then subscribe. Connection progress,
 * failures and drops are reported as text through StatusChanged. Payloads that are blank, fail to
 * parse or carry no positive WayId are dropped without notice. Disposal disconnects when still
 * connected and then releases the client, and does this at most once.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Models;
using MQTTnet;
using MQTTnet.Protocol;
using Microsoft.AspNetCore.SignalR.Client;

namespace CarParking.FeeClient.Services;

/// <summary>MQTT 订阅收费口消息。</summary>
public sealed class FeeMqttClient : IFeeMqttClient, IAsyncDisposable
{
    private readonly FeeClientOptions _options;
    private readonly IMqttClient _client;
    /// <summary>
    /// Set under _gate so that concurrent DisposeAsync calls tear the client down only once.
    /// </summary>
    private bool _disposed;
    private readonly object _gate = new();

    public FeeMqttClient(FeeClientOptions options)
    {
        _options = options;
        var factory = new MqttClientFactory();
        _client = factory.CreateMqttClient();
        // The handlers are attached once to a client instance that is reused by every
        // ConnectAsync, so they stay in place across reconnects.
        _client.ApplicationMessageReceivedAsync += OnMessageReceivedAsync;
        _client.DisconnectedAsync += _ =>
        {
            StatusChanged?.Invoke(this, "MQTT 已断开");
            return Task.CompletedTask;
        };
    }

    public event EventHandler<WayMqttMessage>? WayMessageReceived;

    public event EventHandler<string>? StatusChanged;

    public bool IsConnected => _client.IsConnected;

    public async Task ConnectAsync(CancellationToken ct = default)
    {
        // An existing connection is left untouched, so repeated calls do nothing.
        if (_client.IsConnected)
            return;

        // The N format gives 32 hex digits, so the id is 43 characters plus the machine name;
        // names longer than 21 characters push it past 64, and the cut then removes the end of the
        // GUID.
        var clientId = $"FeeClient-{Environment.MachineName}-{Guid.NewGuid():N}";
        if (clientId.Length > 64)
            clientId = clientId[..64];

        var builder = new MqttClientOptionsBuilder()
            .WithTcpServer(_options.MqttHost, _options.MqttPort)
            .WithClientId(clientId)
            .WithCleanSession(true);

        var opts = builder.Build();

        try
        {
            StatusChanged?.Invoke(this, $"正在连接 MQTT {_options.MqttHost}:{_options.MqttPort} ...");
            await _client.ConnectAsync(opts, ct).ConfigureAwait(false);
            StatusChanged?.Invoke(this, "MQTT 已连接");
        }
        catch (Exception ex)
        {
            StatusChanged?.Invoke(this, $"MQTT 连接失败：{ex.Message}");
            // The status text is only for display; the exception still reaches the caller.
            throw;
        }
    }

    public async Task SubscribeAsync(string? topic = null, CancellationToken ct = default)
    {
        if (!_client.IsConnected)
            await ConnectAsync(ct).ConfigureAwait(false);

        // A null or blank topic falls back to the configured MqttTopic.
        var t = string.IsNullOrWhiteSpace(topic) ? _options.MqttTopic : topic;
        var filter = new MqttTopicFilterBuilder().WithTopic(t).Build();
        await _client.SubscribeAsync(filter, ct).ConfigureAwait(false);
        StatusChanged?.Invoke(this, $"已订阅 {t}");
    }

    public async Task DisconnectAsync(CancellationToken ct = default)
    {
        if (!_client.IsConnected)
            return;
        await _client.DisconnectAsync(cancellationToken: ct).ConfigureAwait(false);
        StatusChanged?.Invoke(this, "MQTT 已断开");
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private Task OnMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            var text = e.ApplicationMessage.ConvertPayloadToString() ?? "";
            if (string.IsNullOrWhiteSpace(text))
                return Task.CompletedTask;

            var msg = JsonSerializer.Deserialize<WayMqttMessage>(text, JsonOptions);
            // A null result, or a WayId of zero or less, is treated as not addressed to a lane and
            // is not raised.
            if (msg is { WayId: > 0 })
                WayMessageReceived?.Invoke(this, msg);
        }
        catch
        {
            // 解析失败忽略，避免刷屏
        }

        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
        }

        // A failed disconnect is ignored so the client is still disposed.
        try
        {
            if (_client.IsConnected)
                await _client.DisconnectAsync().ConfigureAwait(false);
        }
        catch
        {
        }

        _client.Dispose();
    }
}
