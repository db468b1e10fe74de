/*
 * Builds a preview table of files for a HUB files data source. GetPreviewDataAsync evaluates the
 * element's HubPath, lists files flat or recursively, filters them by document type, sorts them
 * and caps the row count. It then stores the table as LastPreviewData and raises the preview
 * update. The base dispose runs at most once, and only when disposing is true.
 */
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.DataModels
{
    internal class ObdenixHUBFilesListElementInfoHelper : ElementInfoHelper<ObdenixHUBFilesListElementInfo>
    {
        private bool _disposed;

        public ObdenixHUBFilesListElementInfoHelper(ObdenixHUBFilesListElementInfo elementInfo) : base(elementInfo)
        {
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var resultSet = new ElementInfoPreviewData();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("Path");
            dataTable.Columns.Add("DateModified");
            dataTable.Columns.Add("DateCreated");
            dataTable.Columns.Add("DocumentType");
            dataTable.Columns.Add("Size");
            dataTable.Columns.Add("IsDirectory");
            // A MaxItems of zero means no own limit, so the preview setting alone caps the rows.
            // Otherwise the smaller of the two applies: MaxItems 50 with a preview count of 100
            // gives 50 rows.
            var maxRows = this.ElementInfo.MaxItems.ToInt32() == 0 ? SettingsHelper.ReadPreviewDataCount() : Math.Min(this.ElementInfo.MaxItems.ToInt32(), SettingsHelper.ReadPreviewDataCount());
            var files = this.ElementInfo.CheckSubfolders ? await HubFilesHelper.GetFilesRecursiveAsync(ScriptHelper.EvalText(this.ElementInfo.HubPath), cancellationToken) : await HubFilesHelper.GetFilesFlatAsync(ScriptHelper.EvalText(this.ElementInfo.HubPath), cancellationToken);
            // "all" keeps every entry. Otherwise Item6 must equal a dot plus the type name,
            // ignoring case. The entries are then ordered descending by the value written to
            // DateModified before the cap is taken.
            foreach (var file in files.Where(f => this.ElementInfo.DocumentType.ToString() == "all" || f.Item6.Equals("." + this.ElementInfo.DocumentType + "", StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.Item4).Take(maxRows))
            {
                // Size is written as formatted text rather than the raw Item7 value.
                dataTable.Rows.Add(file.Item1, file.Item2, file.Item3, file.Item4, file.Item5, file.Item6, HubFilesHelper.FormatFileSize(file.Item7), file.isDirectory);
            }

            resultSet.DataTable = dataTable;

            this.LastPreviewData = resultSet;
            this.UpdatePreviewData(true);
        }

        protected override void Dispose(bool disposing)
        {
            // A second call, or a call with disposing false, does nothing.
            if (!disposing || this._disposed)
            {
                return;
            }

            this._disposed = true;

            base.Dispose(disposing);
        }
    }
}
