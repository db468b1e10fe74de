/*
 * Modal dialog for editing an HSV colour's saturation and value, each between 0 and 1, with a hue
 * box that only feeds the preview. Each box's text-changed handler checks its own text, toggles
 * the OK button and the red error background, and redraws three preview rectangles from the last
 * valid saturation and value. The OK handler parses both boxes again and stores the results.
 */
using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public partial class HSVValueDialog : Window, IHSVValueDialog
    {
        private Workspace _workspace;

        public double NewSaturation { get; private set; }

        public double NewValue { get; private set; }

        public HSVValueDialog(Workspace workspace, double saturation, double value)
        {
            this.InitializeComponent();

            _workspace = workspace;

            uint hue = 180;
            NewSaturation = saturation;
            NewValue = value;

            // F2 shows two decimals, so 0.5 appears as "0.50". Reading it back with
            // double.TryParse uses the current culture's number format.
            SaturationBox.Text = saturation.ToString("F2");
            ValueBox.Text = value.ToString("F2");
            HueValueBox.Text = hue.ToString();

            SetColourRectangles(NewSaturation, NewValue);
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            SaturationBox.SelectAll();
            SaturationBox.Focus();
        }

        private void OnSaturationBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Unparsable or out-of-range text leaves NewSaturation at its last valid value. For
            // example, typing 1.5 after 0.4 keeps 0.4 in the preview while the box turns red and
            // OK is disabled.
            if (!double.TryParse(SaturationBox.Text, out double s) || s < 0 || s > 1 || SaturationBox.Text.Length == 0)
            {
                OkButton.IsEnabled = false;
                SaturationBox.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                NewSaturation = s;
                OkButton.IsEnabled = true;
                SaturationBox.Background = null;
            }

            SetColourRectangles(NewSaturation, NewValue);
        }

        private void OnValueBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!double.TryParse(ValueBox.Text, out double v) || v < 0 || v > 1 || ValueBox.Text.Length == 0)
            {
                OkButton.IsEnabled = false;
                ValueBox.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                NewValue = v;
                OkButton.IsEnabled = true;
                ValueBox.Background = null;
            }

            SetColourRectangles(NewSaturation, NewValue);
        }

        private void OnHueValueBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Hue must be a whole number from 0 to 360. A minus sign or a decimal point makes uint
            // parsing fail.
            if (!uint.TryParse(HueValueBox.Text, out uint h) || h > 360 || HueValueBox.Text.Length == 0)
            {
                OkButton.IsEnabled = false;
                HueValueBox.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                OkButton.IsEnabled = true;
                HueValueBox.Background = null;
            }

            SetColourRectangles(NewSaturation, NewValue);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Both boxes are parsed again so the stored results come from the text as it stands
            // when OK is pressed, not from earlier handler calls.
            if (!double.TryParse(SaturationBox.Text, out double s) || s < 0 || s > 1 || SaturationBox.Text.Length == 0)
            {
                _workspace.ShowErrorMessageBox("HSV Saturation vaclue must be defined between 0 and 1.");
                return;
            }

            if (!double.TryParse(ValueBox.Text, out double v) || v < 0 || v > 1 || ValueBox.Text.Length == 0)
            {
                _workspace.ShowErrorMessageBox("HSV Value value must be defined between 0 and 1.");
                return;
            }

            NewSaturation = s;
            NewValue = v;

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void SetColourRectangles(double saturation, double value)
        {
            // An empty, unparsable or over-360 hue falls back to 0, so the preview still gets a
            // colour.
            if (!uint.TryParse(HueValueBox.Text, out uint h) || h > 360 || HueValueBox.Text.Length == 0)
            {
                h = 0;
            }

            var actualColor = ColorHelper.ConvertHsvToColor(h, saturation, value);
            PColourRect.Fill = new System.Windows.Media.SolidColorBrush(actualColor);

            // The secondary and tertiary swatches are derived from the primary colour, not from
            // the raw HSV numbers.
            SColourRect.Fill = new System.Windows.Media.SolidColorBrush(ColorHelper.CreateSecondaryColour(actualColor));

            TColourRect.Fill = new System.Windows.Media.SolidColorBrush(ColorHelper.CreateTertiaryColour(actualColor));
        }
    }
}
