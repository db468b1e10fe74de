/*
 * Carries one log entry, an ExtensionLogLevel plus text, as a pipe message, using MessagePack keys
 * 0 and 1 and the short JSON names "l" and "m".
 */
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    #region LogMessage

    [MessagePackObject]
    public class LogMessage : PipeMessage
    {
        #region Properties

        [Key(0)]
        [JsonPropertyName("l")]
        public ExtensionLogLevel Level { get; set; }


        [Key(1)]
        [JsonPropertyName("m")]
        public string Text { get; set; }
        #endregion

        #region Constructors

        public LogMessage() : base()
        {
        }

        /// <summary>
        /// Both values are stored as given; a null text is accepted here.
        /// </summary>
        public LogMessage(ExtensionLogLevel level, string text) : base()
        {
            Level = level;
            Text  = text;
        }
        #endregion

        #region PipeMessage

        /// <summary>
        /// Writes Level and then Text; the PipeMessage base adds nothing more.
        /// </summary>
        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}Level: {Level}");
            sb.AppendLine($"{LevelIndent(level)}Text: {Text}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
    #endregion
}
