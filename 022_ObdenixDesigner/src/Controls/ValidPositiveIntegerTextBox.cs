using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Accepts only text that int.TryParse reads as 0 or more and at most <see cref="MaxValue"/>, so
/// a lone "-" and values above the maximum are reverted with a beep.
/// </summary>
public class ValidPositiveIntegerTextBox : TextBox
{
    /// <summary>The largest number the box accepts (int.MaxValue unless set).</summary>
    public int MaxValue { get; set; } = int.MaxValue;

    public ValidPositiveIntegerTextBox()
        : base()
    {
        _previousText = this.Text;
        this.TextChanged += this.OnValidIntegerTextBoxTextChanged;
        this.LostKeyboardFocus += this.OnValidIntegerTextBoxLostKeyboardFocus;
    }

    private string _previousText;

    private void OnValidIntegerTextBoxTextChanged(object sender, TextChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            if (sender is TextBox textBox)
            {
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    if (!int.TryParse(textBox.Text, out int value) || value < 0 || value > MaxValue)
                    {
                        SystemSounds.Exclamation.Play();

                        textBox.Text = _previousText;
                        textBox.CaretIndex = textBox.Text.Length;
                    }
                }

                // Empty text is recorded as accepted and is replaced by "0" when focus leaves.
                _previousText = textBox.Text;
            }
        });
    }

    private void OnValidIntegerTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            if (sender is TextBox textBox)
            {
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = "0";
                }
            }
        });
    }
}
