/*
 * Custom list request for a list's columns, carrying only the inherited ID, list ID and data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListColumnsRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListColumnsRequestMessage() : base()
        {
        }

        public CustomListColumnsRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
