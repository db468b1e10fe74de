using Syncfusion.Windows.Shared;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// DoubleTextBox class with support of arithmetic.
    /// Calculates the entered formula on Enter and when focus is lost.
    /// </summary>
    public class ArithmeticDoubleTextBox : DoubleTextBox
    {
        /// <summary>
        /// Member for Integer property.
        /// </summary>
        public static readonly DependencyProperty IntegerProperty =
            DependencyProperty.Register("Integer", typeof(bool), typeof(ArithmeticDoubleTextBox), new FrameworkPropertyMetadata(false, OnIntegerPropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating whether this instance is integer.
        /// </summary>
        public bool Integer
        {
            get { return (bool)GetValue(IntegerProperty); }
            set { SetValue(IntegerProperty, value); }
        }

        /// <summary>
        /// Called when Integer Property changed.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">Event args</param>
        private static void OnIntegerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ArithmeticDoubleTextBox)!.OnIntegerChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when Integer changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnIntegerChanged(bool oldValue, bool newValue)
        {
            this.TryRun(() =>
            {
                // Turning Integer on rounds text that already parses, for example "2.6" becomes
                // "3". Text holding operators does not parse and stays as it is.
                if (newValue && StringExtensions.IsNotNullOrWhiteSpace(Text))
                {
                    if (double.TryParse(Text, out double value))
                    {
                        Text = Math.Round(value).ToString();
                    }
                }
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArithmeticDoubleTextBox"/> class.
        /// </summary>
        public ArithmeticDoubleTextBox()
        {
            // These handlers run in addition to the OnPreviewKeyDown override below; the override
            // runs first for the same key press.
            this.PreviewTextInput += ArithmeticDoubleTextBox_PreviewTextInput;
            this.PreviewKeyDown += ArithmeticDoubleTextBox_PreviewKeyDown;
            this.LostFocus += ArithmeticDoubleTextBox_LostFocus;
        }
        /// <summary>
        /// Called when preview key down fires.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Plain numbers keep the base control's key handling. Backspace and Delete are handled
            // here only while the text holds an arithmetic character, which the base control would
            // otherwise reject or mangle.
            if (!ContainsArithmeticCharacter(Text))
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                int caretPosition = SelectionStart;
                int selectionLength = SelectionLength;

                if (selectionLength > 0)
                {
                    Text = Text.Remove(caretPosition, selectionLength);
                }
                else if (e.Key == Key.Back && caretPosition > 0)
                {
                    Text = Text.Remove(caretPosition - 1, 1);
                    SelectionStart = caretPosition - 1;
                }
                else if (e.Key == Key.Delete && caretPosition < Text.Length)
                {
                    Text = Text.Remove(caretPosition, 1);
                }

                // Assigning Text resets the caret to 0. This puts it back at the old position, so
                // a Delete keeps the caret in place.
                if (SelectionStart == 0)
                {
                    SelectionStart = caretPosition;
                }

                // The edit is already done, so the key is marked handled to stop the base control
                // deleting a second character.
                if (ContainsArithmeticCharacter(Text))
                {
                    e.Handled = true;
                }
                else if (double.TryParse(Text, out _))
                {
                    e.Handled = true;
                }
                else
                {
                    base.OnPreviewKeyDown(e);
                }
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }
        /// <summary>
        /// Handles the PreviewKeyDown event of the ArithmeticDoubleTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void ArithmeticDoubleTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string text = Text;

                CalculateExpression();

                // Enter is consumed only when evaluation changed the text. Unchanged text lets
                // Enter go on to the base control and any outer handlers.
                if (text != Text)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the ArithmeticDoubleTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ArithmeticDoubleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text becomes "0" without evaluation, so MinValue clamping does not apply here.
            if (string.IsNullOrWhiteSpace(Text))
            {
                Text = "0";
                return;
            }
            CalculateExpression();
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the ArithmeticDoubleTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
        private void ArithmeticDoubleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int caretPosition = SelectionStart;
            int selectionLength = SelectionLength;
            // Builds the text as it will be after this input replaces the current selection, so
            // checks see the final result.
            string newText = Text.Remove(caretPosition, selectionLength).Insert(caretPosition, e.Text);

            if (Integer)
            {
                NumberFormatInfo? info = CultureInfo.CurrentCulture.NumberFormat;
                var decimalSeparator = info.NumberDecimalSeparator;
                var groupSeparator = info.NumberGroupSeparator;

                // In integer mode separators are blocked, but an arithmetic character below still
                // inserts the text itself and marks it handled when no separator is present.
                if (newText.Contains(decimalSeparator) || newText.Contains(groupSeparator))
                {
                    e.Handled = true;
                    return;
                }
            }

            if (ContainsArithmeticCharacter(newText))
            {
                // Text with operators is inserted by hand because the base DoubleTextBox accepts
                // only numeric input.
                Text = newText;
                CaretIndex = caretPosition + e.Text.Length;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines whether the specified text contains arithmetic character.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>TRUE if text contains arithmetic character, FALSE except.</returns>
        private bool ContainsArithmeticCharacter(string text)
        {
            // The dot counts as an operator only outside integer mode, so "1.5" is treated as an
            // expression and is inserted raw, skipping the base number handling.
            string pattern = Integer ? @"[+\-*/()]" : @"[+\-*/().]";

            return Regex.IsMatch(text, pattern);
        }

        /// <summary>
        /// Triggers calculation of expression.
        /// </summary>
        private void CalculateExpression()
        {
            try
            {
                string expression = Text;

                // Remove characters other than digits and operators
                expression = expression.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
                expression = Regex.Replace(expression, @"[^0-9+\-*/().]", "");

                if (!string.IsNullOrWhiteSpace(expression))
                {
                    // DataTable.Compute parses the expression. For example, "10/4" gives 2.5,
                    // which is then clamped to MinValue..MaxValue and rounded to
                    // NumberDecimalDigits.
                    double result = EvaluateExpression(expression);

                    // Clamp result to MinValue
                    if (result < MinValue)
                    {
                        result = MinValue;
                    }

                    // Clamp result to MaxValue
                    if (result > MaxValue)
                    {
                        result = MaxValue;
                    }

                    int numberDecimalDigits = Integer ? 0 : NumberDecimalDigits;
                    result = Math.Round(result, numberDecimalDigits);

                    Value = result;
                    // Formatting follows the current culture, while the catch branch below writes
                    // MinValue with the invariant culture.
                    Text = result.ToString($"F{numberDecimalDigits}");

                    // SetCursorToEnd
                    CaretIndex = Text.Length;
                }
            }
            catch
            {
                // Any parse or evaluation failure, such as "2+" or "1/0" when converted, resets
                // the box to MinValue.
                Value = MinValue;
                Text = MinValue.ToString(CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Calculates the result of expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Result of expression.</returns>
        private double EvaluateExpression(string expression)
        {
            DataTable dt = new DataTable();
            return Convert.ToDouble(dt.Compute(expression, string.Empty));
        }
    }
}
