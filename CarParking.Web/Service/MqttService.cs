/*
 * The two handlers the fee server attaches to its in-process MQTT broker for the gate boards.
 * Server_ValidatingConnectionAsync refuses a client whose id is shorter than five characters or
 * whose password is empty or does not pass the password check. Server_InterceptingPublishAsync
 * reads each published JSON message as a BaseBean and logs it by method: HEART, CARD, CALL or
 * POSPAY. Both only log to the console and never throw back into the broker.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using CarParking.Comm.Helper;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using System.Buffers;
using CarParking.Service.Service.Mqtt.Bean;
using System.Threading.Tasks;

namespace CarParking.Web.Service
{
    /// <summary>
    /// MQTT服务器
    /// </summary>
    public class MqttService
    {
        /// <summary>
        /// Every console line from this class starts with this prefix, so broker messages can be
        /// filtered out of the shared console output.
        /// </summary>
        const string LogPrefix = "[MQTT-SERVICE]";

        #region 验证用户
        /// <summary>
        /// 验证用户，根据用户名和密码判断当前连接的用户是否合法
        /// </summary>
        /// <returns></returns>
        public static Task Server_ValidatingConnectionAsync(ValidatingConnectionEventArgs context)
        {
            // The local time to the millisecond links the log lines of one validation; two calls
            // in the same millisecond get the same value.
            var requestId = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var clientId = context.ClientId;

            // 记录连接验证开始
            Console.WriteLine($"{LogPrefix} [{requestId}] [AUTH-START] 开始验证客户端身份 | ClientId={clientId}");

            // 检查ClientId是否为空
            if (string.IsNullOrEmpty(clientId) || clientId.Length < 5)
            {
                // Any reason code other than success makes the broker reject the CONNECT. The
                // check is synchronous, so it returns a completed task. For example, the id "gate"
                // has 4 characters and is rejected, while "gate1" passes this step.
                context.ReasonCode = MqttConnectReasonCode.ClientIdentifierNotValid;
                Console.WriteLine($"{LogPrefix} [{requestId}] [AUTH-FAIL] 客户端ID无效 | ClientId={clientId} | Reason=ClientIdentifierNotValid");
                return Task.CompletedTask;
            }

            // 检查密码是否为空
            if (string.IsNullOrEmpty(context.Password))
            {
                // An empty or null password is rejected here, so Md5Helper.Encrypt below never
                // gets null.
                context.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                Console.WriteLine($"{LogPrefix} [{requestId}] [AUTH-FAIL] 密码为空 | ClientId={clientId} | Reason=PasswordEmpty");
                return Task.CompletedTask;
            }

            var decryptedPassword = Md5Helper.Encrypt(context.Password);

            // 比较密码
            if (context.Password != decryptedPassword)
            {
                // This uses the same reason code as an empty password, so a client cannot tell the
                // two failures apart.
                context.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                Console.WriteLine($"{LogPrefix} [{requestId}] [AUTH-FAIL] 密码验证失败 | ClientId={clientId} | Reason=BadUserNameOrPassword");
                return Task.CompletedTask;
            }

            // ReasonCode is left at its default success value, so the connection is accepted.
            Console.WriteLine($"{LogPrefix} [{requestId}] [AUTH-SUCCESS] 客户端身份验证通过 | ClientId={clientId}");
            return Task.CompletedTask;
        }
        #endregion

        #region 处理消息
        /// <summary>
        /// 处理消息
        /// </summary>
        /// <returns></returns>
        public static Task Server_InterceptingPublishAsync(InterceptingPublishEventArgs context)
        {
            var requestId = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var clientId = context.ClientId;
            // The "NULL" fallback only affects the log text. The payload read below is inside the
            // try, so a missing message ends in the general catch.
            var topic = context.ApplicationMessage?.Topic ?? "NULL";

            try
            {
                // 记录消息接收
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-START] 开始处理MQTT消息 | ClientId={clientId} | Topic={topic}");

                var text = System.Text.Encoding.UTF8.GetString(context.ApplicationMessage.Payload);
                // This counts UTF-16 characters of the decoded text, not payload bytes. For
                // example, a 3-byte UTF-8 Chinese character counts as 1.
                var payloadLength = text.Length;

                // 记录原始消息内容
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-PAYLOAD] 原始消息内容 | Length={payloadLength}");

                // 尝试反序列化JSON
                var baseInfo = (BaseBean)JsonConvert.DeserializeObject(text, typeof(BaseBean));

                // Newtonsoft returns null for empty text or a literal null. Malformed JSON throws
                // JsonException instead and is handled by the first catch.
                if (baseInfo == null)
                {
                    Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-ERROR] JSON反序列化失败 | ClientId={clientId} | Topic={topic}");
                    return Task.CompletedTask;
                }

                // A message without Method throws here and is logged by the general catch. ToUpper
                // makes matching ignore case, so "heart" goes to the HEART case.
                var method = baseInfo.Method.ToUpper();
                var msgId = baseInfo.MsgId;
                var sn = baseInfo.Sn;

                // 记录消息元数据
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-METHOD] 消息方法解析 | Method={method} | MsgId={msgId} | SN={sn}");

                // 根据消息类型处理
                switch (method)
                {
                    // Heartbeats are only logged; no reply is published.
                    case "HEART":
                        // 心跳消息
                        Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-HEART] 心跳消息 | ClientId={clientId} | MsgId={msgId}");
                        break;
                    case "CARD":
                        // 读卡/二维码消息
                        var cardBean = JsonConvert.DeserializeObject<CardBean>(text);

                        // 记录读卡/二维码内容
                        Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-CARD] 读卡/二维码消息 | ClientId={clientId} | MsgId={msgId} | Card={cardBean?.Card} | Type={cardBean?.Type}");
                        break;
                    case "CALL":
                        // 设备呼叫消息
                        var callBean = JsonConvert.DeserializeObject<CallBean>(text);
                        Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-CALL] 设备呼叫消息 | ClientId={clientId} | MsgId={msgId} | Date={callBean?.Date}");
                        break;
                    case "POSPAY":
                        // POS支付消息
                        var posPayBean = JsonConvert.DeserializeObject<PosPayBean>(text);
                        Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-POSPAY] POS支付消息 | ClientId={clientId} | MsgId={msgId} | PayMoney={posPayBean?.PayMoney} | PayStatus={posPayBean?.PayStatus}");
                        break;
                    // Unrecognised methods are logged with the method name and otherwise ignored.
                    default:
                        Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-UNKNOWN] 未知消息类型 | ClientId={clientId} | Method={method}");
                        break;
                }

                // This line is only reached when neither parse pass threw.
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-END] 消息处理完成 | ClientId={clientId} | Method={method} | MsgId={msgId}");
            }
            catch (JsonException jsonEx)
            {
                // This catches malformed JSON from either the BaseBean parse or the type-specific
                // parse.
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-ERROR] JSON解析异常 | ClientId={clientId} | Topic={topic} | Error={jsonEx.Message}");
            }
            catch (Exception ex)
            {
                // Other failures are logged with a stack trace and not rethrown, so one bad
                // message does not break the broker's publish handling.
                Console.WriteLine($"{LogPrefix} [{requestId}] [PROCESS-ERROR] 消息处理异常 | ClientId={clientId} | Topic={topic} | Error={ex.Message} | StackTrace={ex.StackTrace}");
            }
            // Every path ends with a completed task, because all the work above is synchronous
            // console logging.
            return Task.CompletedTask;
        }
        #endregion
    }
}
