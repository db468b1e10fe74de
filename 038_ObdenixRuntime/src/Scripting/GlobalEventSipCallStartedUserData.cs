/*
 * Exposes the remote endpoint of a started SIP call to scripts as a read-only string, substituting
 * an empty string for null. The constructor refreshes the member cache when unused, with the class
 * name as the cache key.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class GlobalEventSipCallStartedUserData : ComplexElementUserData<GlobalEventSipCallStartedContext>
    {
        [MoonSharpVisible(true)]
        public string RemoteEndpoint
        {
            get
            {
                return Value.RemoteEndpoint ?? string.Empty;
            }
        }

        public GlobalEventSipCallStartedUserData(string remoteEndpoint)
            : this(new GlobalEventSipCallStartedContext(remoteEndpoint))
        {
        }

        public GlobalEventSipCallStartedUserData(GlobalEventSipCallStartedContext value)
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
