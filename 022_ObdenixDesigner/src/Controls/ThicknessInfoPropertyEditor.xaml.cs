/*
 * Edits a ThicknessInfo either as one number or as four side values, switching between them with a
 * toggle button. Changes to Value set the toggle and refill the text boxes. Typed text is parsed
 * back into Value only while _isUserTyping is set, which a key press or a toggle click turns on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.DataModels;
using System;
using System.Globalization;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ThicknessInfoPropertyEditor.xaml
/// </summary>
public partial class ThicknessInfoPropertyEditor
{
    /// <summary>
    /// Gate for TextBox_TextChanged, so text written by code is not parsed back into Value.
    /// </summary>
    private bool _isUserTyping = false;

    public ThicknessInfoPropertyEditor()
    {
        InitializeComponent();

        this.ValueChanged += OnValueChanged;
    }

    private void OnValueChanged(object sender, EventArgs e)
    {
        _isUserTyping = false;
        // The toggle is checked when any side differs, tested as a chain of neighbouring
        // comparisons. For example (1, 2, 1, 2) fails Left == Right and is checked, while (3, 3,
        // 3, 3) passes every comparison and is unchecked.
        this.ToggleButton.IsChecked = Value is ThicknessInfo thicknessInfo &&
                                        (thicknessInfo.Left != thicknessInfo.Right ||
                                         thicknessInfo.Right != thicknessInfo.Top ||
                                         thicknessInfo.Top != thicknessInfo.Bottom);
        UpdateTextBoxesVisibility();
    }

    private void ToggleButtonClicked(object sender, RoutedEventArgs e)
    {
        // The refilled boxes are parsed back into Value once all are filled, as user input, so the
        // single value becomes four equal sides.
        UpdateTextBoxesVisibility();
        _isUserTyping = true;
        TextBox_TextChanged(sender, null);
        _isUserTyping = false;
    }

    private void UpdateTextBoxesVisibility()
    {
        // A null value shows the empty single box and leaves the four-box panel's visibility
        // unchanged.
        if (Value == null)
        {
            SingleTextBox.Visibility = Visibility.Visible;
            SingleTextBox.Text = string.Empty;
            return;
        }

        var thicknessInfo = (ThicknessInfo)Value;

        if (ToggleButton.IsChecked == true)
        {
            SingleTextBox.Visibility = Visibility.Collapsed;
            MultipleTextBoxesPanel.Visibility = Visibility.Visible;

            LeftTextBox.Text = thicknessInfo.Left.ToString(CultureInfo.InvariantCulture);
            TopTextBox.Text = thicknessInfo.Top.ToString(CultureInfo.InvariantCulture);
            RightTextBox.Text = thicknessInfo.Right.ToString(CultureInfo.InvariantCulture);
            BottomTextBox.Text = thicknessInfo.Bottom.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            SingleTextBox.Visibility = Visibility.Visible;
            MultipleTextBoxesPanel.Visibility = Visibility.Collapsed;
            // Single mode shows only Left, which equals every side whenever the toggle was set by
            // OnValueChanged.
            SingleTextBox.Text = thicknessInfo.Left.ToString(CultureInfo.InvariantCulture);
        }
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!_isUserTyping)
        {
            return;
        }

        if (ToggleButton.IsChecked == true)
        {
            // All four boxes must parse before anything is assigned, so a partly typed side leaves
            // Value unchanged.
            if (
                double.TryParse(LeftTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var left) &&
                double.TryParse(TopTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var top) &&
                double.TryParse(RightTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var right) &&
                double.TryParse(BottomTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var bottom)
            )
            {
                Value = new ThicknessInfo(left, top, right, bottom);
            }
        }
        else
        {
            if (double.TryParse(SingleTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleValue))
            {
                Value = new ThicknessInfo(doubleValue);
            }
        }
    }

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The flag is reset whenever Value changes, so later changes made by code are not parsed.
        _isUserTyping = true;
    }
}
