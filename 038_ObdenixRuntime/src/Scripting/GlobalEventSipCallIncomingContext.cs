/*
 * Holds the remote endpoint and caller strings of an incoming SIP call, both fixed at
 * construction.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    
    internal class GlobalEventSipCallIncomingContext
    {
        public string RemoteEndpoint { get; }

        public string Caller { get; }
             
        public GlobalEventSipCallIncomingContext(string remoteEndpoint, string caller)
        {
            RemoteEndpoint = remoteEndpoint;
            Caller = caller;
        }

    }
}
