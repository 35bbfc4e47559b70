/*
 * Defines the logging contract for services: one method per severity taking a title and message,
 * plus LogError overloads for call-site details or an exception.
 */
namespace CarParking.Comm.Logs
{
    public interface ILogServices
    {
        void LogFatal(string title, string message);

        void LogError(string title, string message);

        void LogWarring(string title, string message);

        void LogInfo(string title, string message);

        void LogDebug(string title, string message);

        void LogError(string message, string className, string methodName, object parameter);
        void LogError(string title, Exception ex);
    }
}
