/*
 * A WPF text box that keeps its text a double in the current culture, no lower than a nullable
 * Minimum and never negative when AllowOnlyPositiveValues is set. Every edit is checked in the
 * TextChanged handler, and a rejected edit is rolled back to the last accepted text with a beep.
 * Changes to Minimum or AllowOnlyPositiveValues clamp the current text, and each of those writes
 * goes back through the same check. Losing focus completes partial entries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obdenix.Common;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public class ValidDoubleTextBox : System.Windows.Controls.TextBox
{
    /// <summary>
    /// Last text that passed the check. A rejected edit is restored from it, and it is refreshed at
    /// the end of every TextChanged run.
    /// </summary>
    private string _previousText;

    #region Minimum

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum),
        typeof(double?),
        typeof(ValidDoubleTextBox),
        new FrameworkPropertyMetadata(
            (double?)null,
            OnMinimumPropertyChanged));

    public double? Minimum
    {
        get => (double?)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ValidDoubleTextBox instance)
        {
            instance.OnMinimumChanged((double?)e.OldValue, (double?)e.NewValue);
        }
    }

    /// <summary>
    /// A negative minimum is raised to 0 when only positive values are allowed; that write
    /// re-enters this method with 0, which then clamps the text. Otherwise text below the new
    /// minimum is replaced by it, so "1.5" with a new minimum of 2 becomes "2".
    /// </summary>
    protected virtual void OnMinimumChanged(double? oldValue, double? newValue)
    {
        this.TryRun(() =>
        {
            if (this.AllowOnlyPositiveValues && newValue != null && newValue.Value < 0)
            {
                this.Minimum = 0;
            }
            else if (newValue != null && this.Text.IsNotNullOrEmpty() && double.TryParse(this.Text, out double numeric))
            {
                if (numeric < newValue.Value)
                {
                    // Formatting through decimal avoids the exponent form double.ToString can
                    // give: 0.00001 becomes "0.00001" rather than "1E-05".
                    this.Text = ((decimal)newValue.Value).ToString();
                }
            }
        });
    }

    #endregion

    #region AllowOnlyPositiveValues

    public static readonly DependencyProperty AllowOnlyPositiveValuesProperty = DependencyProperty.Register(
        nameof(AllowOnlyPositiveValues),
        typeof(bool),
        typeof(ValidDoubleTextBox),
        new FrameworkPropertyMetadata(
            false,
            OnAllowOnlyPositiveValuesPropertyChanged));

    public bool AllowOnlyPositiveValues
    {
        get => (bool)GetValue(AllowOnlyPositiveValuesProperty);
        set => SetValue(AllowOnlyPositiveValuesProperty, value);
    }

    private static void OnAllowOnlyPositiveValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ValidDoubleTextBox instance)
        {
            instance.OnAllowOnlyPositiveValuesChanged((bool)e.OldValue, (bool)e.NewValue);
        }
    }

    protected virtual void OnAllowOnlyPositiveValuesChanged(bool oldValue, bool newValue)
    {
        this.TryRun(() =>
        {
            // This returns early because the write to Minimum runs OnMinimumChanged, which already
            // pulls negative text up to 0.
            if (newValue && this.Minimum is not null && this.Minimum < 0)
            {
                this.Minimum = 0;
                return;
            }

            if (newValue && this.Text.IsNotNullOrEmpty() && double.TryParse(this.Text, out double numeric) && numeric < 0)
            {
                // Minimum is null or non-negative here, so a set Minimum always exceeds the
                // negative value. With Minimum 2 the text "-3" becomes "2", and with no Minimum it
                // becomes "0".
                string newText = this.Minimum is not null && numeric < this.Minimum
                    ? ((decimal)this.Minimum.Value).ToString()
                    : "0";

                this.Text = newText;
            }
        });
    }

    #endregion

    public ValidDoubleTextBox()
        : base()
    {
        _previousText = this.Text;
        this.TextChanged += this.OnTextChanged;
        this.LostKeyboardFocus += this.OnLostKeyboardFocus;
    }

    private void OnTextChanged(object sender, TextChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            // Workaround: Minus sign will be suppressed by ValidDoubleTextBox when ControlCulture is different from CurrentCulture.
            NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat;
            string positiveSign = currentNumberFormat.PositiveSign;
            string negativeSign = currentNumberFormat.NegativeSign;
            string groupSeparator = currentNumberFormat.NumberGroupSeparator;
            string decimalSeparator = currentNumberFormat.NumberDecimalSeparator;

            // Only this copy is patched so that partial entries can be parsed. The visible text
            // stays as typed, except for a lone group separator.
            string textToUse = this.Text;

            if (textToUse == groupSeparator)
            {
                // Setting Text raises TextChanged again, and that nested run validates and records
                // "1000", so this run returns before touching _previousText.
                this.Text = "1000";
                return;
            }
            else if (textToUse == decimalSeparator)
            {
                textToUse = $"0{decimalSeparator}0";
            }
            else if (textToUse.StartsWith(decimalSeparator))
            {
                textToUse = $"0{textToUse}";
            }
            // A lone sign is read as "-0" or "+0", which parses as zero. Starting a negative
            // number is therefore accepted unless zero itself is below Minimum.
            if (textToUse == negativeSign || textToUse == positiveSign)
            {
                textToUse += "0";
            }

            if (textToUse.IsNotNullOrEmpty())
            {
                // Rejects text that doesn't parse in the current culture, text below a set
                // Minimum, and negative text when only positive values are allowed. Empty text
                // skips this check and is accepted.
                if (!double.TryParse(textToUse, out double currentValue) || this.AllowOnlyPositiveValues && ((this.Minimum.HasValue && this.Minimum.Value >= 0 && currentValue < this.Minimum.Value) || currentValue < 0) || (this.Minimum.HasValue && currentValue < this.Minimum.Value))
                {
                    SystemSounds.Exclamation.Play();
                    // Restoring raises TextChanged again, and the nested run re-checks the old
                    // text before the line below records it.
                    this.Text = _previousText;
                    this.CaretIndex = this.Text.Length;
                }
            }

            _previousText = this.Text;
        });
    }

    private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat;
            string groupSeparator = currentNumberFormat.NumberGroupSeparator;
            string decimalSeparator = currentNumberFormat.NumberDecimalSeparator;

            string text = this.Text;
            // Only the first matching case is applied. Empty text becomes the minimum or "0", and
            // in the en-US culture "1,234" becomes "1234".
            if (text.IsNullOrEmpty())
            {
                this.Text = this.Minimum.HasValue ? ((decimal)this.Minimum.Value).ToString() : "0";
            }
            else if (text == decimalSeparator)
            {
                this.Text = "0";
            }
            else if (text.StartsWith(decimalSeparator))
            {
                this.Text = $"0{text}";
            }
            else if (text.Contains(groupSeparator))
            {
                this.Text = text.Replace(groupSeparator, string.Empty);
            }
        });
    }
}
