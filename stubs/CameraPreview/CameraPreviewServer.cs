/*
 * A stand-in for a lane camera's preview, for tests and local runs. On 127.0.0.1 at its port it
 * answers any HTTP GET with a JPEG snapshot (the QY and XLT snapshot URL templates) and a
 * WebSocket connection with a JPEG frame every FrameIntervalMs (the HX preview). Each frame is
 * drawn when it is sent, with the port, a frame number and the time on it.
 */
using System.Net;
using System.Net.WebSockets;
using SkiaSharp;

namespace CarParking.Stubs.CameraPreview
{
    public sealed class CameraPreviewServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly CancellationTokenSource _stop = new();
        private int _frames;

        public int Port { get; }
        public int FrameIntervalMs { get; set; } = 200;

        /// <summary>Snapshots served and WebSocket frames sent so far.</summary>
        public int Frames => _frames;

        public CameraPreviewServer(int port)
        {
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(AcceptLoopAsync);
        }

        private async Task AcceptLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() => ServeAsync(ctx));
            }
        }

        private async Task ServeAsync(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.IsWebSocketRequest)
                {
                    var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
                    while (ws.State == WebSocketState.Open && !_stop.IsCancellationRequested)
                    {
                        await ws.SendAsync(Frame(), WebSocketMessageType.Binary, true, _stop.Token);
                        await Task.Delay(FrameIntervalMs, _stop.Token);
                    }
                    return;
                }
                var jpeg = Frame();
                ctx.Response.ContentType = "image/jpeg";
                ctx.Response.ContentLength64 = jpeg.Length;
                await ctx.Response.OutputStream.WriteAsync(jpeg);
                ctx.Response.Close();
            }
            catch
            {
                // 客户端断开
            }
        }

        /// <summary>Draws one 640x360 frame and encodes it as JPEG.</summary>
        public byte[] Frame()
        {
            var n = Interlocked.Increment(ref _frames);
            using var surface = SKSurface.Create(new SKImageInfo(640, 360));
            var canvas = surface.Canvas;
            canvas.Clear(new SKColor(40, 60, 80));
            using var paint = new SKPaint { Color = SKColors.White, TextSize = 32, IsAntialias = true };
            canvas.DrawText($"CAM 127.0.0.1:{Port}", 30, 80, paint);
            canvas.DrawText($"#{n}  {DateTime.Now:HH:mm:ss.fff}", 30, 140, paint);
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);
            return data.ToArray();
        }

        public void Dispose()
        {
            _stop.Cancel();
            try { _listener.Stop(); } catch { }
            _listener.Close();
        }
    }
}
