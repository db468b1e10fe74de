/*
 * Edits a Thickness value either as one uniform number or as four separate sides, chosen by a
 * toggle button. When Value changes from outside, the toggle is set from whether the sides differ,
 * unless the user has clicked it since the bound object last changed, and the visible boxes are
 * then refilled. Typing parses the shown boxes with the invariant culture and writes a new
 * Thickness to Value. Two flags keep these paths from feeding each other: _suppressTextChanged
 * while the boxes are refilled, and _valueFromText while typed text is written back.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Input = System.Windows.Input;

namespace Obdenix.Designer.Controls;

public partial class PaddingPropertyEditor : ObjectPropertyEditor
{
    /// <summary>
    /// True only while UpdateTextBoxesVisibility fills the boxes, so TextBox_TextChanged ignores
    /// those programmatic edits.
    /// </summary>
    private bool _suppressTextChanged;
    /// <summary>
    /// Once set by a click, outside value changes leave the toggle state alone until
    /// BoundedObjectChanged clears this flag.
    /// </summary>
    private bool _toggleUserSet;
    /// <summary>
    /// Set while a typed value is written back, so the boxes being typed in are not refilled.
    /// </summary>
    private bool _valueFromText;

    public PaddingPropertyEditor()
    {
        InitializeComponent();
        ValueChanged += OnValueChanged;
        BoundedObjectChanged += OnBoundedObjectChanged;
    }

    private void OnBoundedObjectChanged(object sender, EventArgs e)
    {
        // A newly bound object lets the next value change pick the toggle state again.
        _toggleUserSet = false;
    }

    private void OnValueChanged(object sender, EventArgs e)
    {
        if (_valueFromText)
            return;

        if (!_toggleUserSet)
        {
            ToggleButton.IsChecked = HasMixedSides(Value);
        }

        UpdateTextBoxesVisibility();
    }

    /// <summary>
    /// Returns false for anything that is not a Thickness, including null. The three chained
    /// comparisons cover all four sides, for example (2,2,2,2) gives false, while (2,2,2,3) fails
    /// the Top–Bottom test and gives true.
    /// </summary>
    private static bool HasMixedSides(object value)
    {
        Thickness thickness;

        if (value is Thickness)
            thickness = (Thickness)value;
        else
            return false;

        // A tolerance of 0.0001 keeps tiny floating-point differences from counting as mixed
        // sides.
        var left = Math.Abs(thickness.Left - thickness.Right) > 0.0001;
        var right = Math.Abs(thickness.Right - thickness.Top) > 0.0001;
        var top = Math.Abs(thickness.Top - thickness.Bottom) > 0.0001;

        return left || right || top;
    }

    private void ToggleButtonClicked(object sender, RoutedEventArgs e)
    {
        _toggleUserSet = true;
        UpdateTextBoxesVisibility();
    }

    private void OnPreviewTextInput(object sender, Input.TextCompositionEventArgs e)
    {
        var textBox = sender as TextBox;
        // The input is cancelled when the resulting text would not be plain digits with at most
        // one dot.
        e.Handled = !IsTextAllowed(textBox.Text, e.Text);
    }

    private void OnPreviewKeyDown(object sender, Input.KeyEventArgs e)
    {
        if (e.Key == Input.Key.Space)
        {
            // Space is rejected at the key level, so it never reaches the box text.
            e.Handled = true;
        }
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
            // A box left empty is reset to "0" when it loses focus.
            textBox.Text = "0";
        }
    }

    private bool IsTextAllowed(string currentText, string newText)
    {
        // The candidate is the current text with the typed text appended. "", "12", "12." and ".5"
        // match, while "1.2.3" and "-1" do not.
        return Regex.IsMatch(currentText + newText, @"^[0-9]*(?:\.[0-9]*)?$");
    }

    private void UpdateTextBoxesVisibility()
    {
        _suppressTextChanged = true;
        try
        {
            Thickness thickness;

            // Any non-Thickness value, null included, shows a single empty box.
            if (Value is Thickness)
                thickness = (Thickness)Value;
            else
            {
                SingleTextBox.Visibility = Visibility.Visible;
                MultipleTextBoxesPanel.Visibility = Visibility.Collapsed;
                SingleTextBox.Text = string.Empty;
                return;
            }

            // A null IsChecked counts as unchecked.
            if (ToggleButton.IsChecked ?? false)
            {
                SingleTextBox.Visibility = Visibility.Collapsed;
                MultipleTextBoxesPanel.Visibility = Visibility.Visible;

                LeftTextBox.Text = thickness.Left.ToString(CultureInfo.InvariantCulture);
                TopTextBox.Text = thickness.Top.ToString(CultureInfo.InvariantCulture);
                RightTextBox.Text = thickness.Right.ToString(CultureInfo.InvariantCulture);
                BottomTextBox.Text = thickness.Bottom.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                SingleTextBox.Visibility = Visibility.Visible;
                MultipleTextBoxesPanel.Visibility = Visibility.Collapsed;
                // In single mode only Left is shown, even if the other sides hold different
                // values.
                SingleTextBox.Text = thickness.Left.ToString(CultureInfo.InvariantCulture);
            }
        }
        finally
        {
            // Runs in finally, so a failed refill cannot leave typed edits ignored for good.
            _suppressTextChanged = false;
        }
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressTextChanged)
            return;

        if (ToggleButton.IsChecked ?? false)
        {
            // All four boxes must parse. If any one fails, for example an empty box during
            // editing, Value stays unchanged.
            if (double.TryParse(LeftTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double left) &&
                double.TryParse(TopTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double top) &&
                double.TryParse(RightTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double right) &&
                double.TryParse(BottomTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double bottom))
            {
                _valueFromText = true;
                try
                {
                    // The Thickness constructor order is left, top, right, bottom, which matches
                    // the parse order above.
                    Value = new Thickness(left, top, right, bottom);
                }
                finally
                {
                    // Cleared in finally so that later outside changes still refresh the boxes
                    // even if the setter throws.
                    _valueFromText = false;
                }
            }
        }
        else
        {
            if (double.TryParse(SingleTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                _valueFromText = true;
                try
                {
                    // The single number is applied to all four sides.
                    Value = new Thickness(value);
                }
                finally
                {
                    _valueFromText = false;
                }
            }
        }
    }
}
