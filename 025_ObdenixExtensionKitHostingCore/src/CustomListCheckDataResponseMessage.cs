/*
 * Reply to a check-data request, echoing the request ID as RequestID, with a Result<bool> whose
 * value type matches the bool that CheckCustomListDataAsync returns.
 */
using Result = Obdenix.ExtensionKit.Result;
using Result_T = Obdenix.ExtensionKit.Result<object>;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class CustomListCheckDataResponseMessage : ResultResponseMessage<bool>
    {
        #region Constructors
        public CustomListCheckDataResponseMessage() : base()
        {
        }

        public CustomListCheckDataResponseMessage(ulong requestID, Result<bool> result) : base(requestID, result)
        {
        }
        #endregion
    }
}
