using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Common.Core.ThreadHandling
{
    /// <summary>
    /// A lock that can be awaited: LockAsync waits for the lock and returns a handle whose Dispose
    /// releases it.
    /// </summary>
    public sealed class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new Releaser(this);
        }

        /// <summary>Releases the lock when it is held; does nothing otherwise.</summary>
        public void Release()
        {
            if (_semaphore.CurrentCount == 0)
            {
                _semaphore.Release();
            }
        }

        private sealed class Releaser : IDisposable
        {
            private AsyncLock _owner;

            public Releaser(AsyncLock owner) => _owner = owner;

            public void Dispose() => Interlocked.Exchange(ref _owner, null)?.Release();
        }
    }
}
