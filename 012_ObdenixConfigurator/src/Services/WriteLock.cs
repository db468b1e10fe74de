using System;
using System.Threading;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Machine-wide exclusive write lock for configuration changes (a named global
/// mutex) combined with an in-process reentrancy guard. The atomic
/// Interlocked.Exchange avoids the classic TOCTOU check-then-set race.
/// </summary>
public static class WriteLock
{
    private const string MutexName = "Global\\ObdenixHubConfigWrite";

    /// <summary>Atomic reentrancy guard within this process (0 = free, 1 = held).</summary>
    private static int _heldInProcess;

    /// <summary>Returns a handle to release in a finally block, or null when another writer (or another part of this process) holds the lock.</summary>
    public static IDisposable? TryAcquire()
    {
        // Atomically claim the in-process guard first. Exchange returns the previous
        // value: 1 means another caller already holds it -> treat as not acquired.
        if (Interlocked.Exchange(ref _heldInProcess, 1) == 1)
            return null;

        // Opening the named mutex only gets a handle; ownership comes from WaitOne.
        var mutex = new Mutex(false, MutexName, out _);
        bool acquired;
        try
        {
            acquired = mutex.WaitOne(TimeSpan.FromSeconds(2));
        }
        catch (AbandonedMutexException)
        {
            // An abandoned mutex is owned by the caller after the exception, so the lock counts as
            // taken.
            acquired = true;
        }
        if (!acquired)
        {
            // The handle is disposed without ReleaseMutex because this thread never owned it.
            mutex.Dispose();
            // Release the in-process guard since we failed to take the mutex.
            Interlocked.Exchange(ref _heldInProcess, 0);
            return null;
        }
        return new Releaser(mutex);
    }

    private sealed class Releaser : IDisposable
    {
        private readonly Mutex _mutex;
        public Releaser(Mutex mutex) => _mutex = mutex;
        public void Dispose()
        {
            // ReleaseMutex throws when it is called from a thread other than the one that acquired
            // it; that is ignored so the handle and guard are still freed.
            try { _mutex.ReleaseMutex(); } catch { /* ignore */ }
            _mutex.Dispose();
            Interlocked.Exchange(ref _heldInProcess, 0);
        }
    }
}
