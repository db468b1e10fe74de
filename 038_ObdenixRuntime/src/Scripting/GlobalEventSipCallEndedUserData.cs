/*
 * Gives scripts the remote endpoint of an ended SIP call as a read-only string, with the same
 * cache refresh and class-name cache key as the other event wrappers.
 */
using MoonSharp.Interpreter.Interop;


namespace Obdenix.Runtime.Scripting
{
   
    internal class GlobalEventSipCallEndedUserData : ComplexElementUserData<GlobalEventSipCallEndedContext>
    {
        [MoonSharpVisible(true)]
        public string RemoteEndpoint
        {
            get
            {
                // A null endpoint reads as an empty string, so scripts never see nil here.
                return Value.RemoteEndpoint ?? string.Empty;
            }
        }

        public GlobalEventSipCallEndedUserData(string remoteEndpoint)
            : this(new GlobalEventSipCallEndedContext(remoteEndpoint))
        {
        }

        public GlobalEventSipCallEndedUserData(GlobalEventSipCallEndedContext value)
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
