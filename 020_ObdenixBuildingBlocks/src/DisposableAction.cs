/*
 * Wraps an action so it runs when the object is disposed, letting callers pair setup and teardown
 * with a using block. A null action becomes a no-op.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    internal class DisposableAction : IDisposable
    {
        private readonly Action _action;

        public DisposableAction(Action action)
        {
            _action = action ?? (() => { });
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _action();
            }
        }
    }
}
