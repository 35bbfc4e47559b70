/*
 * Provides byte-level helpers for device data. They cover unmarshalling a raw buffer into a
 * struct, reading a zero-terminated ASCII field, swapping the byte order of a 32-bit value,
 * converting between dotted IPv4 text and a uint, and formatting a MAC address. Each method is
 * independent and keeps no state.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CarParking.Service
{
    public class QyHelper
    {
        /// <summary>
        /// 字节数组转结构体
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="strcutType"></param>
        /// <returns></returns>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            // Exactly Marshal.SizeOf bytes are copied into unmanaged memory, so bytes must hold at
            // least that many, or Marshal.Copy throws. The finally block frees the buffer on both
            // paths.
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// 可变字节数组转string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToStringWithNullTerminator(byte[] bytes)
        {
            // 检查输入字节数组是否为空
            if (bytes == null)
            {
                // Null input returns null rather than an empty string.
                return null;
            }

            // 查找第一个空字符的位置
            int nullIndex = Array.IndexOf(bytes, (byte)0);

            // 如果没有找到空字符，则整个数组应该被视为字符串的一部分
            if (nullIndex == -1)
            {
                // With no zero byte, the whole array is decoded as ASCII. Otherwise decoding stops
                // before the first zero, so a field "AB\0\0" gives "AB".
                nullIndex = bytes.Length;
            }

            // 将字节数组转换为字符串
            return Encoding.ASCII.GetString(bytes, 0, nullIndex);
        }
        
        /// <summary>
        /// uint数专字节序反转
        /// </summary>
        /// <param name="uiNum"></param>
        /// <returns></returns>
        public static uint Reverse_uint(uint uiNum)
        {
            // Swaps the four bytes end to end. For example, 0x0A000001 becomes 0x0100000A.
            return ((uiNum & 0x000000FF) << 24 | (uiNum & 0x0000FF00) << 8 | (uiNum & 0x00FF0000) >> 8 | (uiNum & 0xFF000000) >> 24);
        }
        /// <summary>
        /// uint类型转ip
        /// </summary>
        /// <param name="ipInt"></param>
        /// <returns></returns>
        public static string IntToIp(uint ipInt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append((ipInt >> 24) & 0xFF).Append(".");
            sb.Append((ipInt >> 16) & 0xFF).Append(".");
            sb.Append((ipInt >> 8) & 0xFF).Append(".");
            sb.Append(ipInt & 0xFF);
            return sb.ToString();
        }

        /// <summary>
        /// ip类型转uint
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static uint IpToInt(string ip)
        {
            char[] temp = { '.' };
            string[] ipArr = ip.Split(temp);
            uint result = 0;
            for (int i = 0; i < 4; ++i)
            {
                result <<= 8;
                result |= Convert.ToUInt32(ipArr[i]);
            }
            return result;
        }
        /// <summary>
        /// Byte类型转MAC
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static string ByteToMac(byte [] mac)
        {
            // Each byte becomes two uppercase hex digits joined by colons, so {0x00, 0x1A} gives
            // "00:1A".
            return string.Join(":", mac.Select(b => b.ToString("X2"))); 
        }

    }
}
