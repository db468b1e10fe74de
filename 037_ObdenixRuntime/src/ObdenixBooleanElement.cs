/*
 * Holds a boolean value that can be written in two ways: by applying the scalar instructions of an
 * instruction set whose source name matches this element, or by internal code through SetAsync.
 * Both paths take the same one-slot semaphore, so writes never overlap. Dispose frees that
 * semaphore.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class ObdenixBooleanElement : BooleanElement, IDisposable, IObdenixApiWriteableScalarElement
    {
        /// <summary>
        /// With an initial and maximum count of 1, the semaphore works as an async mutex that lets
        /// one writer in at a time.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock = new(1, 1);
        private bool _disposed;

        public async Task ExecuteInstructionSetAsync(ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
        {
            // The token only cancels the wait. Once the lock is held, the whole set is processed.
            await _asyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Every matching instruction is applied in order, so the last one wins. For
                // example, "true" followed by "false" leaves false.
                foreach (var instruction in instructionSet.ScalarInstructions)
                {
                    if (instruction.DataSourceName.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The conversion runs before the opcode check, so bad data throws even
                        // when the opcode is unsupported. The finally block still releases the
                        // lock, and values set earlier stay set.
                        var convertedValue = Convert.ToBoolean(instruction.Data, CultureInfo.InvariantCulture);

                        if (instruction.OpCode == 0)
                        {
                            SetInternal(convertedValue);
                        }
                        else
                        {
                            // Any opcode other than 0 stops the rest of the set.
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            finally
            {
                _asyncLock.Release();
            }
        }

        internal async Task SetAsync(bool value)
        {
            await _asyncLock.WaitAsync().ConfigureAwait(false);
            try
            {
                SetInternal(value);
            }
            finally
            {
                _asyncLock.Release();
            }
        }

        private void SetInternal(bool value)
        {
            SetValue(value);
        }

        /// <summary>
        /// The copy gets its own semaphore, so it shares no lock with this element.
        /// </summary>
        public override DataElement Copy()
        {
            return new ObdenixBooleanElement
            {
                Name = Name,
                Value = Value
            };
        }

        public static ObdenixBooleanElement FromXml(XElement element)
        {
            return FromXml(new ObdenixBooleanElement(), element, "ObdenixBoolean");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (_disposed)
                return;

            if (disposing)
            {
                _asyncLock.Dispose();
            }

            _disposed = true;
        }
    }
}
