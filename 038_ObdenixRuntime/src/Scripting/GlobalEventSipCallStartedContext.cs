/*
 * Holds the remote endpoint string of a started SIP call, set once at construction.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class GlobalEventSipCallStartedContext
    {
        public string RemoteEndpoint { get; }

        public GlobalEventSipCallStartedContext(string remoteEndpoint)
        {
            RemoteEndpoint = remoteEndpoint;
        }
    }
}
