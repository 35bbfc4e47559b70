/*
 * Declares the MQTT connection, which delivers lane messages as events, reports its status as
 * text, and offers connect, subscribe and disconnect calls.
 */
using CarParking.FeeClient.Models;

namespace CarParking.FeeClient.Services;

public interface IFeeMqttClient : IAsyncDisposable
{
    bool IsConnected { get; }
    event EventHandler<WayMqttMessage>? WayMessageReceived;
    event EventHandler<string>? StatusChanged;

    Task ConnectAsync(CancellationToken ct = default);
    /// <summary>
    /// The topic is optional and may be passed as null.
    /// </summary>
    Task SubscribeAsync(string? topic = null, CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
}
