namespace Obdenix.Designer.Scripting.Descriptors
{
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using DataModels;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="MicrosoftTeamsListElementInfo"/>
    /// </summary>
    internal class MicrosoftTeamsListElementDescriptor : ListElementBaseDescriptor<MicrosoftTeamsListElementInfo, MicrosoftTeamsListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftTeamsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public MicrosoftTeamsListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftTeamsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="MicrosoftTeamsListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public MicrosoftTeamsListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="MicrosoftTeamsListElementDescriptor"/>.
    /// </summary>
    internal class MicrosoftTeamsListElementUserData : ReloadableListElementUserData<MicrosoftTeamsListElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftTeamsListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public MicrosoftTeamsListElementUserData(MicrosoftTeamsListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Posts a Teams message with the title being the provided subject.
        /// </summary>
        /// <param name="message">The Teams message.</param>
        /// <param name="subject">The message subject.</param>
        [MoonSharpVisible(true)]
        public void SendMessage(string message, string subject)
        {
            // Only the message is required; the subject may be empty.
            if (string.IsNullOrWhiteSpace(message))
            {
                throw ScriptRuntimeException.BadArgument(1, "SendMessage", "message must be specified.");
            }
        }

        /// <summary>
        /// Posts a reply to the conversation specified by message identifier.
        /// </summary>
        /// <param name="messageID">The Teams message ID.</param>
        /// <param name="reply">The reply for the Teams message.</param>
        [MoonSharpVisible(true)]
        public void SendReply(string messageID, string reply)
        {
            // Both values are required; each failure still reports argument 1.
            if (string.IsNullOrWhiteSpace(messageID))
            {
                throw ScriptRuntimeException.BadArgument(1, "SendReply", "messageID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(reply))
            {
                throw ScriptRuntimeException.BadArgument(1, "SendReply", "reply must be specified.");
            }
        }
    }
}
