/*
 * A one-way command sent over the pipe as a numeric ID plus an optional text payload, used for
 * actions that need no typed request/response pair. GetNameForID turns IDs into readable names for
 * logs and formatted dumps.
 */
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    #region CommandMessage

    public class CommandMessage : PipeMessage
    {
        #region Static

        public static class CommandID
        {
            #region Constants
            public const uint UnloadExtension = 1;
            public const uint SetElementNames = 2;
            #endregion
        }

        /// <summary>
        /// Known IDs map to the name of their constant and anything else falls back to the number,
        /// so 2 gives "SetElementNames" and 7 gives "7".
        /// </summary>
        public static string GetNameForID(uint id)
        {
            return id switch
            {
                CommandID.UnloadExtension => nameof(CommandID.UnloadExtension),
                CommandID.SetElementNames => nameof(CommandID.SetElementNames),
                _ => id.ToString(),
            };
        }
        #endregion

        #region Properties

        [Key(0)]
        [JsonPropertyName("t")]
        public uint ID { get; set; }

        [Key(1)]
        [JsonPropertyName("d")]
        public string Data { get; set; }
        #endregion

        #region Constructors
        public CommandMessage() : base()
        {
        }

        public CommandMessage(uint id, string data = null)
            : base()
        {
            ID   = id;
            Data = data;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}ID: {GetNameForID(ID)}");

            // Blank or null Data is left out, so a command built without data formats as its ID
            // line alone.
            if (Data.IsNotNullOrWhiteSpace())
            {
                sb.AppendLine($"{LevelIndent(level)}Data: {Data}");
            }

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
    #endregion
}
