using System;
using System.Windows;
using System.Windows.Threading;

namespace Horizon.Common.MVVM
{
    /// <summary>
    /// Defines the safetynet methods of the class <see cref="DispatcherObject" />.
    /// </summary>
    public static class SafeDispatcher
    {
        /// <summary>
        /// The source's dispatcher wins over the application's, so work goes to the thread that
        /// owns the object even when that is not the main UI thread. Without a source it falls
        /// back to the application's, then the calling thread's.
        /// </summary>
        public static Dispatcher GetDispatcher(this DispatcherObject source)
        {
            if (source?.Dispatcher != null)
            {
                return source.Dispatcher;
            }

            if (Application.Current != null)
            {
                return Application.Current.Dispatcher;
            }

            // CurrentDispatcher creates one for this thread if needed, so CheckAccess is then true
            // and work runs inline.
            return Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// The safe invoke method on dispatcher. If the invoker doesn't has access, will invoke with dispatcher. Otherwise invoke directly.
        /// </summary>
        public static object SafeInvoke<T>(this DispatcherObject source, Func<T> func)
        {
            Dispatcher dispatcher = GetDispatcher(source);
            if (!dispatcher.CheckAccess())
            {
                // Blocks the caller until the UI thread has run func. The result comes back as
                // object.
                return dispatcher.Invoke(DispatcherPriority.Normal, func);
            }
            return func();
        }

        /// <summary>
        /// The safe invoke method on dispatcher.
        /// </summary>
        public static void SafeInvoke(this DispatcherObject source, Action action)
        {
            Dispatcher dispatcher = GetDispatcher(source);
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(DispatcherPriority.Normal, action);
                return;
            }
            action();
        }

        /// <summary>
        /// The safe invoke method on dispatcher.
        /// </summary>
        public static void SafeBeginInvoke(this DispatcherObject source, Action action)
        {
            Dispatcher dispatcher = GetDispatcher(source);
            // Always queued, even on the UI thread, and returns before action runs.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
