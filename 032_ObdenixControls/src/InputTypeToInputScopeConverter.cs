using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Obdenix.Controls
{
    /// <summary>
    /// Maps the input type to a touch keyboard hint; only Numeric asks for the number layout.
    /// </summary>
    [ValueConversion(typeof(PBTextBoxInputType), typeof(InputScopeNameValue))]
    public class InputTypeToInputScopeConverter : IValueConverter
    {
        public static InputTypeToInputScopeConverter Instance = new InputTypeToInputScopeConverter();

        private InputScope GetInputScope(PBTextBoxInputType inputType)
        {
            InputScope scope = new InputScope();
            InputScopeName name = new InputScopeName();
            switch (inputType)
            {
                case PBTextBoxInputType.Text:
                    name.NameValue = InputScopeNameValue.Default;
                    break;
                case PBTextBoxInputType.Numeric:
                    name.NameValue = InputScopeNameValue.Number;
                    break;
                // Password uses the default scope as well.
                case PBTextBoxInputType.Password:
                    name.NameValue = InputScopeNameValue.Default;
                    break;
                default:
                    name.NameValue = InputScopeNameValue.Default;
                    break;
            }
            scope.Names.Add(name);
            return scope;
        }

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PBTextBoxInputType t;
            if (value is PBTextBoxInputType inputType)
                t = inputType;
            else
                return new InputScope { Names = { new InputScopeName(InputScopeNameValue.Default) } };
            return GetInputScope(t);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
