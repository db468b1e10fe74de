using System;
using System.ComponentModel;
using System.Data;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Holds one preview result; disposing it also disposes the DataTable it holds.
    /// </summary>
    public class ElementInfoPreviewData : IDisposable, INotifyPropertyChanged
    {
        private bool _disposed;
        private DataTable _dataTable;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets or sets the data table that contains the data preview.
        /// </summary>
        public DataTable DataTable
        {
            get => this._dataTable;
            set
            {
                // No equality check, so every assignment raises PropertyChanged; the table that is
                // replaced is not disposed.
                this._dataTable = value;
                this.OnPropertyChanged(nameof(this.DataTable));
            }
        }

        /// <summary>
        /// Gets or sets the test that should be used to query something (e.g. sql query)
        /// </summary>
        public string QueryText { get; set; }

        /// <summary>
        /// Indicates if the query label centered on the center of the preview is hidden. Default false.
        /// </summary>
        public bool HideQueryLabel { get; internal set; }

        /// <summary>
        /// Returns true if there is a data set in the preview or false if not.
        /// </summary>
        public bool HasData()
        {
            // A table without columns counts as no data, even when it is not null.
            return DataTable != null && DataTable.Columns.Count > 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup happens only on an explicit Dispose, and only once.
            if (disposing && this._disposed == false)
            {
                this._dataTable?.Dispose();

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
