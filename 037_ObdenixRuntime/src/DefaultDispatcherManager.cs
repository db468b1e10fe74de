/*
 * Runs delegates straight away on the calling thread, and the high-priority variants do the same
 * work as the plain ones. Only the async variant hands the action to a task.
 */
using System;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public class DefaultDispatcherManager : IDispatcherManager
    {
        public TResult Run<TResult>(Func<TResult> func)
        {
            // A null func throws ArgumentNullException, but both Action overloads below skip a
            // null action without error.
            return (func ?? throw new ArgumentNullException(nameof(func))).Invoke();
        }

        public TResult RunWithHighPriority<TResult>(Func<TResult> func)
        {
            return Run(func);
        }

        public void Run(Action action)
        {
            action?.Invoke();
        }

        public void RunWithHighPriority(Action action)
        {
            action?.Invoke();
        }

        public Task RunAsyncWithHighPriorityAsync(Action action)
        {
            // StartNew queues the action on the current task scheduler and returns at once, so
            // callers must await the task to see its exceptions.
            return Task.Factory.StartNew(() =>
            {
                action?.Invoke();
            });
        }
    }
}
