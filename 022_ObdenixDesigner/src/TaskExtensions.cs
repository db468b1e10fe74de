using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="Task"/>.
/// </summary>
internal static class TaskExtensions
{
    /// <summary>
    /// Waits for the task, and if the <see cref="Task"/> has faulted, rethrows the first exception
    /// </summary>
    /// <param name="task"></param>
    public static void WaitAndUnwrapException(this Task task)
    {
        // GetResult rethrows the original exception, not an AggregateException, and it blocks the
        // calling thread until the task completes.
        task
            .GetOrThrowIfNull(nameof(task))
            .GetAwaiter()
            .GetResult();
    }

    /// <summary>
    /// Waits for the task, and if the <see cref="Task"/> has faulted, rethrows the first exception
    /// </summary>
    /// <param name="task"></param>
    /// <param name="cancellationToken"></param>
    public static void WaitAndUnwrapException(this Task task, CancellationToken cancellationToken)
    {
        task.ThrowIfNull(nameof(task));

        try
        {
            // Canceling the token throws OperationCanceledException directly, and the task itself
            // keeps running.
            task.Wait(cancellationToken);
        }
        catch (System.AggregateException ex)
        {
            // Only the first inner exception is rethrown. Any others inside the AggregateException
            // are dropped.
            throw ExceptionHelper.PrepareForRethrow(ex.InnerException);
        }
    }

    /// <summary>
    /// Waits for the task, and if the <see cref="Task"/> has faulted, rethrows the first exception.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="task"></param>
    /// <returns></returns>
    public static TResult WaitAndUnwrapException<TResult>(this Task<TResult> task)
    {
        return task
            .GetOrThrowIfNull(nameof(task))
            .GetAwaiter()
            .GetResult();
    }

    /// <summary>
    /// Waits for the task, and if the <see cref="Task"/> has faulted, rethrows the first exception.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="task"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static TResult WaitAndUnwrapException<TResult>(this Task<TResult> task, CancellationToken cancellationToken)
    {
        task.ThrowIfNull(nameof(task));

        try
        {
            task.Wait(cancellationToken);
            // Result cannot block here, because Wait has already returned.
            return task.Result;
        }
        catch (System.AggregateException ex)
        {
            throw ExceptionHelper.PrepareForRethrow(ex.InnerException);
        }
    }

    /// <summary>
    /// Waits for the task without throwing an exception that is wrapped into a <see cref="System.AggregateException"/>.
    /// </summary>
    /// <param name="task"></param>
    public static void WaitWithoutException(this Task task)
    {
        task.ThrowIfNull(nameof(task));

        try
        {
            // Faults and cancellation of the task are swallowed. The caller has to check the
            // task's state to learn how it ended.
            task.Wait();
        }
        catch (System.AggregateException)
        {
            //NOP
        }
    }

    /// <summary>
    /// Waits for the task without throwing an exception that is wrapped into a <see cref="System.AggregateException"/>.
    /// </summary>
    /// <param name="task"></param>
    /// <param name="cancellationToken"></param>
    public static void WaitWithoutException(this Task task, CancellationToken cancellationToken)
    {
        task.ThrowIfNull(nameof(task));

        try
        {
            task.Wait(cancellationToken);
        }
        catch (System.AggregateException)
        {
            // A fault in the task is swallowed, but if the token was canceled in the meantime,
            // OperationCanceledException is thrown.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
