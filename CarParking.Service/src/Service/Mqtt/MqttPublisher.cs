/*
 * Builds the JSON commands a gate device understands and publishes them to it through the
 * in-process MQTT broker. Each command method fills a bean that extends BaseBean with the device
 * serial, a method name and a message id, serializes it with Newtonsoft.Json and hands the text to
 * PublishAsync. PublishAsync injects the message on the topic /DeviceWay/{clientId} at QoS 1, logs
 * to the console and rethrows any failure, so callers of the command methods see broker errors as
 * exceptions. The broker instance is supplied once through the constructor and shared by all
 * calls.
 */
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using CarParking.Service.Service.Mqtt.Bean;
using Newtonsoft.Json;

namespace CarParking.Service.Service.Mqtt
{
    public class MqttPublisher
    {
        /// <summary>
        /// Not checked for null; a null broker surfaces as an exception inside PublishAsync, which
        /// is logged and rethrown.
        /// </summary>
        private readonly MqttServer _mqttServer;
        private const string LogPrefix = "[MQTT-PUBLISHER]";


        public MqttPublisher(MqttServer mqttServer)
        {
            _mqttServer = mqttServer;
        }

        // 核心发布方法：手动将消息注入到broker中
        public async Task PublishAsync(string clientId, string payload)
        {
            // One timestamp is taken up front so the start, success and failure lines of one
            // publish share it.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var topic = $"/DeviceWay/{clientId}";
            // 发送消息到/DeviceWay/{clientId}
            try
            {
                Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-START] 准备发布消息 | ClientId={clientId} | Topic={topic}");
                
                // 记录完整的消息内容（限制长度避免日志过大）
                var payloadLength = payload.Length;
                // The payload is logged in full up to 2000 characters, and longer text is cut to
                // its first 2000 with the total length appended. An empty payload logs only its
                // length, and a null payload throws here and goes to the catch.
                Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-PAYLOAD] 消息内容 | Length={payloadLength}");
                // 限制Payload日志长度为2000
                if (payloadLength > 0 && payloadLength <= 2000)
                {
                    Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-PAYLOAD-DETAIL] {payload}");
                }
                else if (payloadLength > 2000)
                {
                    Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-PAYLOAD-DETAIL] {payload.Substring(0, 2000)}...(truncated, total {payloadLength} chars)");
                }
                
                // The string overload of WithPayload encodes the text as UTF-8.
                var message = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(payload)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                    .Build();

                // Injection routes the message as if a client had published it, so it reaches the
                // device only while the device is subscribed to this topic.
                await _mqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(message));
                
                Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-SUCCESS] 消息发布成功 | ClientId={clientId} | Topic={topic}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{LogPrefix} [{timestamp}] [PUB-FAIL] 消息发布失败 | ClientId={clientId} | Topic={topic} | Error={ex.Message} | StackTrace={ex.StackTrace}");
                // Rethrowing keeps the original stack trace and lets each command method pass the
                // failure up unchanged.
                throw;
            }

        }
        /// <summary>
        /// Sends display text, a voice prompt, a QR code and LED content, and sends the gate flag
        /// as 1 when gate is true and 0 otherwise. Status, Amount and the transaction fields keep
        /// their defaults of 0 and empty but are still serialized. MsgId is the client id followed
        /// by a 17-digit yyyyMMddHHmmssfff timestamp, so client GATE01 gets GATE01 plus 17 digits,
        /// and two commands to one device in the same millisecond share it.
        /// </summary>
        public async Task Control(string clientId, string display, string voice, bool gate, string qrcode, string led)
        {
            var request = new ControlBean
            {
                Display = display,
                Voice = voice,
                Gate = gate == true ? 1 : 0,
                Qrcode = qrcode,
                Led = led,
                Sn = clientId,
                Method = "Control",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
           await PublishAsync(clientId,payload);
        }


        /// <summary>
        /// Uses the same Control method name and bean as Control, but gate and status are passed
        /// through as raw integers. The amount, transaction id and transaction type are also filled
        /// in, and none of these values is checked here.
        /// </summary>
        public async Task PosPayControl(string clientId, string display, string voice,int gate,int status, string qrcode, string led, int amount, string transactionId,int transactionType)
        {
            var request = new ControlBean
            {
                Display = display,
                Voice = voice,
                Gate = gate,
                Status = status,
                Qrcode = qrcode,
                Led = led,
                Amount = amount,
                TransactionId = transactionId,
                TransactionType = transactionType,
                Sn = clientId,
                Method = "Control",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }

        //语音对讲
        public async Task GoChat(string clientId, string appid, string room)
        {
            // Sends the app id and room for a voice intercom session under the GoChat method.
            var request = new ChatBean
            {
                AppId = appid,
                Room = room,
                Sn = clientId,
                Method = "GoChat",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //重启
        public async Task Reboot(string clientId)
        {
            // Date and MsgId read the clock separately, so across a millisecond boundary their
            // timestamps can differ by one.
            var request = new RebootBean
            {
                Date = DateTime.Now.ToString("yyyyMMddHHmmssfff"),
                Sn = clientId,
                Method = "Reboot",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //定时重启
        public async Task RebootTime(string clientId, int hour, int mintue)
        {
            // Hour and minute are copied as given with no range check, and the bean names the
            // minute field Min.
            var request = new AutoRebootBean()
            {
                Hour = hour,
                Min = mintue,
                Sn = clientId,
                Method = "RebootTime",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //广告
        public async Task Ad(string clientId, List<Model.AdModel> array,string video)
        {
            // The ad list is sent as Data, each entry with its Sec and Pic, alongside a single
            // Video string. An empty list serializes as an empty array, and a null list as null.
            var request = new AdBean
            {
                Data = array,
                Video = video,
                Sn = clientId,
                Method = "Ad",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //网络设置
        public async Task Network(string clientId, string ip, string mask, string gate, string dns)
        {
            // Uses the lower-case method name network, as MqttNetworkHelper does, but publishes on
            // /DeviceWay rather than /WayDevice/Sub and serializes with Newtonsoft.Json.
            var request = new NetworkBean
            {
                Ip = ip,
                Gate = mask,
                Mask = gate,
                Dns = dns,
                Sn = clientId,
                Method = "network",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //音量设置
        public async Task Volume(string clientId, List<Model.VolumeModel> data)
        {
            // Each VolumeModel entry pairs an hour and minute with a value Val, and the entries
            // are sent together as Data under the method volume.
            var request = new VolumeBean
            {
                Data = data,
                Sn = clientId,
                Method = "volume",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
        //远程升级
        public async Task Update(string clientId,string url)
        {
            // Sends the url under the Update method; the url is not validated here.
            var request = new UpdateBean
            {
                Url= url,
                Sn = clientId,
                Method = "Update",
                MsgId = clientId + DateTime.Now.ToString("yyyyMMddHHmmssfff")
            };
            var payload = JsonConvert.SerializeObject(request);
            await PublishAsync(clientId, payload);
        }
    }

    namespace Model
    {
        public class AdModel
        {
            public int Sec { get; set; }
            public string Pic { get; set; } = "";
        }
        public class VolumeModel
        {
            public int Hour { get; set; }
            public int Min { get; set; }
            public int Val { get; set; }
        }
    }
    namespace Bean
    {
        public class AdBean: BaseBean
        {
            public List<Model.AdModel> Data { get; set; } = new List<Model.AdModel>();
            public string Video { get; set; } = "";
        }
        public class AutoRebootBean: BaseBean
        {
            public int Hour { get; set; }
            public int Min { get; set; }
        }
        /// <summary>
        /// These are the fields every command shares. Their empty-string defaults mean an unset
        /// value is sent as empty text rather than null.
        /// </summary>
        public class BaseBean
        {
            ///<summary>设备唯一序列号</summary>		
            public string Sn { get; set; } = "";
            ///<summary>消息方法名</summary>		
            public string Method { get; set; } = "";
            ///<summary>消息唯一id（业务码+日期）</summary>		
            public string MsgId { get; set; } = "";
        }
        public class CallBean: BaseBean
        {
            public string Date { get; set; } = "";
        }
        public class CardBean: BaseBean
        {
            public int Type { get; set; }
            public string Card { get; set; } = "";
        }
        public class ChatBean: BaseBean
        {
            public string AppId { get; set; } = "";
            public string Room { get; set; } = "";
        }
        /// <summary>
        /// Used by both Control and PosPayControl; Gate and Status are sent as integers.
        /// </summary>
        public class ControlBean: BaseBean
        {
            public string Display { get; set; } = "";
            public string Voice { get; set; } = "";
            public int Gate { get; set; }
            public int Status { get; set; }
            public int Amount { get; set; } = 0;
            public string Qrcode { get; set; } = "";
            public string Led { get; set; } = "";
            public string TransactionId { get; set; } = "";
            public int TransactionType { get; set; }
        }
        public class HeartBean: BaseBean
        {
            public string Date { get; set; } = "";
        }
        public class NetworkBean: BaseBean
        {
            public string Ip { get; set; } = "";

            /// <summary>
            /// 子网掩码
            /// </summary>
            public string Gate { get; set; } = "";

            /// <summary>
            /// 网关
            /// </summary>
            public string Mask { get; set; } = "";

            /// <summary>
            /// DNS服务器
            /// </summary>
            public string Dns { get; set; } = "";
        }
        public class PosPayBean
        {
            public string Message { get; set; } = "";
            public string PayType { get; set; } = "";
            public bool Status { get; set; } = false;
            public int PayMoney { get; set; } = 0;
            public int PayStatus { get; set; } = 0;
            public int PaidMoney { get; set; } = 0;
        }
        public class RebootBean: BaseBean
        {
            public string Date { get; set; } = "";
        }
        public class UpdateBean: BaseBean
        {
            public string Url { get; set; } = "";
        }
        public class VolumeBean: BaseBean
        {
            public List<Model.VolumeModel> Data { get; set; } = new List<Model.VolumeModel>();
        }
    }

}
