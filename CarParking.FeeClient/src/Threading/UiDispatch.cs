/*
 * Runs a piece of work on the Avalonia UI thread. Device and camera events arrive on pool threads
 * and change lane objects the windows are bound to, so those changes are posted here: at once when
 * the caller is already on the UI thread, queued otherwise.
 */
using Avalonia.Threading;

namespace CarParking.FeeClient.Threading;

public static class UiDispatch
{
    public static void Post(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }
}
