/*
 * Reply to a columns request: RequestID matches the request, and Result holds a value of the same
 * collection type that GetCustomListColumnsAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListColumnCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListColumnCollection>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListColumnsResponseMessage : ResultResponseMessage<CustomListColumnCollection>
    {
        #region Constructors
        public CustomListColumnsResponseMessage() : base()
        {
        }

        public CustomListColumnsResponseMessage(ulong requestID, Result<CustomListColumnCollection> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
