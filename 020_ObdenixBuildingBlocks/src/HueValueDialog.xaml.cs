/*
 * Modal dialog for editing a hue from 0 to 360, shown next to a block type name. Each edit checks
 * the text, toggles the OK button and the red error background, and redraws three preview
 * rectangles from the last valid hue. OK parses the box again and either reports an error through
 * the workspace or stores NewHue and closes with a true result.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public partial class HueValueDialog : Window, IHueValueDialog
    {
        private Workspace _workspace;

        /// <summary>
        /// Only the text-changed and OK handlers write this; the constructor's hue argument does
        /// not set it directly.
        /// </summary>
        public uint NewHue { get; private set; }

        public HueValueDialog(Workspace workspace, uint hue, string blockTypeName)
        {
            this.InitializeComponent();

            _workspace = workspace;

            SetColourRectangles(hue);

            HueValueBox.Text = hue.ToString();

            BlockTypeNameBox.Text = blockTypeName;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            HueValueBox.SelectAll();
            HueValueBox.Focus();
        }

        private void OnHueValueBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Invalid text keeps NewHue at its last valid value, so the preview goes on showing
            // that colour.
            if (!uint.TryParse(HueValueBox.Text, out uint value) || value > 360 || HueValueBox.Text.Length == 0)
            {
                OkButton.IsEnabled = false;
                HueValueBox.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                NewHue = value;
                OkButton.IsEnabled = true;
                HueValueBox.Background = null;
            }

            SetColourRectangles(NewHue);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            if (!uint.TryParse(HueValueBox.Text, out uint value) || value > 360 || HueValueBox.Text.Length == 0)
            {
                _workspace.ShowErrorMessageBox("HUE value must be defined between 0 and 360.");
                return;
            }

            NewHue = value;

            DialogResult = true;
        }

        private void SetColourRectangles(uint hue)
        {
            var actualColor = ColorHelper.ConvertHsvToColor(hue);
            PColourRect.Fill = new System.Windows.Media.SolidColorBrush(actualColor);

            SColourRect.Fill = new System.Windows.Media.SolidColorBrush(ColorHelper.CreateSecondaryColour(actualColor));

            TColourRect.Fill = new System.Windows.Media.SolidColorBrush(ColorHelper.CreateTertiaryColour(actualColor));
        }
    }
}
