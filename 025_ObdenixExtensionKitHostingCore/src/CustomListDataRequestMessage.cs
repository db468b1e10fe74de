/*
 * Shared base for custom list requests: each one names the list by ListID and carries its
 * CustomListData, after the request ID it inherits.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using MessagePack;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public abstract class CustomListDataRequestMessage : RequestMessage
    {
        /// <summary>
        /// MessagePack keys continue after RequestMessage's key 0, so a subclass that adds members
        /// takes key 3 onward, as the execute request's Context does.
        /// </summary>
        [Key(1)]
        [JsonPropertyName("l")]
        public string ListID { get; set; }


        [Key(2)]
        [JsonPropertyName("d")]
        public CustomListData Data { get; set; }
        #region Constructors

        public CustomListDataRequestMessage() : base()
        {
        }

        public CustomListDataRequestMessage(string listID, CustomListData data) : base()
        {
            ListID = listID;
            Data   = data;
        }
        #endregion

        #region PipeMessage

        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}ListID: {ListID}");
            sb.AppendLine($"{LevelIndent(level)}Data: {Data.ToFormattedString(level, ListID)}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
