/*
 * Holds the preview data and data source name shared by all element helpers and raises
 * PropertyChanged each time either one is set, even with the same value. UpdatePreviewData does
 * nothing here; the generic helper overrides it to rebuild columns and items.
 */
using Obdenix.Designer.DataModels;
using System.ComponentModel;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal abstract class ElementInfoHelperBase : INotifyPropertyChanged
    {
        private ElementInfoPreviewData _lastPreviewData;
        private string _dataSourceName;

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ElementInfoPreviewData LastPreviewData
        {
            get => _lastPreviewData;
            protected set
            {
                _lastPreviewData = value;
                OnPropertyChanged(nameof(LastPreviewData));
            }
        }

        public string DataSourceName
        {
            get => _dataSourceName;
            protected set
            {
                _dataSourceName = value;
                OnPropertyChanged(nameof(DataSourceName));
            }
        }

        /// <summary>
        /// Called after LastPreviewData is replaced; updateCols false keeps the current column
        /// list.
        /// </summary>
        public virtual void UpdatePreviewData(bool updateCols = true)
        {

        }
        protected ElementInfoHelperBase()
        {
        }
    }
}
