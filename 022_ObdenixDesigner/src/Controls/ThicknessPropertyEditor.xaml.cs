/*
 * Edits a Thickness either as one uniform number or as four separate sides, and converts a
 * Thickness to and from comma-separated text. When the editor loads, the toggle is set from
 * whether the sides differ, and UpdateTextBoxesVisibility then shows and fills either the single
 * box or the four-box panel. Each text change reparses the boxes for the current mode and writes
 * Value only when they all parse. The converter formats sides as left, top, right, bottom, and
 * TryParseThicknessString reads that text back, accepting one, two or four non-negative numbers.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ThicknessPropertyEditor.xaml
    /// </summary>
    public partial class ThicknessPropertyEditor : ObjectPropertyEditor
    {
        public ThicknessPropertyEditor()
        {
            InitializeComponent();
            this.Loaded += ThicknessPropertyEditor_Loaded;
        }

        private void ThicknessPropertyEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The toggle is checked only when Value is a Thickness with at least one differing
            // side: Thickness(5) leaves it unchecked, and (1,2,1,2) checks it. A null or
            // non-Thickness Value gives false.
            ToggleButton.IsChecked = Value is Thickness thickness && 
                                     (!(thickness.Left == thickness.Right && 
                                     thickness.Right == thickness.Top && 
                                     thickness.Top == thickness.Bottom));
            UpdateTextBoxesVisibility();
        }

        private void ToggleButtonClicked(object sender, RoutedEventArgs e)
        {
            UpdateTextBoxesVisibility();
        }

        private void UpdateTextBoxesVisibility()
        {
            // Returning here keeps a null Value away from the unboxing cast below, which would
            // throw on null.
            if (Value == null)
            {
                SingleTextBox.Visibility = Visibility.Visible;
                SingleTextBox.Text = string.Empty;
                return;
            }

            // Any non-null Value is assumed to hold a Thickness.
            Thickness value = (Thickness)Value;

            if (ToggleButton.IsChecked == true)
            {
                SingleTextBox.Visibility = Visibility.Collapsed;
                MultipleTextBoxesPanel.Visibility = Visibility.Visible;
                LeftTextBox.Text = value.Left.ToString(CultureInfo.InvariantCulture);
                TopTextBox.Text = value.Top.ToString(CultureInfo.InvariantCulture);
                RightTextBox.Text = value.Right.ToString(CultureInfo.InvariantCulture);
                BottomTextBox.Text = value.Bottom.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                SingleTextBox.Visibility = Visibility.Visible;
                MultipleTextBoxesPanel.Visibility = Visibility.Collapsed;
                // Single mode shows only the left side, so unchecking the toggle on (1,2,3,4)
                // displays 1. Value is not rewritten until the text changes.
                SingleTextBox.Text = value.Left.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ToggleButton.IsChecked == true)
            {
                // All four boxes must parse, or Value stays as it was. NumberStyles.Any also
                // accepts signs, currency symbols and thousands separators, and negatives are not
                // rejected here, unlike in TryParseThicknessString.
                if (double.TryParse(LeftTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var lvalue) &&
                    double.TryParse(TopTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var tvalue) &&
                    double.TryParse(RightTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var rvalue) &&
                    double.TryParse(BottomTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var bvalue))
                {
                    Value = new Thickness(lvalue, tvalue, rvalue, bvalue);
                }
            }
            else
            {
                if (double.TryParse(SingleTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                {
                    // The single number is applied to all four sides.
                    Value = new Thickness(value);
                }
            }
        }
    }


    public class ThicknessToTextConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance so bindings can reuse one converter.
        /// </summary>
        public static readonly ThicknessToTextConverter Instance = new ThicknessToTextConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
            {
                // Thickness(1,2,3,4) is formatted as "1,2,3,4" before being passed to
                // ShortenValue. The invariant culture keeps the decimal point from clashing with
                // the comma separator.
                return DesignerBinding.ShortenValue(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
                    thickness.Left, thickness.Top, thickness.Right, thickness.Bottom));
            }
            // Null or any non-Thickness value shows as empty text.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = value as string;
            if (!string.IsNullOrEmpty(stringValue) && TryParseThicknessString(stringValue, out Thickness result))
            {
                return result;
            }

            // Empty or unparsable text converts back to a zero Thickness rather than reporting an
            // error.
            return default(Thickness);
        }

        public static bool TryParseThicknessString(string thicknessString, out Thickness thickness)
        {
            thickness = default(Thickness);
            
            if (string.IsNullOrWhiteSpace(thicknessString))
                return false;

            string[] segments = thicknessString.Split(',');
            double[] doubles = new double[segments.Length];

            for (int i = 0; i < segments.Length; i++)
            {
                // One bad or negative segment rejects the whole string. NumberStyles.Float allows
                // surrounding whitespace, a sign, a decimal point and an exponent.
                if (!double.TryParse(segments[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || value < 0d)
                    return false;
                
                doubles[i] = value;
            }

            switch (segments.Length)
            {
                case 1:
                    thickness = new Thickness(doubles[0]);
                    return true;
                case 2:
                    // Two values mean horizontal then vertical: "4,8" gives left and right 4, top
                    // and bottom 8.
                    thickness = new Thickness(doubles[0], doubles[1], doubles[0], doubles[1]);
                    return true;
                case 4:
                    thickness = new Thickness(doubles[0], doubles[1], doubles[2], doubles[3]);
                    return true;
                // Three segments, or more than four, are rejected: "1,2,3" returns false with a
                // zero thickness.
                default:
                    return false;
            }
        }
    }
}
