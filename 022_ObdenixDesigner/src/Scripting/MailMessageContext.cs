/*
 * Mail message fields for scripts; none has a setter, so each one stays an empty string.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class MailMessageContext
    {
        public string Timestamp { get; } = string.Empty;

        public string From { get; } = string.Empty;

        public string Subject { get; } = string.Empty;

        public string Body { get; } = string.Empty;
    }
}
