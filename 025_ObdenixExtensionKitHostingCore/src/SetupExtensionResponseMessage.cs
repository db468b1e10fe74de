/*
 * Reply to a setup request, echoing its ID as RequestID and returning a Result<bool> as the answer
 * for SetupExtensionAsync.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class SetupExtensionResponseMessage : ResultResponseMessage<bool>
    {
        #region Constructors
        public SetupExtensionResponseMessage() : base()
        {
        }

        public SetupExtensionResponseMessage(ulong requestID, Result<bool> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
