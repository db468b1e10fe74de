/*
 * Request that asks for an extension to be loaded, carrying the ExtensionLoadData whose
 * StartupInfo ID and Class appear in the client's log line.
 */
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class LoadExtensionRequestMessage : RequestMessage
    {
        #region Properties

        /// <summary>
        /// Key 1 follows RequestMessage's key 0, which holds the request ID.
        /// </summary>
        [Key(1)]
        [JsonPropertyName("d")]
        public ExtensionLoadData Data { get; set; }
        #endregion

        #region Constructors

        public LoadExtensionRequestMessage() : base()
        {
        }

        public LoadExtensionRequestMessage(ExtensionLoadData data) : base()
        {
            Data = data;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            // Data is formatted first, then the base appends the ID line.
            sb.AppendLine($"{LevelIndent(level)}Data: {Data.ToFormattedString(level)}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
