/*
 * Signals a reply that is missing or malformed, as opposed to an error code sent by the
 * controller.
 */
using System;

namespace Obdenix.Slmp
{
    [Serializable]
    public class NetworkCommunicationException :Exception
    {
        public NetworkCommunicationException() { }
        public NetworkCommunicationException(string message) : base(message) { }
    }
}
