/*
 * Reply to an execute request: RequestID matches the request, and Result holds a value of the
 * CustomListExecuteReturnContext type that ExecuteCustomListFunctionAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListExecuteReturnContext = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListExecuteReturnContext>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListExecuteFunctionResponseMessage : ResultResponseMessage<CustomListExecuteReturnContext>
    {
        #region Constructors
        public CustomListExecuteFunctionResponseMessage() : base()
        {
        }

        public CustomListExecuteFunctionResponseMessage(ulong requestID, Result<CustomListExecuteReturnContext> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
