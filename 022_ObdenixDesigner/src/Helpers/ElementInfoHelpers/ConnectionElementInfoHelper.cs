/*
 * Base for helpers whose preview needs a connection passed per call; the default overload only
 * releases the previous preview.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class ConnectionElementInfoHelper<T> : ElementInfoHelper<T> where T : ConnectionListElementInfo
    {
        public ConnectionElementInfoHelper(T elementInfo) : base(elementInfo)
        {

        }

        public virtual async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            // Overrides are expected to fetch and store the new preview after this step.
            LastPreviewData?.Dispose();
        }
    }
}
