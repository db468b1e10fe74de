/*
 * Base for messages that expect a reply. ID at key 0 identifies the request, and the paired
 * response carries the same number as RequestID. No constructor here sets it, so it stays 0 until
 * assigned.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using MessagePack;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public abstract class RequestMessage : PipeMessage
    {
        #region Properties

        [Key(0)]
        [JsonPropertyName("mid")]
        public ulong ID { get; set; }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}ID: {ID}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
