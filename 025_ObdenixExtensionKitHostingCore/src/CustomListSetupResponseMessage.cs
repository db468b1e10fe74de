/*
 * Reply to a custom list setup request, with the request's ID as RequestID and a Result<bool>.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListSetupResponseMessage : ResultResponseMessage<bool>
    {
        #region Constructors
        public CustomListSetupResponseMessage() : base()
        {
        }

        public CustomListSetupResponseMessage(ulong requestID, Result<bool> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
