/*
 * Custom list request asking the extension to check a list's data; it adds nothing to the list ID
 * and data of its base.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListCheckDataRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListCheckDataRequestMessage() : base()
        {
        }

        public CustomListCheckDataRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
