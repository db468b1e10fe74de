/*
 * Custom list request asking the extension to set up a list, carrying the list ID and data.
 */
namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListSetupRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListSetupRequestMessage() : base()
        {
        }

        public CustomListSetupRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
