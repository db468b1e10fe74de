using System;
using System.Threading;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Machine-wide single-instance lock (a named global mutex), so two configurators in different
/// sessions never edit the same installation at once.
/// </summary>
public sealed class SingleInstanceGuard : IDisposable
{
    private const string MutexName = "Global\\ObdenixHubConfigurator";
    private readonly Mutex _mutex;

    private SingleInstanceGuard(Mutex mutex) => _mutex = mutex;

    /// <summary>The guard, or null when another instance holds the lock.</summary>
    public static SingleInstanceGuard TryAcquire()
    {
        var mutex = new Mutex(false, MutexName, out _);
        bool acquired;
        try
        {
            acquired = mutex.WaitOne(TimeSpan.Zero);
        }
        catch (AbandonedMutexException)
        {
            // The previous holder died; the lock is ours now.
            acquired = true;
        }
        if (acquired) return new SingleInstanceGuard(mutex);
        mutex.Dispose();
        return null;
    }

    public void Dispose()
    {
        try { _mutex.ReleaseMutex(); } catch { /* released already or by another thread */ }
        _mutex.Dispose();
    }
}
