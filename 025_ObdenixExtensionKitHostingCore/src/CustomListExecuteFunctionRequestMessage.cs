/*
 * Custom list request that runs a function; it adds the call's parameter context to the list ID
 * and data.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using MessagePack;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListExecuteFunctionRequestMessage : CustomListDataRequestMessage
    {
        #region Properties

        /// <summary>
        /// Key 3 follows the keys 0 to 2 used by the base classes.
        /// </summary>
        [Key(3)]
        [JsonPropertyName("c")]
        public CustomListExecuteParameterContext Context { get; set; }
        #endregion

        #region Constructors
        public CustomListExecuteFunctionRequestMessage() : base()
        {
        }
    
        public CustomListExecuteFunctionRequestMessage(string listID, CustomListData data, CustomListExecuteParameterContext context)
            : base(listID, data)
        {
            Context = context;
        }
        #endregion 

        #region PipeMessage

        /// <summary>
        /// Context is written first, then the base adds ListID and Data, and finally ID, so the
        /// dump lists fields from the most derived class to the least derived.
        /// </summary>
        protected override void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            sb.AppendLine($"{LevelIndent(level)}Context: {Context.ToFormattedString(level)}");

            base.WriteMessageAsFormattedString(sb, level);
        }
        #endregion
    }
}
