/*
 * Counts nested disable requests: the trashcan is enabled only while the count is zero, and Enable
 * never takes the count below zero. Calling Disable twice and Enable once leaves it disabled.
 * BeginDisable pairs both calls with a using block.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    public class TrashcanInfo
    {
        private uint _disableCalls;

        public IDisposable BeginDisable()
        {
            this.Disable();

            return new DisposableAction(() => this.Enable());
        }

        public void Disable()
        {
            _disableCalls++;
        }

        public void Enable()
        {
            if (_disableCalls > 0)
            {
                _disableCalls--;
            }
        }

        public bool IsEnabled()
        {
            return _disableCalls == 0;
        }
    }
}
