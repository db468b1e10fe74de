/*
 * Builds preview data for a list element read from data sources on its device. After the base step
 * it works out a row limit and loads the selected sources into a DataTable through DeviceHelper.
 * It then stores that table as LastPreviewData and calls UpdatePreviewData.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;

namespace Obdenix.Designer.DataModels.PreviewDataHelper.PbDataSource
{
    class ObdenixDsListElementInfoHelper : ElementInfoHelper<ObdenixDsListElementInfo>
    {
        private bool _disposed;

        public ObdenixDsListElementInfoHelper([NotNull] ObdenixDsListElementInfo elementInfo) : base(elementInfo) { }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            // ConfigureAwait(true) resumes on the captured context, so LastPreviewData and
            // UpdatePreviewData run there.
            await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(true);

            // A MaxItems of zero uses the preview setting alone; otherwise the smaller value wins.
            // With a setting of 100, MaxItems 20 gives 20 and MaxItems 500 gives 100.
            int maxRows = ElementInfo.MaxItems.ToInt32() == 0
                              ? SettingsHelper.ReadPreviewDataCount()
                              : Math.Min(ElementInfo.MaxItems.ToInt32(), SettingsHelper.ReadPreviewDataCount());

            ElementInfoPreviewData previewData = new ElementInfoPreviewData
                                                     {
                                                         DataTable = await DeviceHelper.GetObdenixListDataSourceContentAsync(
                                                                         ElementInfo.Device,
                                                                         ElementInfo.DataSources,
                                                                         ElementInfo.DataSourceType,
                                                                         maxRows,
                                                                         cancellationToken).ConfigureAwait(true)
                                                     };

            LastPreviewData = previewData;
            UpdatePreviewData();
        }

        /// <summary>
        /// _disposed ensures repeated Dispose calls reach the base only once; a call with disposing
        /// false returns without calling the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing || _disposed) { return; }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
