/*
 * A WPF text box that holds a double between Minimum and Maximum (by default the whole double
 * range) and, with Integer set, a whole number. In Integer mode, typed and pasted input is
 * filtered first. Every text change is then parsed in the current culture, and an unparsable or
 * out-of-range result is rolled back to the last accepted text with a beep. Setting Integer,
 * Minimum or Maximum rounds or clamps the bounds and the text, and those writes pass through the
 * same check. Losing focus completes partial entries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public class ValidNumberTextBox : TextBox
{
    #region Integer

    public static readonly DependencyProperty IntegerProperty = DependencyProperty.Register(
        nameof(Integer),
        typeof(bool),
        typeof(ValidNumberTextBox),
        new FrameworkPropertyMetadata(
            false,
            OnIntegerPropertyChanged));

    public bool Integer
    {
        get => (bool)GetValue(IntegerProperty);
        set => SetValue(IntegerProperty, value);
    }

    private static void OnIntegerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ValidNumberTextBox instance)
        {
            instance.OnIntegerChanged((bool)e.OldValue, (bool)e.NewValue);
        }
    }

    /// <summary>
    /// Only switching Integer on does anything. A bound whose text form isn't an int is rounded
    /// with Math.Round, which rounds halves to even (2.5 becomes 2, 3.5 becomes 4). The text is
    /// rounded the same way, so "7.5" becomes "8".
    /// </summary>
    protected virtual void OnIntegerChanged(bool oldValue, bool newValue)
    {
        this.TryRun(() =>
        {
            if (newValue)
            {
                // round to integer
                if (!int.TryParse(this.Minimum.ToString(), out _))
                {
                    this.Minimum = Math.Round(this.Minimum);
                }
                if (!int.TryParse(this.Maximum.ToString(), out _))
                {
                    this.Maximum = Math.Round(this.Maximum);
                }

                if (this.Text.IsNotNullOrWhiteSpace() && double.TryParse(this.Text, out double current))
                {
                    this.Text = Math.Round(current).ToString();
                }
            }
        });
    }

    #endregion

    #region Minimum

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum),
        typeof(double),
        typeof(ValidNumberTextBox),
        new FrameworkPropertyMetadata(
            double.MinValue,
            OnMinimumPropertyChanged));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ValidNumberTextBox instance)
        {
            instance.OnMinimumChanged((double)e.OldValue, (double)e.NewValue);
        }
    }

    /// <summary>
    /// With Integer set, a fractional minimum is written back rounded; that write re-enters this
    /// method. The local copy is rounded too, so this run clamps to the same value. Text below the
    /// minimum is then raised to it, so "3" with a minimum of 5 becomes "5".
    /// </summary>
    protected virtual void OnMinimumChanged(double oldValue, double newValue)
    {
        this.TryRun(() =>
        {
            // round to integer
            if (this.Integer && !int.TryParse(newValue.ToString(), out _))
            {
                this.Minimum = Math.Round(newValue);
                newValue = Math.Round(newValue);
            }

            // current value < Minimum ?
            if (this.Text.IsNotNullOrWhiteSpace() && double.TryParse(this.Text, out double current) && current < newValue)
            {
                this.Text = newValue.ToString();
            }
        });
    }

    #endregion

    #region Maximum

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum),
        typeof(double),
        typeof(ValidNumberTextBox),
        new FrameworkPropertyMetadata(
            double.MaxValue,
            OnMaximumPropertyChanged));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ValidNumberTextBox instance)
        {
            instance.OnMaximumChanged((double)e.OldValue, (double)e.NewValue);
        }
    }

    /// <summary>
    /// Mirrors OnMinimumChanged for the upper bound: text above the new maximum is lowered to it.
    /// </summary>
    protected virtual void OnMaximumChanged(double oldValue, double newValue)
    {
        this.TryRun(() =>
        {
            // round to integer
            if (this.Integer && !int.TryParse(newValue.ToString(), out _))
            {
                this.Maximum = Math.Round(newValue);
                newValue = Math.Round(newValue);
            }

            // current value > Maximum ?
            if (this.Text.IsNotNullOrWhiteSpace() && double.TryParse(this.Text, out double current) && current > newValue)
            {
                this.Text = newValue.ToString();
            }
        });
    }

    #endregion

    public ValidNumberTextBox()
        : base()
    {
        this.TextChanged += this.OnTextChanged;
        this.LostKeyboardFocus += this.OnLostKeyboardFocus;
        this.PreviewTextInput += OnPreviewTextInput;

        // Pasted text is screened by OnPaste, since it does not arrive through PreviewTextInput.
        DataObject.AddPastingHandler(this, OnPaste);
    }

    /// <summary>
    /// Last accepted text. It is null until the first TextChanged run and is restored when an edit
    /// is rejected.
    /// </summary>
    private string _previousText;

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

            // Only this copy is patched, so partial entries such as "." (read as "0.0") or "-"
            // (read as "-0") can be parsed. The visible text stays as typed.
            string textToUse = this.Text;

            if (textToUse == groupSeparator)
            {
                // The write raises TextChanged again, and that nested run validates and records
                // "1000", so this run returns early.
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
            if (textToUse == negativeSign || textToUse == positiveSign)
            {
                textToUse += "0";
            }

            // Empty or whitespace-only text skips the range check and is kept until focus is lost.
            if (textToUse.IsNotNullOrWhiteSpace())
            {
                if (!double.TryParse(textToUse, out double currentValue) || currentValue < this.Minimum || currentValue > this.Maximum)
                {
                    SystemSounds.Exclamation.Play();
                    // With no usable earlier text, the fallback is "0" when the range contains 0
                    // and Minimum otherwise. For a range of 5 to 10, a first entry of "3" becomes
                    // "5".
                    if (_previousText.IsNullOrWhiteSpace())
                    {
                        _previousText = this.Minimum <= 0 && 0 <= this.Maximum ? "0" : this.Minimum.ToString();
                    }
                    // Restoring raises TextChanged again, and the nested run re-checks the
                    // restored text before the line below records it.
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
            // Blank text is set to "0" even when 0 is out of range. TextChanged then rejects it
            // and, because the previous text was blank, falls back to Minimum, so a blank box with
            // a range of 5 to 10 ends as "5".
            if (text.IsNullOrWhiteSpace() || text == decimalSeparator)
            {
                this.Text = "0";
            }
            else if (text.StartsWith(decimalSeparator))
            {
                this.Text = $"0{text}";
            }
            else if (text.Contains(groupSeparator))
            {
                // In the en-US culture "1,234" becomes "1234". Only one of these branches runs.
                this.Text = text.Replace(groupSeparator, string.Empty);
            }
        });
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (this.Integer)
        {
            NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat;
            string decimalSeparator = currentNumberFormat.NumberDecimalSeparator;
            string groupSeparator = currentNumberFormat.NumberGroupSeparator;
            string negativeSign = currentNumberFormat.NegativeSign;

            // Setting Handled stops the typed characters from being inserted. A minus sign is
            // refused only when Minimum is 0 or more, since no negative entry could pass then.
            if (e.Text.Contains(decimalSeparator) || e.Text.Contains(groupSeparator) || (this.Minimum >= 0 && e.Text.Contains(negativeSign)))
            {
                e.Handled = true;
                SystemSounds.Exclamation.Play();
            }
        }
    }

    private void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (this.Integer)
        {
            // In Integer mode, a paste that isn't text is refused. A text paste containing a
            // separator, or a minus sign when Minimum is 0 or more, cancels the whole paste.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string? text = (string?)e.DataObject.GetData(DataFormats.Text);
                NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat;
                string decimalSeparator = currentNumberFormat.NumberDecimalSeparator;
                string groupSeparator = currentNumberFormat.NumberGroupSeparator;
                string negativeSign = currentNumberFormat.NegativeSign;

                if ((text.Contains(decimalSeparator) || text.Contains(groupSeparator) || (this.Minimum >= 0 && text.Contains(negativeSign))))
                {
                    e.CancelCommand();
                    SystemSounds.Exclamation.Play();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
