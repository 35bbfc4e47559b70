/*
 * A stand-in for a lane camera's preview, for tests and local runs. Serves JPEG snapshots over
 * HTTP and JPEG frames over WebSocket on 127.0.0.1 at the port given on the command line (9999,
 * the HX preview default, when none is given), until Ctrl+C. Point the lane's camera IP at
 * 127.0.0.1 and the client's snapshot URL template or preview port at this port.
 *
 *     dotnet run --project stubs/CameraPreview -- 9999
 */
using CarParking.Stubs.CameraPreview;

var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 9999;
using var camera = new CameraPreviewServer(port);
camera.Start();
Console.WriteLine($"Camera preview stand-in on http://127.0.0.1:{port}/ and ws://127.0.0.1:{port}/ (Ctrl+C to stop)");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
