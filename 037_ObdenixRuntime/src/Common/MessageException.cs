namespace Obdenix.Common.Exceptions
{
    /// <summary>
    /// The runtime's <see cref="Obdenix.Runtime.MessageException"/> under the name that callers in
    /// the common namespace use; handlers of the runtime's type catch it too.
    /// </summary>
    [System.Serializable]
    public class MessageException : Obdenix.Runtime.MessageException
    {
        /// <summary>
        /// Aborts silently: the message is empty.
        /// </summary>
        public MessageException() : base(string.Empty) { }

        public MessageException(string message) : base(message) { }

        /// <summary>
        /// Whether the message box appends the innermost exception's message.
        /// </summary>
        public bool ShowInnerExceptionMessage { get; set; } = true;

        /// <summary>
        /// Whether the message box shows a warning instead of an error.
        /// </summary>
        public bool ShowWarningBox { get; set; }

        /// <summary>
        /// A code that lets a handler tell this case from others (the Designer's ErrorCodes, e.g.
        /// a feed whose address moved permanently); 0 when none is set.
        /// </summary>
        public uint Code { get; set; }

        public MessageException(string format, params object[] args) : base(format, args) { }
    }
}
