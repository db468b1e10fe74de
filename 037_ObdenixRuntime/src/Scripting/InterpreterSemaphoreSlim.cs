/*
 * Extends SemaphoreSlim with a count of callers that entered WaitAsync and have not yet released.
 * The manager reads this count to pick the least busy interpreter. The count includes the current
 * holder: one holder and two waiters read 3, and a free semaphore reads 0.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Scripting;

public class InterpreterSemaphoreSlim : SemaphoreSlim
{
    private int _waitingCount;
    public int WaitingCount
    {
        get
        {
            return _waitingCount;
        }
    }

    private readonly object _locker = new object();

    public InterpreterSemaphoreSlim(int initialCount, int maxCount) : base(initialCount, maxCount)
    {
    }

    /// <summary>
    /// The count is decreased here on timeout or when the wait throws; after a successful wait Release decreases it.
    /// </summary>
    public async Task<bool> WaitAsync(int millisecondsTimeout, CancellationToken cancellationToken = default)
    {
        Interlocked.Increment(ref _waitingCount);

        bool result;
        try
        {
            result = await base.WaitAsync(millisecondsTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Interlocked.Decrement(ref _waitingCount);
            throw;
        }

        if (!result)
        {
            Interlocked.Decrement(ref _waitingCount);
        }

        return result;
    }

    /// <summary>
    /// These members hide the base ones rather than override them, so calls through a plain
    /// SemaphoreSlim reference, and other Wait overloads, leave the count unchanged.
    /// </summary>
    public new Task WaitAsync()
    {
        Interlocked.Increment(ref _waitingCount);
        return base.WaitAsync();
    }

    public new void Release()
    {
        Interlocked.Decrement(ref _waitingCount);
        base.Release();
    }
}
