/*
 * Runs a caller-supplied action on disposal, so a using block can undo something on exit; a null
 * action becomes a no-op.
 */
using System;

namespace Obdenix.Common.Core
{
    public class DisposableAction : IDisposable
    {
        private readonly Action _action;

        public DisposableAction(Action action)
        {
            _action = action ?? new Action(() => { });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// There is no disposed flag, so the action runs again on each Dispose call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _action();
            }
        }
    }
}
