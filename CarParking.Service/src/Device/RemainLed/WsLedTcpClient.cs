/*
 * Sends one line of text to a remaining-space sign over a short-lived TCP connection and checks
 * the sign's 18-byte reply. SendTextAsync validates the address and port, then has
 * BuildSendTextPacket assemble a frame whose multi-byte fields are written low byte first, with
 * the format word built by BuildFormat and the font, color and effect mappers. It then connects,
 * sends, reads the reply and hands it to ParseAck. Both frame and reply start with 0xAA 0xA5, end
 * with 0x5A 0x55 and carry a complemented CRC from CalcCrcCcitt. Every failure, timeouts included,
 * is returned as (false, reason) instead of thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL.Entity;

namespace CarParking.Service.Device.RemainLed;

/// <summary>
/// 余位引导屏 TCP 驱动，按协议 ws_led 的 C# 示例移植。
/// 设备常驻 TCP 端口 30000（小端）；推送 646 命令：长度计帧 + CRC-CCITT 校验 + 固定帧尾。
/// </summary>
public sealed class WsLedTcpClient
{
    private static readonly ILogServices Log = new LogServices();
    private const string ClassName = nameof(WsLedTcpClient);

    /// <summary>
    /// Checking residue: running CalcCrcCcitt from 0xFFFF over a block followed by its appended
    /// complemented CRC yields this value when the block is intact, and ParseAck relies on that.
    /// </summary>
    private const ushort Crc16CcittMagic = 0xF0B8;
    private const ushort DefaultGid = 65535;
    private const ushort Tid = 41392;
    private const ushort CmdSendText = 0x0310;
    public const int DefaultPort = 30000;

    /// <summary>
    /// GBK is not among .NET's built-in encodings, so the code-pages provider must be registered
    /// before use; a failure is ignored here because Gbk registers again on every access.
    /// </summary>
    static WsLedTcpClient()
    {
        try
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        catch { }
    }
    private static Encoding Gbk
    {
        get
        {
            try { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }
            catch { }
            return Encoding.GetEncoding("GBK");
        }
    }

    /// <summary>推送一句文本到指定余位屏。</summary>
    public static async Task<(bool ok, string message)> SendTextAsync(
        ParkRemainLed device,
        string text,
        CancellationToken ct = default)
    {
        var ip = (device.IpAddress ?? "").Trim();
        if (string.IsNullOrWhiteSpace(ip))
        {
            return (false, "IP 未配置");
        }
        if (!IPAddress.TryParse(ip, out _))
        {
            return (false, "IP 无效: " + ip);
        }
        // A TcpPort of 0 or less selects 30000; a configured value above 65535 is rejected here
        // rather than at connect.
        var port = device.TcpPort > 0 ? device.TcpPort : DefaultPort;
        if (port is < 1 or > 65535)
        {
            return (false, $"端口无效: {port}");
        }

        byte[] packet;
        try
        {
            packet = BuildSendTextPacket(device, text ?? "");
        }
        catch (Exception ex)
        {
            return (false, "组包失败: " + ex.Message);
        }

        try
        {
            using var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // One 5-second budget, linked to the caller's token, covers the connect, the send and
            // the whole reply; cancellation by the caller is also reported as a timeout.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            linked.CancelAfter(TimeSpan.FromSeconds(5));
            await sock.ConnectAsync(new IPEndPoint(IPAddress.Parse(ip), port), linked.Token).ConfigureAwait(false);
            var sent = await sock.SendAsync(new ReadOnlyMemory<byte>(packet), SocketFlags.None, linked.Token).ConfigureAwait(false);
            if (sent != packet.Length)
            {
                Log.LogError($"发送不完整 {sent}/{packet.Length}", ClassName, nameof(SendTextAsync), device);
                return (false, "发送数据失败");
            }
            var recv = new byte[18];
            var recvd = 0;
            // TCP may deliver the reply in pieces, so reading continues until 18 bytes arrive or
            // the sign closes the connection; a short count then fails the length check below.
            while (recvd < recv.Length)
            {
                var n = await sock.ReceiveAsync(recv.AsMemory(recvd, recv.Length - recvd), SocketFlags.None, linked.Token).ConfigureAwait(false);
                if (n <= 0) break;
                recvd += n;
            }
            if (recvd != 18)
            {
                return (false, $"应答长度异常: {recvd}");
            }
            return ParseAck(packet, recv);
        }
        catch (OperationCanceledException)
        {
            return (false, "连接/收发超时");
        }
        catch (Exception ex)
        {
            Log.LogError(Functions.GetExceptionMessage(ex), ClassName, nameof(SendTextAsync), device);
            return (false, ex.Message);
        }
    }

    /// <summary>构建完整的 646 下发帧（包头+… +CRC+帧尾）。</summary>
    internal static byte[] BuildSendTextPacket(ParkRemainLed device, string text)
    {
        var gbk = Gbk.GetBytes(text ?? "");
        // At most 1232 GBK bytes are kept, so longer text is cut, possibly in the middle of a
        // two-byte character.
        var len = Math.Min(gbk.Length, 1232);
        var pkt = new byte[1280];
        var i = 0;
        pkt[i++] = 0xAA; pkt[i++] = 0xA5;
        // The low 11 bits carry 40 plus the text length, and 0x0800 is the flag ParseAck treats as
        // "CRC present". With 2 text bytes the value is 0x082A, written as 0x2A then 0x08.
        // Addition binds tighter than |, and even 40 + 1232 = 1272 stays below 0x0800.
        var info = (ushort)(40 + len | 0x0800);
        pkt[i++] = (byte)(info & 0xFF); pkt[i++] = (byte)(info >> 8);
        // Bytes 4-5 are 0xFF 0xFF and bytes 6-7 are zero. ParseAck requires the reply's bytes 4-5
        // to echo bytes 6-7, and because bytes 4-5 are 0xFF here it skips its second address
        // check.
        pkt[i++] = 0xFF; pkt[i++] = 0xFF;
        pkt[i++] = 0x00; pkt[i++] = 0x00;
        pkt[i++] = (byte)(Tid & 0xFF);
        pkt[i++] = (byte)(Tid >> 8);
        // 0x10 then 0x03 is CmdSendText written low byte first.
        pkt[i++] = 0x10;
        pkt[i++] = 0x03;
        // A Wid of 0 or less is sent as 1.
        var wid = device.Wid > 0 ? (ushort)device.Wid : (ushort)1;
        pkt[i++] = (byte)(wid & 0xFF); pkt[i++] = (byte)(wid >> 8);
        pkt[i++] = 0x00; pkt[i++] = 0x00;
        var pid = (uint)6;
        pkt[i++] = (byte)(pid & 0xFF); pkt[i++] = (byte)((pid >> 8) & 0xFF);
        pkt[i++] = (byte)((pid >> 16) & 0xFF); pkt[i++] = (byte)((pid >> 24) & 0xFF);
        // Format word: color in bits 16 and up, font in bits 8-15, horizontal alignment at bit 6,
        // vertical alignment at bit 4, and 2 in the low bits for font index 1.
        var fmt = BuildFormat(device);
        pkt[i++] = (byte)(fmt & 0xFF); pkt[i++] = (byte)((fmt >> 8) & 0xFF);
        pkt[i++] = (byte)((fmt >> 16) & 0xFF); pkt[i++] = (byte)((fmt >> 24) & 0xFF);
        var entry = MapEntryEffect(device.EntryEffect);
        pkt[i++] = (byte)(entry & 0xFF); pkt[i++] = (byte)(entry >> 8);
        // Speed defaults to 10, and any entry effect from 2 upward forces at least 16, so Speed 0
        // with EntryEffect 3 sends 16. The same speed value is written a second time after the
        // zeroed bytes.
        var speed = device.Speed <= 0 ? 10 : device.Speed;
        if (entry >= 2 && speed < 16) speed = 16;
        var spd = (ushort)Math.Clamp(speed, 1, 65535);
        pkt[i++] = (byte)(spd & 0xFF); pkt[i++] = (byte)(spd >> 8);
        // StayTime is scaled by 100 and capped at 65535, so 5 becomes 500; a value of 0 or less
        // sends 0.
        var stay = device.StayTime <= 0 ? (ushort)0 : (ushort)Math.Clamp(device.StayTime * 100, 0, 65535);
        pkt[i++] = (byte)(stay & 0xFF); pkt[i++] = (byte)(stay >> 8);
        for (var r = 0; r < 6; r++) pkt[i++] = 0;
        pkt[i++] = 0; pkt[i++] = 0;
        pkt[i++] = (byte)(spd & 0xFF); pkt[i++] = (byte)(spd >> 8);
        pkt[i++] = 0xFF; pkt[i++] = 0xFF;
        pkt[i++] = (byte)(len & 0xFF); pkt[i++] = (byte)(len >> 8);
        Buffer.BlockCopy(gbk, 0, pkt, i, len);
        i += len;

        // The CRC covers everything after the 0xAA 0xA5 start up to the end of the text. It starts
        // at 0xFFFF and is stored complemented, low byte first, just before the 0x5A 0x55 trailer.
        var crc = CalcCrcCcitt(0xFFFF, pkt, 2, i - 2);
        crc = unchecked((ushort)~crc);
        pkt[i++] = (byte)(crc & 0xFF); pkt[i++] = (byte)(crc >> 8);
        pkt[i++] = 0x5A; pkt[i++] = 0x55;
        // The work buffer is trimmed to exactly the bytes written.
        var final = new byte[i];
        Buffer.BlockCopy(pkt, 0, final, 0, i);
        return final;
    }

    private static uint BuildFormat(ParkRemainLed device)
    {
        var color = NormalizeColorBits(device.FontColor);
        var alignH = Math.Clamp(device.AlignH, 0, 2);
        var alignV = Math.Clamp(device.AlignV, 0, 2);
        var font = MapFontIndex(device.FontSize);
        // MapFontIndex never returns 0, so the low format value is 2 only for index 1, which comes
        // from FontSize 0 or an unknown size. Example: red, FontSize 2, AlignH 1 and AlignV 1 give
        // (1<<16)|(3<<8)|(1<<6)|(1<<4) = 0x10350.
        var fmt = (uint)((font <= 1) ? 2 : 0);
        return (color << 16) | (font << 8) | ((uint)alignH << 6) | ((uint)alignV << 4) | fmt;
    }

    /// <summary>
    /// Sizes outside 0-4 fall back to index 1.
    /// </summary>
    internal static uint MapFontIndex(int uiSize) => uiSize switch
    {
        0 => 1, // Arial Small
        1 => 2, // Arial Middle
        2 => 3, // Arial Large
        3 => 4, // 宋体
        4 => 5, // 黑体
        _ => 1
    };

    /// <summary>颜色字符串转 IDS 位值：1红 2绿 3黄 4蓝 5紫 7白。</summary>
    private static uint NormalizeColorBits(string? raw) => (raw ?? "").Trim().ToLowerInvariant() switch
    {
        "red" => 1,
        "green" => 2,
        "yellow" => 3,
        "blue" => 4,
        "purple" => 5,
        "white" => 7,
        _ => 2
    };

    /// <summary>入场特技映射到 IDS：慢速=1，其余 2..6。</summary>
    private static ushort MapEntryEffect(int effect) => effect switch
    {
        0 => 1, // 慢速
        1 => 1, // 立即
        2 => 2, // 闪烁
        3 => 3, // 滚到最左
        4 => 4, // 滚到最右
        5 => 5, // 左右翻
        6 => 6, // 上下翻转
        _ => 1
    };

    /// <summary>
    /// Checks the reply in this order: start and end markers, length field, CRC when flagged,
    /// address echo, and finally the result code in bytes 12-13, where 0 means success and any
    /// other value is returned in hex.
    /// </summary>
    private static (bool ok, string message) ParseAck(byte[] send, byte[] recv)
    {
        if (recv[0] != 0xAA || recv[1] != 0xA5 || recv[16] != 0x5A || recv[17] != 0x55)
        {
            return (false, "应答起止符错误");
        }
        var info = (ushort)(recv[2] | (recv[3] << 8));
        // For the fixed 18-byte reply, the 11-bit length field must equal 10 (18 minus 8).
        if (recv.Length - 8 != (info & 0x07FF))
        {
            return (false, "应答长度字段错误");
        }
        if ((info & 0x0800) != 0)
        {
            // Bytes 2-15 include the reply's own complemented CRC, so an intact reply produces the
            // fixed residue and needs no separate comparison.
            if (CalcCrcCcitt(0xFFFF, recv, 2, 14) != Crc16CcittMagic)
            {
                return (false, "应答 CRC 失败");
            }
        }
        if (recv[4] != send[6] || recv[5] != send[7])
        {
            return (false, "应答地址字段错误");
        }
        if (send[4] != 0xFF && send[5] != 0xFF)
        {
            if (recv[6] != send[4] || recv[7] != send[5])
            {
                return (false, "应答地址字段错误");
            }
        }
        var result = (ushort)(recv[12] | (recv[13] << 8));
        if (result == 0)
        {
            return (true, "OK");
        }
        return (false, $"设备返回错误码 0x{result:X4}");
    }

    /// <summary>CRC-CCITT（多项式 0x1021 反射为 0x8408）。</summary>
    internal static ushort CalcCrcCcitt(ushort crc, byte[] data, int offset, int length)
    {
        // Reflected, bit-at-a-time form: each byte is XORed into the low end, then the value is
        // shifted right eight times, with 0x8408 XORed in whenever a 1 bit falls out. Callers pass
        // 0xFFFF as the start value.
        for (var i = 0; i < length; i++)
        {
            crc = unchecked((ushort)(crc ^ data[offset + i]));
            for (var j = 0; j < 8; j++)
            {
                if ((crc & 0x0001) != 0)
                {
                    crc = unchecked((ushort)((crc >> 1) ^ 0x8408));
                }
                else
                {
                    crc = unchecked((ushort)(crc >> 1));
                }
            }
        }
        return crc;
    }
}
