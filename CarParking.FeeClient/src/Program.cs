/*
 * Starts the booth client: Avalonia picks the platform's windowing back end and runs App under the
 * classic desktop lifetime, which shows the login window and ends the process when the last window
 * closes.
 */
using Avalonia;

namespace CarParking.FeeClient;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    /// <summary>Also used by the Avalonia designer and previewer.</summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
