/*
 * Sends a network configuration command to one device by injecting a message straight into the
 * in-process MQTT broker. The broker is held in a static field that SetMqttServer must fill before
 * SendNetworkConfig is called; until then every send returns false without publishing. The payload
 * is built as an anonymous object, serialized with System.Text.Json and published to
 * /WayDevice/Sub/{clientId}. Every outcome is reported as a bool rather than thrown.
 */
using System.Net;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using System.Text;
using CarParking.Comm.Logs;

namespace CarParking.Service.Service.Mqtt
{
    /// <summary>
    /// MQTT网络相关工具类
    /// </summary>
    public static class MqttNetworkHelper
    {
        /// <summary>
        /// Shared by every caller and replaced on each SetMqttServer call.
        /// </summary>
        private static MqttServer _mqttServer;
        private static ILogServices _log = new LogServices();
        private const string LogPrefix = "[MQTT-NETWORK-HELPER]";

        /// <summary>
        /// 设置MQTT Server实例
        /// </summary>
        public static void SetMqttServer(MqttServer server)
        {
            _mqttServer = server;
            _log.LogInfo(LogPrefix, "MqttNetworkHelper已初始化");
        }

        /// <summary>
        /// 发送网络配置命令
        /// </summary>
        /// <param name="clientId">客户端ID</param>
        /// <param name="ip">IP地址</param>
        /// <param name="mask">掩码</param>
        /// <param name="gate">网关</param>
        /// <param name="dns">DNS</param>
        /// <returns></returns>
        public static async Task<bool> SendNetworkConfig(string clientId, string? ip, string? mask, string? gate, string? dns)
        {
            _log.LogInfo(LogPrefix, "========== 开始发送网络配置 ==========");
            _log.LogInfo(LogPrefix, $"输入参数 | ClientId={clientId} | ip={ip} | mask={mask} | gate={gate} | dns={dns}");

            if (_mqttServer == null)
            {
                _log.LogError("MQTT服务器未初始化", LogPrefix, "ServerNotInitialized", clientId);
                return false;
            }

            try
            {
                // 确保DNS有默认值
                var dnsValue = string.IsNullOrWhiteSpace(dns) ? "8.8.8.8" : dns;

                // 构建网络配置消息
                var message = new
                {
                    sn = clientId ?? "unknown",
                    method = "network",
                    msgid = DateTime.Now.Ticks.ToString(),
                    Ip = ip ?? string.Empty,
                    Dns = dnsValue,
                    Gate = gate ?? string.Empty,
                    Mask = mask ?? string.Empty
                };

                // System.Text.Json keeps the member names as written, so the device receives sn,
                // method and msgid in lower case and Ip, Dns, Gate and Mask capitalized. A null
                // clientId still yields sn unknown, while the topic then ends in an empty segment.
                var jsonString = JsonSerializer.Serialize(message);
                
                // MQTT主题：/WayDevice/Sub/{clientId}
                var topic = $"/WayDevice/Sub/{clientId}";
                _log.LogInfo(LogPrefix, $"MQTT主题: {topic}");
                _log.LogInfo(LogPrefix, $"完整消息内容: {jsonString}");

                // QoS 1 means subscribers may receive the same command more than once.
                var mqttMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(Encoding.UTF8.GetBytes(jsonString))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                    .Build();

                _log.LogInfo(LogPrefix, "准备注入MQTT消息...");
                
                var injectedMessage = new InjectedMqttApplicationMessage(mqttMessage);
                var result = _mqttServer.InjectApplicationMessage(injectedMessage);
                
                // InjectApplicationMessage返回Task，需要等待
                await result;
                
                _log.LogInfo(LogPrefix, $"网络配置消息发送成功 | ClientId={clientId}");
                _log.LogInfo(LogPrefix, "========== 发送网络配置结束 ==========");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from serialization or injection ends here, so callers see only
                // false and the detail is in the log.
                _log.LogError($"发送网络配置失败 | ClientId={clientId} | Error={ex.Message}", LogPrefix, "SendFailed", ex.ToString());
                _log.LogInfo(LogPrefix, "========== 发送网络配置失败 ==========");
                return false;
            }
        }
    }
}
