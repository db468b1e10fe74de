/*
 * Check box mock with checked and enabled flags, both starting false, and text starting as an
 * empty string.
 */
using Obdenix.Designer.Core;
using System.Windows;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class CheckBoxMock : FrameworkElementMock
    {
        [MockDisplay("Loc _General_IsChecked")]
        public bool IsChecked { get; set; }

        [MockDisplay("Loc _General_IsEnabled")]
        public bool IsEnabled { get; set; }

        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;
    }
}
