/*
 * Presents an incoming SIP call to scripts through read-only RemoteEndpoint and Caller properties
 * over a GlobalEventSipCallIncomingContext. Either value that is null in the context reads as an
 * empty string; the member cache is refreshed on construction when unused and is keyed by the
 * class name.
 */
using MoonSharp.Interpreter.Interop;


namespace Obdenix.Runtime.Scripting
{

    internal class GlobalEventSipCallIncomingUserData : ComplexElementUserData<GlobalEventSipCallIncomingContext>
    {
        [MoonSharpVisible(true)]
        public string RemoteEndpoint
        {
            get
            {
                return Value.RemoteEndpoint ?? string.Empty;
            }
        }

        [MoonSharpVisible(true)]
        public string Caller
        {
            get
            {
                return Value.Caller ?? string.Empty;
            }
        }

        public GlobalEventSipCallIncomingUserData(string remoteEndpoint, string caller)
            : this(new GlobalEventSipCallIncomingContext(remoteEndpoint, caller))
        {
        }


        public GlobalEventSipCallIncomingUserData(GlobalEventSipCallIncomingContext value)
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
