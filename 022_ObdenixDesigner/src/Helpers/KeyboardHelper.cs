using System.Globalization;
using System.Windows.Forms;
using System.Windows.Input;
using System;

namespace Obdenix.Designer.Helpers
{
    using InputLanguage = System.Windows.Forms.InputLanguage;

    static class KeyboardHelper
    {
        public static bool IsCtrlPressed()
        {
            // Masking lets the check succeed while other modifiers such as Shift are held at the
            // same time.
            return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
        }

        public static bool IsShiftPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        /// <summary>
        /// Example: with a German layout "1.5" becomes "1,5", with any other layout "1,5" becomes
        /// "1.5". Every separator is replaced, group separators included.
        /// </summary>
        public static string NormalizeDecimalSeparator(string input)
        {
            //Ensure null string is handled properly
            if (string.IsNullOrEmpty(input))
                return input;

            //"," for German Layout or "." for US
            return GetCurrentKeyboardLayout() == "German"
                ? input.Replace('.', ',')
                : input.Replace(',', '.');
        }

        /// <summary>
        /// Replaces any ',' decimal separator with '.'
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ConvertToCSharpNumericFormat(string input)
        {
            //Ensure null string is handled properly
            if (string.IsNullOrEmpty(input))
                return input;

            //Always use '.' for C# Standard Internal Format
            return input.Replace(',', '.');
        }

        /// <summary>
        /// Every layout other than German is reported as English, so only the German layout
        /// switches to comma.
        /// </summary>
        public static string GetCurrentKeyboardLayout()
        {
            var culture = new CultureInfo(InputLanguage.CurrentInputLanguage.Culture.LCID);
            return culture.TwoLetterISOLanguageName == "de" 
                ? "German" 
                : "English";
        }
    }
}
