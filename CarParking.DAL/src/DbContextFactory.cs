/*
 * Keeps one ParkContext per asynchronous flow. CallContext holds named values in AsyncLocal slots,
 * and GetContext returns the context stored under "context" or creates and stores a new one.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Threading;


namespace CarParking.DAL
{
    public static class CallContext
    {
        private static ConcurrentDictionary<string, AsyncLocal<object>> state
            = new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static void SetData(string name, object data) =>
            state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        public static object GetData(string name) =>
            state.TryGetValue(name, out AsyncLocal<object> data) ? data.Value : null;

    }

    public class DbContextFactory
    {
        public static ParkContext GetContext()
        {
            ParkContext.EnsureInitialized();
            // A value set in an awaited child flow does not flow back to its caller, so a context
            // created there stays unseen by the parent, which then makes its own.
            var obj = CallContext.GetData("context") as ParkContext;
            if (obj == null)
            {
                obj = new ParkContext();
                CallContext.SetData("context", obj);
            }
            return obj;
        }

    }
}
