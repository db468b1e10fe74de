using System;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Runs work through the dispatcher manager when one exists, else directly on the calling
    /// thread.
    /// </summary>
    public static class DispatcherHelper
    {
        #region methodes

        /// <summary>
        ///   Execute the code from the function with the highest priority in the Dispatcher queue.
        /// </summary>
        /// <param name="func"> The code witch shouzld execute. </param>
        /// <typeparam name="TResult"> The type </typeparam>
        public static TResult Run<TResult>(Func<TResult> func)
        {
            // The false argument appears to allow a missing dispatcher manager, which the fallback
            // below handles.
            RuntimeApplication.Current.CheckAccess(false, RA.DispatcherManager);
            if (RuntimeApplication.Current.DispatcherManager == null)
            {
                //Fallback ohne Threading
                return (func ?? throw new ArgumentNullException(nameof(func))).Invoke();
            }
            return RuntimeApplication.Current.DispatcherManager.Run(func);
        }

        public static TResult RunWithHighPriority<TResult>(Func<TResult> func)
        {
            RuntimeApplication.Current.CheckAccess(false, RA.DispatcherManager);
            if (RuntimeApplication.Current.DispatcherManager == null)
            {
                //Fallback ohne Threading
                return (func ?? throw new ArgumentNullException(nameof(func))).Invoke();
            }
            return RuntimeApplication.Current.DispatcherManager.RunWithHighPriority(func);
        }

        /// <summary>
        ///   Execute the code with the highest priority int the Dispatcher queue.
        /// </summary>
        /// <param name="action"> The code witch should execute. </param>
        public static void Run(Action action)
        {
            RuntimeApplication.Current.CheckAccess(false, RA.DispatcherManager);
            if (RuntimeApplication.Current.DispatcherManager == null)
            {
                //Fallback ohne Threading
                action?.Invoke();
            }
            else
            {
                RuntimeApplication.Current.DispatcherManager.Run(action);
            }
        }

        public static void RunWithHighPriority(Action action)
        {
            RuntimeApplication.Current.CheckAccess(false, RA.DispatcherManager);
            if (RuntimeApplication.Current.DispatcherManager == null)
            {
                //Fallback ohne Threading
                action?.Invoke();
            }
            else
            {
                RuntimeApplication.Current.DispatcherManager.RunWithHighPriority(action);
            }
        }

        public static Task RunAsyncWithHighPriorityAsync(Action action)
        {
            RuntimeApplication.Current.CheckAccess(false, RA.DispatcherManager);
            if (RuntimeApplication.Current.DispatcherManager == null)
            {
                //Fallback ohne Threading
                return Task.Factory.StartNew(() => { action?.Invoke(); });
            }
            return RuntimeApplication.Current.DispatcherManager.RunAsyncWithHighPriorityAsync(action);
        }

        #endregion
    }
}
