/*
 * Tells the other end the host's process ID. ExtensionPipeServer sends it one way through
 * SendHostInformationAsync, and the client logs it as HostProcessID.
 */
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class HostInformationMessage : PipeMessage
    {
        #region Properties

        /// <summary>
        /// The class derives straight from PipeMessage, so its only field takes key 0.
        /// </summary>
        [Key(0)]
        [JsonPropertyName("pid")]
        public int ProcessID { get; set; }
        #endregion

        #region Constructors
        public HostInformationMessage() : base()
        {
        }

        public HostInformationMessage(int processID) : base()
        {
            ProcessID = processID;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}ProcessID: {ProcessID}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
