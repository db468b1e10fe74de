/*
 * Reply to a dynamic functions request: RequestID matches the request, and Result holds a value of
 * the CustomListFunctionDefinitionCollection type that GetCustomListDynamicFunctionsAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_CustomListFunctionDefinitionCollection = Obdenix.ExtensionKit.Result<Obdenix.ExtensionKit.CustomListFunctionDefinitionCollection>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListDynamicFunctionsResponseMessage : ResultResponseMessage<CustomListFunctionDefinitionCollection>
    {
        #region Constructors
        public CustomListDynamicFunctionsResponseMessage() : base()
        {
        }

        public CustomListDynamicFunctionsResponseMessage(ulong requestID, Result<CustomListFunctionDefinitionCollection> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
