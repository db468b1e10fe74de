using System.Collections.Concurrent;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// The dispatcher of the web runtime: the dispatched work runs one item at a time on one worker thread, in the
/// order it was dispatched. Work dispatched from the worker thread itself runs inline.
/// </summary>
internal sealed class SerializingDispatcherManager : IDispatcherManager, IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public SerializingDispatcherManager()
    {
        _thread = new Thread(() =>
        {
            foreach (var work in _queue.GetConsumingEnumerable())
                work();
        }) { IsBackground = true, Name = "Web runtime dispatcher" };
        _thread.Start();
    }

    public TResult Run<TResult>(Func<TResult> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        if (Thread.CurrentThread == _thread)
            return func();

        var completion = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(() =>
        {
            try { completion.SetResult(func()); }
            catch (Exception ex) { completion.SetException(ex); }
        });
        return completion.Task.GetAwaiter().GetResult();
    }

    public TResult RunWithHighPriority<TResult>(Func<TResult> func) => Run(func);

    public void Run(Action action)
    {
        if (action != null)
            Run(() => { action(); return true; });
    }

    public void RunWithHighPriority(Action action) => Run(action);

    public Task RunAsyncWithHighPriorityAsync(Action action)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(() =>
        {
            try { action?.Invoke(); completion.SetResult(); }
            catch (Exception ex) { completion.SetException(ex); }
        });
        return completion.Task;
    }

    public void Dispose() => _queue.CompleteAdding();
}
