/*
 * Builds ISAPI XML requests for a camera's voice broadcast and LED display and sends them through
 * the SDK's STDXMLConfig pass-through. VoicePlay, LedShow2 and LedShow4 fill in defaults, put
 * together the XML body and hand it, with a URL that holds both method and path, to stdXMLConfig.
 * stdXMLConfig copies both into unmanaged buffers, sends them and logs whatever the device
 * returns. getDisplayModel and getDisplayNum pick each line's display mode and show time from the
 * text itself.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CarParking.Service.Device.SDK;

/// <summary>
/// 海康帮助类
/// </summary>
public class HKCameraHelper
{
    private static CarParking.Comm.Logs.ILogServices _log = new CarParking.Comm.Logs.LogServices();
    /// <summary>
    /// cameraId goes straight to NET_DVR_STDXMLConfig as the login handle. url holds the HTTP
    /// method and path in one string, and an empty inputStr sends no body. Failures are logged and
    /// never thrown.
    /// </summary>
    private static void stdXMLConfig(int cameraId, string url, string inputStr)
    {
        HkSDK.NET_DVR_XML_CONFIG_INPUT input = new();
        HkSDK.NET_DVR_XML_CONFIG_OUTPUT output = new HkSDK.NET_DVR_XML_CONFIG_OUTPUT();
        try
        {
            IntPtr inputptr;
            int inputsize;
            uint urlsize;
            inputsize = Marshal.SizeOf(input);
            input.dwSize = (uint)inputsize;
            // url.Length counts characters, which equals the ANSI byte count only while the URL is
            // plain ASCII, as every URL passed here is.
            urlsize = (uint)url.Length;
            input.lpRequestUrl = Marshal.StringToHGlobalAnsi(url);
            input.dwRequestUrlLen = urlsize;
            if (inputStr != "")
            {
                // The body is sent as UTF-8 to match the encoding declared in the XML, and its
                // length is counted in bytes: 一车一杆 is 4 characters but 12 bytes.
                byte[] inputbyte = Encoding.UTF8.GetBytes(inputStr);
                int inputlen = inputbyte.Length;
                input.lpInBuffer = Marshal.AllocHGlobal(inputlen);
                Marshal.Copy(inputbyte, 0, input.lpInBuffer, inputlen);
                input.dwInBufferSize = (uint)inputbyte.Length;
            }

            output.dwSize = (uint)Marshal.SizeOf(input);
            // The reply and status buffers have fixed sizes of 8192 and 1024 bytes; the reply
            // length copied below comes from dwReturnedXMLSize.
            output.lpOutBuffer = Marshal.AllocHGlobal(8192);
            output.dwOutBufferSize = 8192;
            output.lpStatusBuffer = Marshal.AllocHGlobal(1024);
            output.dwStatusSize = 1024;

            //下发请求
            if (!HkSDK.NET_DVR_STDXMLConfig(cameraId, ref input, ref output))
            {
                _log.LogError("下发海康的语音显示错误，错误代码", HkSDK.NET_DVR_GetLastError().ToString());
                return;
            }

            uint outlen = output.dwReturnedXMLSize;
            byte[] OutBuffer = new byte[outlen];
            Marshal.Copy(output.lpOutBuffer, OutBuffer, 0, (int)outlen);
            string str = Encoding.UTF8.GetString(OutBuffer);

            //输出数据
            string status = Marshal.PtrToStringAnsi(output.lpStatusBuffer);
            // Reply and status are both logged at error level whenever they are non-empty, even
            // after a successful call.
            if (str != "")
            {
                _log.LogError("下发海康的语音显示输出信息", str);
            }

            if (status != "")
            {
                _log.LogError("下发海康的语音显示输出状态", status);
            }
        }
        catch (Exception ex)
        {
            _log.LogError("下发海康的语音显示错误", ex);
        }
        finally
        {
            Marshal.FreeHGlobal(input.lpRequestUrl);
            Marshal.FreeHGlobal(input.lpInBuffer);
            Marshal.FreeHGlobal(output.lpOutBuffer);
            Marshal.FreeHGlobal(output.lpStatusBuffer);
        }
    }

    /// <summary>
    /// 海康语音播报
    /// </summary>
    /// <param name="cameraId"></param>
    /// <param name="voice"></param>
    /// <param name="volume"></param>
    public static void VoicePlay(int cameraId, string voice, int volume)
    {
        //下发路径和内容
        string Url = "PUT /ISAPI/Parking/channels/1/voiceBroadcastInfo";
        string voicev = "";
        // The volume goes in square brackets before the text, so volume 5 and 欢迎光临 give [v5]欢迎光临.
        voicev = "[v" + volume.ToString() + "]" + voice;
        // voice is inserted without escaping, so it must not contain characters that break the
        // XML.
        string Input = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<VoiceBroadcastInfo>" +
                "<information>" + voicev + "</information>" +
                "</VoiceBroadcastInfo>";
        stdXMLConfig(cameraId, Url, Input);
    }

    /// <summary>
    /// 海康双显示
    /// </summary>
    /// <param name="cameraId"></param>
    /// <param name="xml1"></param>
    /// <param name="xml2"></param>
    public static void LedShow2(int cameraId, string xml1, string xml2)
    {
        // Empty lines fall back to fixed slogans, so both display rows always carry text.
        if (string.IsNullOrEmpty(xml1))
        {
            xml1 = "一车一杆";
        }
        if (string.IsNullOrEmpty(xml2))
        {
            xml2 = "减速慢行";
        }
        // The show time is chosen from both lines together, so a keyword in either line gives both
        // rows the same longer time.
        string s = xml1 + xml2;
        //下发路径和内容
        string Url = "PUT /ISAPI/Parking/channels/1/LedConfigurationDz";
        // The two-line layout uses font size 32; the four-line layout in LedShow4 uses 16.
        string Input = "<?xml version=\"1.0\"?>" +
                "<LedConfigurationList xmlns=\"http://www.hikvision.com/ver20/XMLSchema\" version=\"2.0\">" +
                    "<LedConfiguration>" +
                        "<information>" + xml1 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml1) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "<fontSize>32</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
                    "<LedConfiguration>" +
                        "<information>" + xml2 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml2) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "<fontSize>32</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
                "</LedConfigurationList>";
        stdXMLConfig(cameraId, Url, Input);
    }

    /// <summary>
    /// 海康4显示
    /// </summary>
    /// <param name="cameraId"></param>
    /// <param name="xml1"></param>
    /// <param name="xml2"></param>
    /// <param name="xml3"></param>
    /// <param name="xml4"></param>
    public static void LedShow4(int cameraId, string xml1, string xml2, string xml3, string xml4)
    {
        // Each empty line gets its own default text, so all four rows always carry text.
        if (string.IsNullOrEmpty(xml1))
        {
            xml1 = "一车一杆";
        }
        if (string.IsNullOrEmpty(xml2))
        {
            xml2 = "减速慢行";
        }
        if (string.IsNullOrEmpty(xml3))
        {
            xml3 = "电子支付";
        }
        if (string.IsNullOrEmpty(xml4))
        {
            xml4 = "无人值守";
        }
        // As in LedShow2, the combined text sets one show time for all four rows.
        string s = xml1 + xml2 + xml3 + xml4;
        //下发路径和内容
        string Url = "PUT /ISAPI/Parking/channels/1/LedConfigurationDz";
        string Input = "<?xml version=\"1.0\"?>" +
                "<LedConfigurationList xmlns=\"http://www.hikvision.com/ver20/XMLSchema\" version=\"2.0\">" +
                    "<LedConfiguration>" +
                        "<information>" + xml1 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml1) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "<fontSize>16</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
                    "<LedConfiguration>" +
                        "<information>" + xml2 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml2) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "   <fontSize>16</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
                    "<LedConfiguration>" +
                        "<information>" + xml3 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml3) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "<fontSize>16</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
                    "<LedConfiguration>" +
                        "<information>" + xml4 + "</information>" +
                        "<displayMode>" + getDisplayModel(xml4) + "</displayMode>" +
                        "<speedType>slow</speedType>" +
                        "<showTime>" + getDisplayNum(s) + "</showTime>" +
                        "<showPlate>false</showPlate>" +
                        "<fontSize>16</fontSize>" +
                        "<fontColor>1</fontColor>" +
                    "</LedConfiguration>" +
          "</LedConfigurationList>";
        stdXMLConfig(cameraId, Url, Input);
    }

    /// <summary>
    /// Text of up to 4 characters is shown as instant and longer text as left, so 一车一杆 (4) is
    /// instant and 欢迎光临本停车场 (8) is left.
    /// </summary>
    private static string getDisplayModel(string display)
    {
        if (display.Length <= 4)
        {
            return "instant";
        }
        else
        {
            return "left";
        }
    }

    /// <summary>
    /// Returns 300 when the text contains 收费, 含欠费 or 扫码, and 30 otherwise; for example, 请扫码缴费 gives
    /// 300 and 减速慢行 gives 30.
    /// </summary>
    public static int getDisplayNum(string display)
    {
        if (display.IndexOf("收费") != -1 || display.IndexOf("含欠费") != -1 || display.IndexOf("扫码") != -1)
        {
            return 300;
        }
        return 30;
    }
}
