/*
 * Keeps the most recent vehicle passages per lane in memory, shared process-wide through a static
 * dictionary keyed by lane id. Each lane owns a queue capped at MaxRecords. Writers and readers
 * lock that queue, and readers get a snapshot copy.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace CarParking.Service.Service.Device
{
    public class WayRecordHelper
    {
        private static readonly ConcurrentDictionary<int, FixedSizeQueue<Model.WayCarRecordModel>> _dictionary = new();
        public const int MaxRecords = 100;

        /// <summary>
        /// 添加记录（超限自动覆盖最早数据）
        /// </summary>
        public static void Add(int wayId, Device.Model.WayCarRecordModel activity)
        {
            // The 101st record for a lane drops the oldest, leaving 100.
            var queue = _dictionary.GetOrAdd(wayId, _ => new FixedSizeQueue<Model.WayCarRecordModel>(MaxRecords));

            lock (queue)
            {
                queue.Enqueue(activity);
            }
        }

        /// <summary>
        /// 获取指定事项的所有记录（按时间升序）
        /// </summary>
        public static IEnumerable<Model.WayCarRecordModel> GetItem(int wayId)
        {
            if (_dictionary.TryGetValue(wayId, out var queue))
            {
                lock (queue)
                {
                    return queue.ToArray(); // 转换为数组保证线程安全
                }
            }
            return Enumerable.Empty<Model.WayCarRecordModel>();
        }

    }

    /// <summary>
    /// 固定长度队列（自动覆盖旧数据）
    /// </summary>
    public class FixedSizeQueue<T> : Queue<T>
    {
        private readonly int _maxSize;

        public FixedSizeQueue(int maxSize)
        {
            _maxSize = maxSize;
        }

        /// <summary>
        /// This hides Queue.Enqueue rather than overriding it, so the cap holds only when the call
        /// goes through a FixedSizeQueue reference.
        /// </summary>
        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (base.Count > _maxSize)
            {
                base.Dequeue(); // 移除最早数据
            }
        }
    }
}
