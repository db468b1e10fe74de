/*
 * Reply to a custom list cleanup request, carrying the request's ID as RequestID and a
 * Result<bool>.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListCleanupResponseMessage : ResultResponseMessage<bool>
    {
        #region Constructors
        public CustomListCleanupResponseMessage() : base()
        {
        }

        public CustomListCleanupResponseMessage(ulong requestID, Result<bool> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
