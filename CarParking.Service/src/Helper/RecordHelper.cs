/*
 * Builds the ids of parking records. GetOrderId makes the order id of a new stay from the clock to
 * the millisecond, the lane id and a per-process sequence, so two reads in the same millisecond
 * still get different ids. GetImageName names a capture file the same way; the name has no folder
 * part, so a camera writes it straight into the picture folder.
 */
using System;
using System.Threading;

namespace CarParking.Service.Helper
{
    public static class RecordHelper
    {
        private static int _sequence;
        private static int _imageSequence;

        /// <summary>
        /// 生成停车订单号：yyyyMMddHHmmssfff + 车道号(3位) + 序号(3位)
        /// </summary>
        public static string GetOrderId(int wayId)
        {
            var seq = (uint)Interlocked.Increment(ref _sequence) % 1000;
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + (wayId % 1000).ToString("D3") + seq.ToString("D3");
        }

        /// <summary>
        /// 生成抓拍图片文件名：yyyyMMddHHmmssfff_车道号_序号 + 扩展名，如 20250101083000123_2_007.jpg
        /// </summary>
        public static string GetImageName(int wayId, string ext)
        {
            var seq = (uint)Interlocked.Increment(ref _imageSequence) % 1000;
            if (string.IsNullOrEmpty(ext))
                ext = ".jpg";
            else if (!ext.StartsWith("."))
                ext = "." + ext;
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + wayId + "_" + seq.ToString("D3") + ext;
        }
    }
}
