/*
 * A stand-in for a remaining-space LED board, for tests and local runs. Listens on 127.0.0.1 at
 * the port given on the command line (30000, the boards' default, when none is given) and prints
 * each text a frame asks it to show, until Ctrl+C.
 *
 *     dotnet run --project stubs/RemainLedBoard -- 30000
 */
using CarParking.Stubs.RemainLedBoard;

var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 30000;
using var board = new RemainLedBoardListener(port);
board.Shown += s => Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] wid={s.Wid} text=\"{s.Text}\" format=0x{s.Format:X} effect={s.Effect} speed={s.Speed} stay={s.Stay}");
board.Start();
Console.WriteLine($"Remaining-space LED board stand-in on 127.0.0.1:{board.Port} (Ctrl+C to stop)");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
