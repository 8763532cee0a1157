// Stand-in for the host Outlook 2003: how its objects raise events to an add-in, and the lock they share.
using System;
using System.Reflection;

namespace OutlookHost
{
    /// <summary>
    /// Raises the events of the stand-in's objects as COM connection points do: every handler is
    /// called on its own, and an exception thrown by one stops at the event source (it is written
    /// to standard error) so the other handlers and the caller go on.
    /// </summary>
    internal static class HostEvents
    {
        /// <summary>
        /// One lock for all collections of the stand-in. The add-in reads them from timer threads
        /// too; events are never raised while it is held.
        /// </summary>
        internal static readonly object Sync = new object();

        /// <summary>
        /// Calls each handler of <paramref name="handlers"/> with <paramref name="args"/>. Ref
        /// parameters are written back into the array, so a caller reads a Cancel flag from it.
        /// </summary>
        internal static object[] Raise(Delegate handlers, params object[] args)
        {
            if (handlers != null)
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Report(handler, ex.InnerException ?? ex);
                    }
                    catch (System.Exception ex)
                    {
                        Report(handler, ex);
                    }
                }
            }
            return args;
        }

        /// <summary>
        /// True for an optional COM argument that was left out (Type.Missing or null).
        /// </summary>
        internal static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }

        private static void Report(Delegate handler, System.Exception ex)
        {
            Console.Error.WriteLine("outlook: event handler {0}.{1} threw {2}",
                handler.Method.DeclaringType, handler.Method.Name, ex);
        }
    }
}
