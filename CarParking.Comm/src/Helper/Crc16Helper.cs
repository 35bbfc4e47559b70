/*
 * CRC-16 as Modbus RTU uses it (reflected polynomial 0xA001, start value 0xFFFF, no final XOR).
 * The lane-sign packets append it low byte first. It is not the CRC-CCITT the remaining-space
 * signs use.
 */
namespace CarParking.Comm.Helper
{
    public static class Crc16Helper
    {
        /// <summary>
        /// Modbus CRC16 over the first len bytes of buf; "123456789" gives 0x4B37.
        /// </summary>
        public static ushort MB_CRC16(ref byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
