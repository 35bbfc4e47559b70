/*
 * Turns a lane-sign packet (the DT colour LCD frame that LedForLcdDt builds: address, VR, 0xFF
 * 0xFF, command, length, payload, CRC) into log text: SummarizeCmd names the command byte,
 * DescribePayload reads back the rows and voice it carries, and ToHex lists the bytes sent. Only
 * the first len bytes are read, and none of the three throws, so logging can never stop a send.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CarParking.Service.Device.SDK
{
    public static class LedPacketLog
    {
        /// <summary>
        /// Command byte at offset 4 with its meaning, plus the packet length; for example
        /// "cmd=0x30(TTS语音) len=20".
        /// </summary>
        public static string SummarizeCmd(byte[] buf, int len)
        {
            if (buf == null || len < 6 || len > buf.Length)
                return $"cmd=? len={len}";
            string name;
            switch (buf[4])
            {
                case 0x6F: name = "多行文本"; break;
                case 0x30: name = "TTS语音"; break;
                case 0x05: name = "校时"; break;
                case 0x0D: name = "音量"; break;
                case 0x00: name = "连接"; break;
                default: name = "未知"; break;
            }
            return $"cmd=0x{buf[4]:X2}({name}) len={len}";
        }

        /// <summary>
        /// Reads the payload back: the rows and short voice of 0x6F, the text of 0x30, the time of
        /// 0x05, the volume of 0x0D. Text is UTF-8, as LedForLcdDt writes it. A packet too short
        /// for what its length bytes claim gives "payload=?".
        /// </summary>
        public static string DescribePayload(byte[] buf, int len)
        {
            try
            {
                if (buf == null || len < 8 || len > buf.Length)
                    return "payload=?";
                int end = len - 2; // CRC 之前
                switch (buf[4])
                {
                    case 0x6F:
                        return Describe6F(buf, end);
                    case 0x30:
                        {
                            int textLen = buf[5] - 1;
                            if (textLen < 0 || 7 + textLen > end) return "payload=?";
                            return $"voice=\"{Encoding.UTF8.GetString(buf, 7, textLen)}\"";
                        }
                    case 0x05:
                        if (end < 14) return "payload=?";
                        return $"time={buf[6] | (buf[7] << 8):D4}-{buf[8]:D2}-{buf[9]:D2} {buf[11]:D2}:{buf[12]:D2}:{buf[13]:D2} week={buf[10]}";
                    case 0x0D:
                        return $"volume={buf[6]}";
                    case 0x00:
                        return $"password=\"{Encoding.ASCII.GetString(buf, 6, Math.Min(buf[5], end - 6))}\"";
                    default:
                        return "";
                }
            }
            catch
            {
                return "payload=?";
            }
        }

        private static string Describe6F(byte[] buf, int end)
        {
            int n = 8;
            int count = buf[n++];
            var rows = new List<string>();
            for (int i = 0; i < count; i++)
            {
                // area, mode, speed, stay, icon flag, font, alignment, RGBA(4), then the text length
                n += 11;
                if (n >= end) return "payload=?";
                int textLen = buf[n++];
                if (n + textLen + 1 > end) return "payload=?";
                rows.Add($"L{i + 1}=\"{Encoding.UTF8.GetString(buf, n, textLen)}\"");
                n += textLen + 1; // \r 或结尾 \0
            }
            string voice = "";
            if (n < end && buf[n] == 0x0A && n + 1 < end)
            {
                int vLen = buf[n + 1];
                if (n + 2 + vLen <= end)
                    voice = Encoding.UTF8.GetString(buf, n + 2, vLen);
            }
            return $"{string.Join(" ", rows)} voice=\"{voice}\"";
        }

        /// <summary>
        /// The first len bytes as upper-case hex pairs separated by spaces, e.g. "00 64 FF FF".
        /// </summary>
        public static string ToHex(byte[] buf, int len)
        {
            if (buf == null || len <= 0)
                return "";
            len = Math.Min(len, buf.Length);
            return BitConverter.ToString(buf, 0, len).Replace('-', ' ');
        }
    }
}
