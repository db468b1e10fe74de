/*
 * Custom list request asking the extension to clean up a list, with only the inherited ID, list ID
 * and data.
 */
namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListCleanupRequestMessage : CustomListDataRequestMessage
    {
        #region Constructors
        public CustomListCleanupRequestMessage() : base()
        {
        }

        public CustomListCleanupRequestMessage(string listID, CustomListData data) : base(listID, data)
        {
        }
        #endregion
    }
}
