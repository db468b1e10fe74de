/*
 * Edits a CornerRadius either as one uniform number or as four per-corner numbers, switched by a
 * toggle button. On load and on each toggle click, UpdateTextBoxesVisibility shows the matching
 * text boxes and fills them from Value. TextChanged parses the visible boxes with the invariant
 * culture and writes a new CornerRadius back. Turning AllowSingleValues off hides the toggle.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    public partial class CornerRadiusPropertyEditor : ObjectPropertyEditor
    {
        public static readonly DependencyProperty AllowSingleValuesProperty = DependencyProperty.Register(nameof(AllowSingleValues), typeof(bool), typeof(CornerRadiusPropertyEditor), new PropertyMetadata(true, OnAllowSingleValuesPropertyChanged));

        public bool AllowSingleValues { get => (bool)GetValue(AllowSingleValuesProperty); set => SetValue(AllowSingleValuesProperty, value); }

        /// <summary>
        /// Raised while the single box is filled from Value, so that programmatic text does not
        /// come back as a new Value.
        /// </summary>
        private bool isUpdatingSingleTextBox;

        private static void OnAllowSingleValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CornerRadiusPropertyEditor)d).OnAllowSingleValuesPropertyChanged((bool)e.NewValue);
        }

        private void OnAllowSingleValuesPropertyChanged(bool newValue)
        {
            // Only hiding is handled here; the toggle's checked state and the visible text boxes
            // are left as they are.
            if (!newValue)
            {
                this.ToggleButton.Visibility = Visibility.Collapsed;
            }
        }

        public CornerRadiusPropertyEditor()
        {
            this.InitializeComponent();

            this.Loaded += this.CornerRadiusPropertyEditor_Loaded;

            if (!this.AllowSingleValues)
            {
                this.ToggleButton.Visibility = Visibility.Collapsed;
            }
        }

        private void CornerRadiusPropertyEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The toggle starts checked only when the corners differ: CornerRadius(4) opens in
            // single mode, and CornerRadius(4, 0, 4, 0) opens in per-corner mode.
            this.ToggleButton.IsChecked = this.Value is CornerRadius corners && (corners.TopLeft != corners.TopRight || corners.TopRight != corners.BottomLeft || corners.BottomLeft != corners.BottomRight);
            this.UpdateTextBoxesVisibility();
        }

        private void ToggleButtonClicked(object sender, RoutedEventArgs e)
        {
            this.UpdateTextBoxesVisibility();
        }

        private void UpdateTextBoxesVisibility()
        {
            // With no value the single box is shown empty; the empty text fails to parse in
            // TextChanged, so Value stays null.
            if (this.Value is null)
            {
                this.SingleTextBox.Visibility = Visibility.Visible;
                this.SingleTextBox.Text = string.Empty;
                return;
            }

            // Once non-null, Value is cast to CornerRadius here.
            var cornerRadius = (CornerRadius)this.Value;

            if (this.ToggleButton.IsChecked.GetValueOrDefault())
            {
                this.SingleTextBox.Visibility = Visibility.Collapsed;
                this.MultipleTextBoxesPanel.Visibility = Visibility.Visible;

                this.TopLeftTextBox.Text = cornerRadius.TopLeft.ToString(System.Globalization.CultureInfo.InvariantCulture);
                this.TopRightTextBox.Text = cornerRadius.TopRight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                this.BottomRightTextBox.Text = cornerRadius.BottomRight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                this.BottomLeftTextBox.Text = cornerRadius.BottomLeft.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                this.SingleTextBox.Visibility = Visibility.Visible;
                this.MultipleTextBoxesPanel.Visibility = Visibility.Collapsed;

                // Single mode shows only TopLeft; with differing corners, Value keeps all four
                // until the user edits the box.
                this.isUpdatingSingleTextBox = true;
                this.SingleTextBox.Text = cornerRadius.TopLeft.ToString(System.Globalization.CultureInfo.InvariantCulture);
                this.isUpdatingSingleTextBox = false;
            }
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.isUpdatingSingleTextBox)
            {
                return;
            }

            // Per-corner values are written only when all four boxes parse, so one empty or
            // invalid box leaves Value unchanged. With the invariant culture "2.5" parses and
            // "2,5" does not.
            if (this.ToggleButton.IsChecked.GetValueOrDefault())
            {
                if (double.TryParse(this.TopLeftTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var topLeft)
                    && double.TryParse(this.TopRightTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var topRight)
                    && double.TryParse(this.BottomRightTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var bottomRight)
                    && double.TryParse(this.BottomLeftTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var bottomLeft))
                {
                    // The constructor takes the corners clockwise from top left, the same order as
                    // the boxes parsed above.
                    this.Value = new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
                }
            }
            else
            {
                if (double.TryParse(this.SingleTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var radius))
                {
                    this.Value = new CornerRadius(radius);
                }
            }
        }
    }
}
