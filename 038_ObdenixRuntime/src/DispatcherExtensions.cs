using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Wraps Dispatcher.InvokeAsync so callers pick only the priority (Normal or Send) and optional
    /// cancellation; every overload rejects a null dispatcher or callback before anything is
    /// queued.
    /// </summary>
    internal static class DispatcherExtensions
    {
        #region Dispatcher Extension methods for executing methods without return value across threads.

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method to be executed.</param>
        public static DispatcherOperation RunAsync(this Dispatcher value, Action callback)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            // The returned DispatcherOperation completes when the callback has run, so awaiting it
            // also surfaces any exception the callback threw.
            return value.InvokeAsync(callback, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static DispatcherOperation RunAsync(this Dispatcher value, Action callback, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            // If the token is cancelled before the dispatcher reaches the operation, it is aborted
            // and never runs; once it has started, the token has no effect on it.
            return value.InvokeAsync(callback, DispatcherPriority.Normal, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The function to be executed.</param>
        public static DispatcherOperation<T> RunAsync<T>(this Dispatcher value, Func<T> callback)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The function to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static DispatcherOperation<T> RunAsync<T>(this Dispatcher value, Func<T> callback, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Normal, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        public static Task RunAsync(this Dispatcher value, Func<Task> callback)
        {
            // An async delegate is routed through InternalRunAsync because InvokeAsync would
            // otherwise complete at the delegate's first await rather than when its task finishes.
            return InternalRunAsync(value, callback, DispatcherPriority.Normal, CancellationToken.None);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static Task RunAsync(this Dispatcher value, Func<Task> callback, CancellationToken cancellationToken)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Normal, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        public static Task<T> RunAsync<T>(this Dispatcher value, Func<Task<T>> callback)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Normal, CancellationToken.None);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static Task<T> RunAsync<T>(this Dispatcher value, Func<Task<T>> callback, CancellationToken cancellationToken)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Normal, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method to be executed.</param>
        public static DispatcherOperation RunWithHighPriorityAsync(this Dispatcher value, Action callback)
        {
            // Send is the highest dispatcher priority, so this work runs ahead of queued input and
            // rendering; long callbacks here can make the UI stall.
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Send);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static DispatcherOperation RunWithHighPriorityAsync(this Dispatcher value, Action callback, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Send, cancellationToken);
        }

        
        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The function to be executed.</param>
        public static DispatcherOperation<T> RunWithHighPriorityAsync<T>(this Dispatcher value, Func<T> callback)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Send);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The function to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static DispatcherOperation<T> RunWithHighPriorityAsync<T>(this Dispatcher value, Func<T> callback, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            return value.InvokeAsync(callback, DispatcherPriority.Send, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        public static Task RunWithHighPriorityAsync(this Dispatcher value, Func<Task> callback)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Send, CancellationToken.None);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static Task RunWithHighPriorityAsync(this Dispatcher value, Func<Task> callback, CancellationToken cancellationToken)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Send, cancellationToken);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        public static Task<T> RunWithHighPriorityAsync<T>(this Dispatcher value, Func<Task<T>> callback)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Send, CancellationToken.None);
        }

        /// <summary>
        /// Executes the given <see cref="callback"/> on the UI thread asynchronously with priority.
        /// It uses Dispatcher.InvokeAsync with DispatcherPriority.Send.
        /// It will put this command in front of user input events and will be executed as soon as possible.
        /// </summary>
        /// <param name="value">The dispatcher to be used.</param>
        /// <param name="callback">The method as a task to be executed.</param>
        /// <param name="cancellationToken">The cancellationTokenSource to be used.</param>
        public static Task<T> RunWithHighPriorityAsync<T>(this Dispatcher value, Func<Task<T>> callback, CancellationToken cancellationToken)
        {
            return InternalRunAsync(value, callback, DispatcherPriority.Send, cancellationToken);
        }

        /// <summary>
        /// Returns a task that tracks the callback's own task: it completes when that task
        /// finishes, faults with its exception, or is cancelled by the token.
        /// </summary>
        private static Task InternalRunAsync(this Dispatcher value, Func<Task> callback, DispatcherPriority priority, CancellationToken cancellationToken)
        {
            // Null checks happen here, not in the public overloads, so a null argument still
            // throws synchronously before any task is created.
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            var tcs = new TaskCompletionSource();

            // CancellationToken.None can never be cancelled, so skipping registration for it
            // avoids a useless callback.
            if (cancellationToken != CancellationToken.None)
            {
                // The registration is disposed once the returned task completes. Cancelling only
                // completes the returned task early; the callback itself is not stopped and may
                // still run to the end.
                var registration = cancellationToken.Register(() => tcs.TrySetCanceled());
                _ = tcs.Task.ContinueWith(_ => registration.Dispose(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }

#pragma warning disable VSTHRD101
            // The async lambda is passed as an Action, so InvokeAsync treats it as async void.
            // Every outcome must therefore be caught inside and routed to tcs, or an exception
            // would escape onto the dispatcher.
            value.InvokeAsync(async () =>
#pragma warning restore VSTHRD101
            {
                try
                {
                    await callback();
                    // TrySet is used because cancellation may already have completed the task; a
                    // plain Set would throw in that race.
                    tcs.TrySetResult();
                }
                catch (Exception exception)
                {
                    // Exceptions thrown after cancellation are dropped silently, since the task is
                    // already in the cancelled state.
                    tcs.TrySetException(exception);
                }
            }, priority);

            // The DispatcherOperation itself is discarded; callers observe completion only through
            // this task.
            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as the non-generic version, carrying the callback's result through the
        /// completion source.
        /// </summary>
        private static Task<T> InternalRunAsync<T>(this Dispatcher value, Func<Task<T>> callback, DispatcherPriority priority, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(value);
            ArgumentNullException.ThrowIfNull(callback);

            var tcs = new TaskCompletionSource<T>();

            if (cancellationToken != CancellationToken.None)
            {
                var registration = cancellationToken.Register(() => tcs.TrySetCanceled());
                _ = tcs.Task.ContinueWith(_ => registration.Dispose(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }

#pragma warning disable VSTHRD101
            value.InvokeAsync(async () =>
#pragma warning restore VSTHRD101
            {
                try
                {
                    var result = await callback();
                    // A result produced after cancellation is discarded for the same reason as in
                    // the non-generic version.
                    tcs.TrySetResult(result);
                }
                catch (Exception exception)
                {
                    tcs.TrySetException(exception);
                }
            }, priority);

            return tcs.Task;
        }
        #endregion
    }
}
