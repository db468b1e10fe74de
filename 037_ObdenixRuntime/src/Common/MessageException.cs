namespace Obdenix.Common.Exceptions
{
    /// <summary>
    /// The runtime's <see cref="Obdenix.Runtime.MessageException"/> under the name that callers in
    /// the common namespace use; handlers of the runtime's type catch it too.
    /// </summary>
    [System.Serializable]
    public class MessageException : Obdenix.Runtime.MessageException
    {
        public MessageException(string message) : base(message) { }

        public MessageException(string format, params object[] args) : base(format, args) { }
    }
}
