/*
 * Decides whether a ComboBox should swallow keyboard input while its list is closed, letting
 * through only the keys that open it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    public static class DropDownKeyboardHelper
    {
        #region Methods

        public static bool ShouldIgnoreKey(ComboBox dropDown, KeyEventArgs e)
        {
            if (dropDown == null || e == null) return false;

            // Null arguments never cause a key to be ignored.
            return !dropDown.IsDropDownOpen && !DropDownKeyboardHelper.IsOpeningKey(e);
        }

        public static bool ShouldIgnoreTextInput(ComboBox dropDown)
        {
            return dropDown != null && !dropDown.IsDropDownOpen;
        }

        #region Helper methods

        private static bool IsOpeningKey(KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey. F4 or
            // Alt+Up/Down opens the list.
            Key key = Key.System == e.Key ? e.SystemKey : e.Key;
            if (key == Key.F4) return true;
            return (key == Key.Up || key == Key.Down) && (ModifierKeys.Alt == (Keyboard.Modifiers & ModifierKeys.Alt));
        }
        
        #endregion
        #endregion
    }
}
