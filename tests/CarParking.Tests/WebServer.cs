/*
 * Starts the fee server (CarParking.Web) in a process of its own for a test, on 127.0.0.1 with a
 * free port and a new SQLite file, with every setting given on its command line (plus any the test
 * adds), and stops it on Dispose; Stop and Start take it down and bring it back on the same address
 * and database. Post sends a booth API call or a device report and returns the JSON reply.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;

namespace CarParking.Tests
{
    public sealed class WebServer : IDisposable
    {
        public const string CallbackToken = "test-callback-token";
        private readonly string[] _settings;
        private readonly int _port;
        private Process _process = null!;
        public readonly HttpClient Http = new();
        public string BaseUrl { get; }
        public string Dir { get; }
        public int MqttPort { get; private set; }

        /// <param name="settings">further command-line settings, e.g. "--MinClientVersion=9.0"</param>
        public WebServer(params string[] settings)
        {
            _settings = settings;
            var port = _port = FreePort();
            BaseUrl = $"http://127.0.0.1:{port}";
            Dir = Path.Combine(Path.GetTempPath(), "carparking-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            MqttPort = FreePort();
            Start();
        }

        /// <summary>Starts the server process (again) and waits until it listens.</summary>
        public void Start()
        {
            var port = _port;
            var dll = Path.Combine(AppContext.BaseDirectory, "CarParking.Web.dll");
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[]
            {
                dll, "--contentRoot", Dir, "--urls", BaseUrl,
                "--ConnectionStrings:Provider=Sqlite", $"--ConnectionStrings:DefaultConnection=Data Source={Path.Combine(Dir, "park.db")}",
                $"--DeviceCallback:Token={CallbackToken}", $"--PicFullPath={Path.Combine(Dir, "car")}", $"--Mqtt:Port={MqttPort}",
            }.Concat(_settings))
                start.ArgumentList.Add(arg);
            _process = Process.Start(start)!;
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using var tcp = new TcpClient();
                    tcp.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("fee server did not start");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public JsonElement Post(string path, object body)
        {
            var reply = Http.PostAsJsonAsync(BaseUrl + path, body).Result;
            return reply.Content.ReadFromJsonAsync<JsonElement>().Result;
        }

        /// <summary>Takes the server down, as a crash or a restart would, and waits until it has gone.</summary>
        public void Stop()
        {
            try
            {
                _process.Kill(true);
                _process.WaitForExit();
            }
            catch { }
            _process.Dispose();
        }

        public void Dispose()
        {
            Stop();
            Http.Dispose();
        }
    }
}
