/*
 * Keeps the column-name caption options of the bound TimelineGridInfo current. On load and each
 * time the caption drop-down opens, it makes the model rebuild its available captions, and on load
 * it also selects the model's current caption.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TimelineGridInfoEditor.xaml
    /// </summary>
    public partial class TimelineGridInfoEditor
    {
        private ObservableCollection<TimeElementInfo> _timeElements = [];
        
        public TimelineGridInfoEditor()
        {
            InitializeComponent();
        }
        private void ColumnNameCaption_DropDownOpened(object sender, System.EventArgs eventArgs)
        {
            ((TimelineGridInfo)DataContext).RefreshAvailableColumnNameCaptions();
        }
        
        /// <summary>
        /// The direct cast requires DataContext to be a TimelineGridInfo; a null DataContext gives
        /// a NullReferenceException on the method call.
        /// </summary>
        private void TimelineGridInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TimelineGridInfo)this.DataContext).RefreshAvailableColumnNameCaptions();
            ColumnNameComboBox.SelectedValue = ((TimelineGridInfo)this.DataContext).ColumnNameCaption;
        }
    }
}
