/*
 * Builds the ids of parking records. GetOrderId makes the order id of a new stay from the clock to
 * the millisecond, the lane id and a per-process sequence, so two reads in the same millisecond
 * still get different ids.
 */
using System;
using System.Threading;

namespace CarParking.Service.Helper
{
    public static class RecordHelper
    {
        private static int _sequence;

        /// <summary>
        /// 生成停车订单号：yyyyMMddHHmmssfff + 车道号(3位) + 序号(3位)
        /// </summary>
        public static string GetOrderId(int wayId)
        {
            var seq = (uint)Interlocked.Increment(ref _sequence) % 1000;
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + (wayId % 1000).ToString("D3") + seq.ToString("D3");
        }
    }
}
