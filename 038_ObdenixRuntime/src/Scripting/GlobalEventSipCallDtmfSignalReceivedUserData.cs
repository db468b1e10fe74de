/*
 * Exposes a received DTMF signal to scripts as a read-only integer, passed through unchanged from
 * the wrapped context. The constructor refreshes the member cache when it is not yet in use, keyed
 * by the class name.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{

    internal class GlobalEventSipCallDtmfSignalReceivedUserData : ComplexElementUserData<GlobalEventSipCallDtmfSignalReceivedContext>
    {
        [MoonSharpVisible(true)]
        public int Signal
        {
            get
            {
                return Value.Signal;
            }
        }

        public GlobalEventSipCallDtmfSignalReceivedUserData(int signal)
            : this(new GlobalEventSipCallDtmfSignalReceivedContext(signal))
        {
        }

        public GlobalEventSipCallDtmfSignalReceivedUserData(GlobalEventSipCallDtmfSignalReceivedContext value)
            : base(value)
        {
            if (CachedMembersUsed == false)
            {
                UpdateMemberCache();
            }
        }

        protected override string GetCacheKey()
        {
            return GetType().Name ?? "";
        }
    }

}
