/*
 * Runs delegates through a dispatcher, at normal or high priority, either synchronously with a
 * returned result or as an awaitable task.
 */
using System;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IDispatcherManager
    {
        TResult Run<TResult>(Func<TResult> func);

        TResult RunWithHighPriority<TResult>(Func<TResult> func);

        void Run(System.Action action);

        void RunWithHighPriority(System.Action action);

        Task RunAsyncWithHighPriorityAsync(Action action);
    }
}
