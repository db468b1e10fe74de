using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The text box the Designer's dialogs use; it keeps the text box's own look and behaviour.
    /// </summary>
    public class ValriMexTextBox : TextBox
    {
    }

    /// <summary>
    /// The toggle button the Designer's dialogs use; it keeps the toggle button's own look and
    /// behaviour.
    /// </summary>
    public class ValriMexToggleButton : ToggleButton
    {
    }
}
