/*
 * Custom list request for the list's dynamic function definitions, with only the inherited ID,
 * list ID and data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListDynamicFunctionsRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListDynamicFunctionsRequestMessage() : base()
        {
        }

        public CustomListDynamicFunctionsRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
