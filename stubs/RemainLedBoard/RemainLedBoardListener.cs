/*
 * A stand-in for a remaining-space LED board, for tests and local runs: a TCP listener on
 * 127.0.0.1 that takes the "send text" frames WsLedTcpClient sends (0xAA 0xA5 start, length
 * word, addresses, command 0x0310, window id, format, effect, GBK text, complemented CRC-CCITT,
 * 0x5A 0x55 end), checks each one, records what a good frame showed, and answers with the
 * 18-byte acknowledgement the client reads: result 0 for a good frame, 1 for a bad one. One frame
 * is read per connection, as the client sends one per connection.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CarParking.Stubs.RemainLedBoard
{
    /// <summary>
    /// What one good frame asked the board to show.
    /// </summary>
    public sealed record ShownText(int Wid, string Text, uint Format, int Effect, int Speed, int Stay);

    public sealed class RemainLedBoardListener : IDisposable
    {
        private const ushort CrcResidue = 0xF0B8;
        private const int MaxFrame = 1280;

        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _cts = new();
        private Task? _loop;

        /// <summary>
        /// Every good frame in arrival order.
        /// </summary>
        public ConcurrentQueue<ShownText> Received { get; } = new();

        /// <summary>
        /// Frames refused, with the reason, in arrival order.
        /// </summary>
        public ConcurrentQueue<string> Rejected { get; } = new();

        /// <summary>
        /// Raised after each good frame has been recorded and acknowledged.
        /// </summary>
        public event Action<ShownText>? Shown;

        /// <summary>
        /// Port 0 takes a free port; Port tells which once Start has run.
        /// </summary>
        public RemainLedBoardListener(int port = 0)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_cts.Token);
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                    timeout.CancelAfter(TimeSpan.FromSeconds(10));
                    var head = new byte[4];
                    await stream.ReadExactlyAsync(head, timeout.Token);
                    int total = ((head[2] | (head[3] << 8)) & 0x07FF) + 8;
                    if (head[0] != 0xAA || head[1] != 0xA5 || total < 48 || total > MaxFrame)
                    {
                        Rejected.Enqueue("bad start or length");
                        return;
                    }
                    var frame = new byte[total];
                    Buffer.BlockCopy(head, 0, frame, 0, 4);
                    await stream.ReadExactlyAsync(frame.AsMemory(4), timeout.Token);

                    var (shown, reason) = Check(frame);
                    if (shown == null)
                        Rejected.Enqueue(reason);
                    else
                        Received.Enqueue(shown);
                    var ack = BuildAck(frame, shown == null ? (ushort)1 : (ushort)0);
                    await stream.WriteAsync(ack, timeout.Token);
                    if (shown != null)
                        Shown?.Invoke(shown);
                }
                catch (Exception ex)
                {
                    Rejected.Enqueue(ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Checks end marker, CRC, command and text length, then reads the shown values.
        /// </summary>
        public static (ShownText? shown, string reason) Check(byte[] f)
        {
            int n = f.Length;
            if (f[n - 2] != 0x5A || f[n - 1] != 0x55)
                return (null, "bad end marker");
            if ((f[3] & 0x08) == 0)
                return (null, "no CRC flag");
            if (Crc(f, 2, n - 4) != CrcResidue)
                return (null, "bad CRC");
            if (f[10] != 0x10 || f[11] != 0x03)
                return (null, $"unknown command {f[10]:X2}{f[11]:X2}");
            int textLen = f[42] | (f[43] << 8);
            if (44 + textLen + 4 != n)
                return (null, "text length does not match the frame");
            var text = Encoding.GetEncoding("GBK").GetString(f, 44, textLen);
            var shown = new ShownText(
                Wid: f[12] | (f[13] << 8),
                Text: text,
                Format: (uint)(f[20] | (f[21] << 8) | (f[22] << 16) | (f[23] << 24)),
                Effect: f[24] | (f[25] << 8),
                Speed: f[26] | (f[27] << 8),
                Stay: f[28] | (f[29] << 8));
            return (shown, "");
        }

        /// <summary>
        /// 18 bytes: start, length 10 with the CRC flag, the request's source and destination
        /// swapped, its id and command, the result, the complemented CRC, end.
        /// </summary>
        public static byte[] BuildAck(byte[] request, ushort result)
        {
            var a = new byte[18];
            a[0] = 0xAA; a[1] = 0xA5;
            ushort info = 10 | 0x0800;
            a[2] = (byte)(info & 0xFF); a[3] = (byte)(info >> 8);
            a[4] = request[6]; a[5] = request[7];
            a[6] = request[4]; a[7] = request[5];
            a[8] = request[8]; a[9] = request[9];
            a[10] = request[10]; a[11] = request[11];
            a[12] = (byte)(result & 0xFF); a[13] = (byte)(result >> 8);
            var crc = (ushort)~Crc(a, 2, 12);
            a[14] = (byte)(crc & 0xFF); a[15] = (byte)(crc >> 8);
            a[16] = 0x5A; a[17] = 0x55;
            return a;
        }

        /// <summary>
        /// CRC-CCITT, reflected (0x8408), start 0xFFFF. Run over a block and its complemented CRC
        /// it gives 0xF0B8 when the block is intact.
        /// </summary>
        private static ushort Crc(byte[] data, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[offset + i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
            try { _loop?.Wait(1000); } catch { }
            _cts.Dispose();
        }
    }
}
