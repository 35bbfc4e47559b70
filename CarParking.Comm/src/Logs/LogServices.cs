/*
 * Writes the ILogServices levels to one log file a day (logs/log-yyyyMMdd.txt beside the program)
 * through Serilog. The file logger is built once per process and shared by every instance, so
 * callers may create a LogServices wherever they need one.
 */
using Serilog;

namespace CarParking.Comm.Logs
{
    public class LogServices : ILogServices
    {
        private static readonly Lazy<ILogger> _logger = new(() => new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "log-.txt"),
                rollingInterval: RollingInterval.Day, shared: true)
            .CreateLogger());

        public void LogFatal(string title, string message) => _logger.Value.Fatal("{Title} {Message}", title, message);

        public void LogError(string title, string message) => _logger.Value.Error("{Title} {Message}", title, message);

        public void LogWarring(string title, string message) => _logger.Value.Warning("{Title} {Message}", title, message);

        public void LogInfo(string title, string message) => _logger.Value.Information("{Title} {Message}", title, message);

        public void LogDebug(string title, string message) => _logger.Value.Debug("{Title} {Message}", title, message);

        public void LogError(string message, string className, string methodName, object parameter) =>
            _logger.Value.Error("{ClassName}.{MethodName} {Message} {@Parameter}", className, methodName, message, parameter);

        public void LogError(string title, Exception ex) => _logger.Value.Error(ex, "{Title}", title);
    }
}
