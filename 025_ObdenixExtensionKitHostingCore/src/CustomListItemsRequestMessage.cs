/*
 * Custom list request for a list's items, with only the inherited ID, list ID and data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListItemsRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListItemsRequestMessage() : base()
        {
        }

        public CustomListItemsRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
