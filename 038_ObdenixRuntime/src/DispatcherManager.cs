/*
 * Runs delegates on the WPF application's dispatcher thread. Each public method picks a priority,
 * Normal or Send, and passes the delegate to a private Run or RunAsync. These call it inline when
 * there is no current Application or Dispatcher, or when the caller already owns the dispatcher
 * thread; otherwise they marshal it over with Invoke or InvokeAsync. The synchronous forms block
 * the caller until the delegate has finished.
 */
using System.Windows;
using System.Windows.Threading;

namespace Obdenix.Runtime;

internal class DispatcherManager : IDispatcherManager
{
    public TResult? Run<TResult>(Func<TResult?> func)
    {
        return Run(DispatcherPriority.Normal, func);
    }

    public TResult? RunWithHighPriority<TResult>(Func<TResult?> action)
    {
        return Run(DispatcherPriority.Send, action);
    }

    private static TResult? Run<TResult>(DispatcherPriority priority, Func<TResult?> action)
    {
        action.ThrowIfNull(nameof(action));
        // Checking CheckAccess first avoids a synchronous Invoke from the UI thread onto itself;
        // with no Application the delegate just runs on whatever thread called.
        if (Application.Current == null || Application.Current.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
        {
            return action();
        }
        else
        {
            // Send is the highest DispatcherPriority, so high-priority calls run ahead of other
            // queued work.
            return Application.Current.Dispatcher.Invoke(action.Invoke, priority);
        }
    }

    public void Run(Action action)
    {
        Run(DispatcherPriority.Normal, action);
    }

    public void RunWithHighPriority(Action action)
    {
        Run(DispatcherPriority.Send, action);
    }

    public Task RunAsyncWithHighPriorityAsync(Action action)
    {
        return RunAsync(DispatcherPriority.Send, action);
    }

    private static void Run(DispatcherPriority priority, Action action)
    {
        action.ThrowIfNull(nameof(action));

        if (Application.Current == null || Application.Current.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            try
            {
                // Invoke blocks until the action has run on the dispatcher thread and rethrows any
                // exception it raises.
                Application.Current.Dispatcher.Invoke(action.Invoke, priority);
            }
            catch (InvalidOperationException ioe)
            {
                // ado data reader entlädt dispatcher queue, deshalb wird async aufgerufen
                if (ioe.Message == "Cannot perform this operation while dispatcher processing is suspended.")
                {
                    // In this case the action is only queued, so Run returns before it executes
                    // and any exception it throws never reaches the caller; any other
                    // InvalidOperationException message is rethrown.
                    _ = Application.Current.Dispatcher.BeginInvoke(action.Invoke, priority);
                }
                else
                {
                    throw;
                }
            }
        }
    }

    private static Task RunAsync(DispatcherPriority priority, Action action)
    {
        if (Application.Current == null || Application.Current.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
        {
            // Here the action runs inline as the synchronous Run does; an exception it throws is
            // carried by the returned task.
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
        else
        {
            // The returned task completes once the dispatcher has run the action and faults with
            // its exception if it throws.
            return Application.Current.Dispatcher.InvokeAsync(action.Invoke, priority).Task;
        }
    }
}
