using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Maps WPF keys to the virtual keys and modifiers that the KeyPressed script event reports,
    /// and keys to the characters that the KeyInput script event collects.
    /// </summary>
    internal static class VirtualKeyHelper
    {
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState, StringBuilder buffer, int bufferSize, uint flags);

        /// <summary>False for a key that has no <see cref="VKeys"/> member.</summary>
        public static bool TryGetKey(Key key, out VKeys virtualKey)
        {
            virtualKey = (VKeys)KeyInterop.VirtualKeyFromKey(key);
            return key != Key.None && Enum.IsDefined(virtualKey);
        }

        public static bool TryGetModifier(ModifierKeys modifiers, out VKeyModifiers virtualModifier)
        {
            virtualModifier = VKeyModifiers.None;
            if (modifiers.HasFlag(ModifierKeys.Shift))
                virtualModifier |= VKeyModifiers.Shift;
            if (modifiers.HasFlag(ModifierKeys.Control))
                virtualModifier |= VKeyModifiers.Control;
            if (modifiers.HasFlag(ModifierKeys.Alt))
                virtualModifier |= VKeyModifiers.Alt;
            if (modifiers.HasFlag(ModifierKeys.Windows))
                virtualModifier |= VKeyModifiers.Windows;
            return true;
        }

        /// <summary>Keys that type a character: letters, digits, space, Return and the punctuation keys.</summary>
        public static bool IsValidInputKey(Key key) =>
            (key >= Key.A && key <= Key.Z)
            || (key >= Key.D0 && key <= Key.D9)
            || (key >= Key.NumPad0 && key <= Key.Divide)
            || (key >= Key.Oem1 && key <= Key.OemBackslash)
            || key == Key.Space
            || key == Key.Return;

        /// <summary>The character the key types with the current keyboard layout and state; Return gives '\r'.</summary>
        public static char GetCharFromKey(Key key)
        {
            if (key == Key.Return)
            {
                return '\r';
            }

            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            var keyState = new byte[256];
            GetKeyboardState(keyState);
            var buffer = new StringBuilder(2);
            var count = ToUnicode(virtualKey, MapVirtualKey(virtualKey, 0), keyState, buffer, buffer.Capacity, 0);
            return count > 0 ? buffer[0] : ' ';
        }
    }
}
