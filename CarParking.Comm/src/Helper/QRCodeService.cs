/*
 * Renders text into a QR code bitmap with QRCoder, and writes such images into wwwroot/qrcodes
 * under the working directory, returning a site-relative URL. The two steps are independent:
 * callers pass the bytes from GenerateQRCode to SaveQRCode.
 */
using System.IO;
using QRCoder;

namespace CarParking.Comm.Helper
{
    public class QRCodeService
    {
        /// <summary>
        /// 生成二维码，返回图片字节
        /// </summary>
        /// <param name="content">二维码内容，如停车场ID、设备ID等</param>
        /// <param name="pixelsPerModule">二维码像素大小</param>
        /// <returns>二维码图片的字节数组</returns>
        public byte[] GenerateQRCode(string content, int pixelsPerModule = 20)
        {
            using (var qrGenerator = new QRCodeGenerator())
            {
                // ECC level Q lets a code still scan with roughly a quarter of it damaged.
                // pixelsPerModule scales every module, so the default of 20 draws each module as
                // 20×20 pixels.
                using (var qrCodeData = qrGenerator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q))
                using (var qrCode = new BitmapByteQRCode(qrCodeData))
                {
                    return qrCode.GetGraphic(pixelsPerModule);
                }
            }
        }

        /// <summary>
        /// 保存二维码图片
        /// </summary>
        /// <param name="qrCodeBytes">二维码图片字节数组</param>
        /// <param name="fileName">保存的文件名</param>
        /// <returns>保存后的文件路径</returns>
        public string SaveQRCode(byte[] qrCodeBytes, string fileName)
        {
            // The folder is relative to the process working directory. fileName is combined as
            // given, and an existing file with that name is overwritten.
            string folderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "qrcodes");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string filePath = Path.Combine(folderPath, fileName);
            File.WriteAllBytes(filePath, qrCodeBytes);
            return $"/qrcodes/{fileName}"; // 返回相对路径
        }
    }
}
