using System;

namespace Obdenix.SlmpNet462
{
    /// <summary>
    /// Raised when the reply is missing, too short or badly framed, as opposed to an error code
    /// reported by the controller.
    /// </summary>
    [Serializable]
    public class NetworkCommunicationException : Exception
    {
        public NetworkCommunicationException()
        {
        }

        public NetworkCommunicationException(string message) : base(message)
        {
        }
    }
}
