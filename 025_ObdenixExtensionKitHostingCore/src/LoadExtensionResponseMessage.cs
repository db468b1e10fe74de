/*
 * Reply to a load request: RequestID matches the request, and Result holds a value of the
 * ExtensionData type that LoadExtensionAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_ExtensionData = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.Hosting.Core.ExtensionData>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class LoadExtensionResponseMessage : ResultResponseMessage<ExtensionData>
    {
        #region Constructors
        public LoadExtensionResponseMessage() : base()
        {
        }

        public LoadExtensionResponseMessage(ulong requestID, Result<ExtensionData> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
