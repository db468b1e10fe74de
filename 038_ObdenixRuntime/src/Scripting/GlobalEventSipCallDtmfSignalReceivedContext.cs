/*
 * Holds the integer signal of a received DTMF event, set once at construction.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class GlobalEventSipCallDtmfSignalReceivedContext
    {
        public int Signal { get; }

        public GlobalEventSipCallDtmfSignalReceivedContext(int signal)
        {
            Signal = signal;
        }
    }
}
