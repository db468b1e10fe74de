/*
 * A one-way message that pushes data to a custom list identified by name. Unlike the custom list
 * requests, it derives directly from PipeMessage, so it has no request ID and no response class.
 * ExtensionPipeClient sends it with SendMessageAsync.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using MessagePack;

using static Obdenix.ExtensionKit.Hosting.Core.CustomListColumnsResponseMessage;
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListColumnCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListColumnCollection>;
using Result_CustomListExecuteReturnContext = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListExecuteReturnContext>;
using Result_CustomListFunctionDefinitionCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListFunctionDefinitionCollection>;
using Result_CustomListObjectElementCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListObjectElementCollection>;
using Result_ExtensionData = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.Hosting.Core.ExtensionData>;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListPushDataMessage : PipeMessage
    {
        #region Properties

        /// <summary>
        /// With no RequestMessage base, the keys start at 0 here.
        /// </summary>
        [Key(0)]
        [JsonPropertyName("l")]
        public string ListName { get; set; }

        [Key(1)]
        [JsonPropertyName("i")]
        public CustomListDataServicePushInfo Info { get; set; }
        #endregion

        public CustomListPushDataMessage()
        {
        }

        /// <summary>
        /// Either argument may be null; the client's log line handles a null Info by printing an
        /// empty Action.
        /// </summary>
        public CustomListPushDataMessage(string listName, CustomListDataServicePushInfo info)
        {
            ListName = listName;
            Info     = info;
        }

        /// <summary>
        /// The PipeMessage base writes nothing, so these two lines make up the whole body of the
        /// dump.
        /// </summary>
        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}ListName: {ListName}");
            sb.AppendLine($"{LevelIndent(level)}Info: {Info.ToFormattedString(level)}");
            base.WriteMessageAsFormattedString(sb, level);
        }
    }
}
