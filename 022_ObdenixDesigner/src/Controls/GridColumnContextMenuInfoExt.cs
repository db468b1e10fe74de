/*
 * Carries a grid cell, its column and its row/column index as one bindable object for a context
 * menu. Each setter stores the value and then raises PropertyChanged with that property's name.
 */
using System.ComponentModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Obdenix.Designer.Controls
{
    public class GridColumnContextMenuInfoExt : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Typed as object, so any cell representation can be stored here without a cast.
        /// </summary>
        private object _gridCell;

        public object GridCell
        {
            get => _gridCell;
            set
            {
                _gridCell = value;
                OnPropertyChanged(nameof(GridCell));
            }
        }

        private GridColumn _column;

        public GridColumn Column
        {
            get => _column;
            set
            {
                _column = value;
                OnPropertyChanged(nameof(Column));
            }
        }

        private RowColumnIndex _rowColumnIndex;

        public RowColumnIndex RowColumnIndex
        {
            get => _rowColumnIndex;
            set
            {
                _rowColumnIndex = value;
                OnPropertyChanged(nameof(RowColumnIndex));
            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached. The setters call it even when the new
        /// value equals the old one.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
