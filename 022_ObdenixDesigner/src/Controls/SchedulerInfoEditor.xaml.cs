using System;
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for SchedulerInfoEditor.xaml
    /// </summary>
    public partial class SchedulerInfoEditor : ControlEditorBase
    {
        public SchedulerInfoEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The column list is rebuilt on every opening, so newly added data columns appear.
        /// </summary>
        private void Column_DropDownOpened(object sender, EventArgs e)
        {
            var scheduler = (SchedulerInfo) DataContext;
            scheduler.RefreshAvailableColumns();
        }

        private void SchedulerInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            var scheduler = (SchedulerInfo) DataContext;

            // Events are fired in the wrong order. This is only done when the panel is loaded
            // but not when the comboxbox is opened.
            scheduler.RefreshAvailableColumns();

            // Selections are pushed after the refresh so each saved column matches an item in the
            // new list.
            StartTimeColumnComboBox.SelectedValue = scheduler.StartTimeColumn;
            EndTimeColumnComboBox.SelectedValue = scheduler.EndTimeColumn;
            SubjectColumnComboBox.SelectedValue = scheduler.SubjectColumn;
        }
    }
}
