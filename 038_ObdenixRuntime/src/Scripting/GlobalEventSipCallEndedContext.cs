/*
 * Holds the remote endpoint string of an ended SIP call, set once at construction.
 */
using MoonSharp.Interpreter.Interop;


namespace Obdenix.Runtime.Scripting
{
    
    internal class GlobalEventSipCallEndedContext
    {
        public string RemoteEndpoint { get; }

        public GlobalEventSipCallEndedContext(string remoteEndpoint)
        {
            RemoteEndpoint = remoteEndpoint;
        }

    }
}
