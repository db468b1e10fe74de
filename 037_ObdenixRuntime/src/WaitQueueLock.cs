/*
 * Lets one caller at a time hold a SemaphoreSlim(1, 1) while capping how many others may wait for
 * it. WaitAsync counts the caller under _sync and then waits; callers beyond WaitQueueLength get
 * WaitQueueFullException, and while BlockQueue is set every new caller gets
 * WaitQueueBlockedException. Each successful WaitAsync must be paired with one Release, which
 * lowers the count and frees the semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public class WaitQueueLock : IDisposable
    {
        /// <summary>
        /// Number of callers allowed to wait behind the current holder; it can change at any time
        /// and applies from the next WaitAsync.
        /// </summary>
        public int WaitQueueLength { get; set; }

        /// <summary>
        /// -1 means idle, 0 means one holder and nobody waiting, and each further caller adds one.
        /// </summary>
        public int CurrentWaiting { get; private set; }

        public bool BlockQueue { get; set; }

        private readonly SemaphoreSlim _semaphore;

        private readonly object _sync = new object();

        public WaitQueueLock(int maxWaiters)
        {
            if (maxWaiters < 0)
                throw new ArgumentOutOfRangeException(nameof(maxWaiters), "Waiting queue length cannot be negative.");

            _semaphore = new SemaphoreSlim(1, 1);
            BlockQueue = false;
            CurrentWaiting = -1;
            WaitQueueLength = maxWaiters;
        }

        public async Task WaitAsync()
        {
            // The block check comes before counting, so a rejected caller leaves CurrentWaiting
            // unchanged, and callers already waiting are not affected.
            if (BlockQueue)
                throw new WaitQueueBlockedException();

            // Check and increment run under one lock, so concurrent callers cannot overshoot the limit.
            bool admitted;
            lock (_sync)
            {
                // With maxWaiters 1, the first caller sees -1 < 1 and moves the count to 0, the
                // second sees 0 < 1 and moves it to 1, and the third sees 1 < 1 and gets
                // WaitQueueFullException.
                admitted = CurrentWaiting < WaitQueueLength;
                if (admitted)
                    CurrentWaiting++;
            }
            if (admitted)
            {
                await _semaphore.WaitAsync().ConfigureAwait(false);
            }

            else
            {
                throw new WaitQueueFullException();
            }
        }


        public void Release()
        {

            lock (_sync)
            {
                CurrentWaiting--;
                // The clamp keeps extra Release calls from pushing the count below the idle value.
                if (CurrentWaiting < -1)
                    CurrentWaiting = -1;
            }
            try
            {
                // Releasing a semaphore that is already free throws SemaphoreFullException, which
                // is swallowed so that an unmatched Release does nothing.
                _semaphore.Release();
            }
            catch (SemaphoreFullException)
            {
                // ignore.
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _semaphore.Dispose();
            }
        }

        #endregion


        
    }

    [Serializable]
    public class WaitQueueLockException : ApplicationException
    {
        public WaitQueueLockException() { }
        public WaitQueueLockException(string message) : base(message) { }
        public WaitQueueLockException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class WaitQueueFullException : WaitQueueLockException
    {
        public WaitQueueFullException() : base("Waiting queue is full.") { }
        public WaitQueueFullException(string message) : base("Waiting queue is full: " + message) { }
        /// <summary>
        /// This form passes the message unchanged, without the prefix the other two constructors
        /// add.
        /// </summary>
        public WaitQueueFullException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class WaitQueueBlockedException : WaitQueueLockException
    {
        public WaitQueueBlockedException() : base("Warning: waiting queue is blocked.") { }
        public WaitQueueBlockedException(string message) : base("Warning: waiting queue is blocked: " + message) { }
        public WaitQueueBlockedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
