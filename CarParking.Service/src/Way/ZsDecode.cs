/*
 * Decrypts Base64 text with a RijndaelManaged ECB decryptor whose key is the key string's bytes,
 * zero-padded by getKey to a multiple of 16. Failures are logged and yield an empty string instead
 * of an exception.
 */
using CarParking.Comm.Logs;
using System.Security.Cryptography;

namespace CarParking.Service.Way
{
    /// <summary>
    /// 旧类的解密助手
    /// </summary>
    public class ZsDecode
    {
        /// <summary>
        /// 解密文本加密类
        /// </summary>
        /// <param name="toDecrypt">待解密的文本</param>
        /// <param name="key">解密秘钥</param>
        /// <returns>解密后的文本</returns>
        public static string DecryptZS(string toDecrypt, string key)
        {
            string str = "";
            try
            {
                // Key bytes come from the platform's default encoding, so the key string must
                // encode to the same bytes used at encryption time.
                byte[] keyBytes = System.Text.Encoding.Default.GetBytes(key);
                byte[] DecryptKey = getKey(keyBytes);

                byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = DecryptKey;
                rDel.Mode = CipherMode.ECB;
                // With Zeros padding the decryptor strips nothing, so trailing zero bytes are
                // removed by the TrimEnd below.
                rDel.Padding = PaddingMode.Zeros;
                ICryptoTransform cTransform = rDel.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                str = System.Text.Encoding.Default.GetString(resultArray).TrimEnd('\0');
            }
            catch (Exception ex)
            {
                ILogServices logHelper = new LogServices();
                logHelper.LogError("ZsDecode.DecryptZS解密错误", ex.Message);
            }

            // Still its initial empty value when any step above throws, for example on invalid
            // Base64 or a key length the cipher rejects.
            return str;
        }

        private static byte[] getKey(byte[] keyBytes)
        {
            int ms = 128;

            // 128 bits gives a 16-byte unit.
            int len = ms / 8;

            if (keyBytes.Length % len != 0)
            {
                // Rounds the length up to the next multiple of 16: a 5-byte key becomes 16 bytes,
                // a 20-byte key becomes 32.
                int DecryptKeySum = (keyBytes.Length / len + (keyBytes.Length % len != 0 ? 1 : 0)) * len;
                // The new array is zero-filled, so the bytes after the copied key stay zero.
                byte[] Keynew = new byte[DecryptKeySum];

                Int32 x = BitConverter.ToInt32(Keynew, 0);
                Array.Copy(keyBytes, 0, Keynew, 0, keyBytes.Length);
                keyBytes = Keynew;
            }

            // Keys whose length is already a multiple of 16 come back as the same array.
            return keyBytes;
        }
    }
}
