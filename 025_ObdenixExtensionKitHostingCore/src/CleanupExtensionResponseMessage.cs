/*
 * Reply to a cleanup request, echoing that request's ID as RequestID, with a Result<bool> that
 * reports the outcome.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CleanupExtensionResponseMessage : ResultResponseMessage<bool>
    {
        #region Constructors
        public CleanupExtensionResponseMessage() : base()
        {
        }

        public CleanupExtensionResponseMessage(ulong requestID, Result<bool> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
