/*
 * Carries an exception across the pipe as three strings (its full type name, its message text and
 * its stack trace) rather than as the exception object.
 */
using System;
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    #region ErrorMessage

    public class ErrorMessage : PipeMessage
    {
        #region Properties

        [Key(0)]
        [JsonPropertyName("t")]
        public string TypeName { get; set; }


        [Key(1)]
        [JsonPropertyName("m")]
        public string Message { get; set; }


        [Key(2)]
        [JsonPropertyName("s")]
        public string StackTrace { get; set; }
        #endregion

        #region Constructors

        public ErrorMessage() : base()
        {
        }

        public ErrorMessage(Exception error) : base()
        {
            // A null exception throws ArgumentNullException instead of producing an empty error
            // message.
            ArgumentNullException.ThrowIfNull(error, nameof(error));

            TypeName   = error.GetType().FullName;
            // The text comes from DataErrorExceptionHelper.GetMessage, not directly from
            // error.Message.
            Message    = DataErrorExceptionHelper.GetMessage(error);
            // StackTrace is null for an exception that was created but never thrown.
            StackTrace = error.StackTrace;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}TypeName: {TypeName}");
            sb.AppendLine($"{LevelIndent(level)}Message: {Message}");
            sb.AppendLine($"{LevelIndent(level)}StackTrace: {StackTrace}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
    #endregion
}
