/*
 * Builds the data preview for a HUB list element. It reads the hub URL and user group key from the
 * main window's package, evaluates the element's data filter, fetches the rows, and stores the
 * table as the last preview data before refreshing the preview.
 */
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.DataModels
{
    internal class ObdenixHUBDsListElementInfoHelper : ElementInfoHelper<ObdenixHUBDsListElementInfo>
    {
        private bool _disposed;

        public ObdenixHUBDsListElementInfoHelper(ObdenixHUBDsListElementInfo elementInfo) : base(elementInfo)
        {
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            // The base preview step runs before any of this element's own loading.
            await base.GetPreviewDataAsync(cancellationToken);

            var maxReadRows = SettingsHelper.ReadPreviewDataCount();
            // MaxItems 0 means no element limit, so only the setting applies; otherwise the
            // smaller wins, e.g. MaxItems 50 and setting 20 give 20.
            var maxRows = this.ElementInfo.MaxItems.ToInt32() == 0 ? maxReadRows : Math.Min(this.ElementInfo.MaxItems.ToInt32(), maxReadRows);
            string url = null;
            string userGroupKey = null;
            // The values are captured through the closure; they stay null unless the delegate
            // runs.
            MainWindow.Current.TryRunWithDispatcher(() =>
            {
                url = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl;
                userGroupKey = MainWindow.Current.ViewModel.Package.ObdenixHubInfo.UserGroupKey;
            });
            // The stored JSON filter is parsed and its scripts evaluated, then turned back into
            // JSON for the request.
            var dataFilterModel = ObdenixHUBDataFilterConverter.EvalScripts(ObdenixHUBDataFilterConverter.FromJsonRepresentation(this.ElementInfo.DataFilter));

            var elementInfoPreviewData = new ElementInfoPreviewData
            {
                // Get DataSource content
                DataTable = await ObdenixHUBHelper.GetObdenixHUBListDataSourceContentAsync(url, userGroupKey, this.ElementInfo.DataSource, this.ElementInfo.IsAscendingOrder, maxRows, this.ElementInfo.SelectedColumns, ObdenixHUBDataFilterConverter.ModelToJsonRepresentation(dataFilterModel), this.ElementInfo.SortColumnName, this.ElementInfo.SqlScript, cancellationToken).ConfigureAwait(true)
            };

            this.LastPreviewData = elementInfoPreviewData;
            this.UpdatePreviewData(true);
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs once, only for an explicit dispose; a second call or a finalizer-path
            // call returns before the base.
            if (!disposing || this._disposed)
            {
                return;
            }

            this._disposed = true;

            base.Dispose(disposing);
        }
    }
}
