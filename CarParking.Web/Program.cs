/*
 * The fee server: reads appsettings.json into AppSetting.Configuration, registers the AutoMapper
 * maps before the first manager is made, creates or repairs the database, starts the gate boards'
 * MQTT broker with MqttService's handlers, then serves the booth API, the device callback, the
 * capture images and the /userHub live channel on the configured Urls.
 */
using CarParking.Comm;
using CarParking.DAL;
using CarParking.Service.Service.Mqtt;
using CarParking.Web.Service;
using MQTTnet.Server;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
AppSetting.Configuration = builder.Configuration;
AutoMap.RegisterMappings();
ParkContext.EnsureInitialized();
builder.Services.AddSignalR();

var mqttServer = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
    .WithDefaultEndpoint()
    .WithDefaultEndpointPort(builder.Configuration.GetValue("Mqtt:Port", 1883))
    .Build());
mqttServer.ValidatingConnectionAsync += MqttService.Server_ValidatingConnectionAsync;
mqttServer.InterceptingPublishAsync += MqttService.Server_InterceptingPublishAsync;
await mqttServer.StartAsync();
builder.Services.AddSingleton(new MqttPublisher(mqttServer));

var app = builder.Build();
UserHub.HubContext = app.Services.GetRequiredService<IHubContext<UserHub>>();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(AppSetting.PicFullPath()),
    RequestPath = "/" + AppSetting.PicPath.Trim('/', '\\'),
});
app.MapPost("/api/ClientApi/{method}", ClientApi.HandleAsync);
app.MapPost(app.Configuration["DeviceCallback:Path"] ?? "/api/Device/Callback", DeviceCallback.HandleAsync);
app.MapHub<UserHub>("/userHub");
app.Run();
