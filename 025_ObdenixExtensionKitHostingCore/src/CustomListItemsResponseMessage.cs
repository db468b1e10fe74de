/*
 * Reply to an items request: RequestID matches the request, and Result holds a value of the
 * CustomListObjectElementCollection type that GetCustomListItemsAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListObjectElementCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListObjectElementCollection>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListItemsResponseMessage : ResultResponseMessage<CustomListObjectElementCollection>
    {
        #region Constructors
        public CustomListItemsResponseMessage() : base()
        {
        }

        public CustomListItemsResponseMessage(ulong requestID, Result<CustomListObjectElementCollection> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
