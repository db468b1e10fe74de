/*
 * Base for replies. RequestID at key 0 holds the ID of the request being answered, and the
 * formatted dump ends with that line after any fields of derived classes.
 */
using System.Text;
using System.Text.Json.Serialization;

using MessagePack;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public abstract class ResponseMessage : PipeMessage
    {
        #region Properties

        [Key(0)]
        [JsonPropertyName("rid")]
        public ulong RequestID { get; set; }
        #endregion

        #region Constructors

        public ResponseMessage() : base()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves RequestID at 0.
        /// </summary>
        public ResponseMessage(ulong requestID) : base()
        {
            RequestID = requestID;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}RequestID: {RequestID}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
