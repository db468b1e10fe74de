/*
 * Dialog for picking a visualization from the runtime configuration. On load it lists every entry
 * of Obdenixs, preselects the one whose ID equals DefaultObdenix and focuses the list. OK stores
 * the chosen ID in SelectedObdenixId before closing with a true result.
 */
using System.Windows;
using System.Windows.Input;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Dialogs
{
    /// <summary>
    /// Interaction logic for SwitchVisualization.xaml
    /// </summary>
    public partial class SwitchVisualizationDialog
    {
        public string SelectedObdenixId { get; private set; }

        public SwitchVisualizationDialog()
        {
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var config = RuntimePage.Current.RuntimeConfiguration;

                this.VisualizationComboBox.ItemsSource = config.Obdenixs.ToArray();
                // If no entry matches the default ID, nothing is preselected.
                this.VisualizationComboBox.SelectedItem = config.Obdenixs.FirstOrDefault(p => p.ID == config.DefaultObdenix);
                this.VisualizationComboBox.Focus();
            }
            catch (Exception ex)
            {
                Log.Error("Could not load visualizations in switch visualization dialog.", ex);
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is null when nothing is selected, so callers must allow a null ID even
                // after a true result.
                this.SelectedObdenixId = (this.VisualizationComboBox.SelectedItem as ObdenixDescription)?.ID;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.Error("Could not select visualization in switch visualization dialog.", ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnVisualizationComboBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (!this.VisualizationComboBox.IsDropDownOpen)
                {
                    this.VisualizationComboBox.IsDropDownOpen = true;
                    // Enter on a closed list opens it instead, and marking the event handled stops
                    // the key press from reaching later handlers. With the list already open,
                    // Enter passes through unchanged.
                    e.Handled = true;
                }
            }
        }
    }
}
