namespace Obdenix.Designer.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The dock panel that holds a dialog's content.
    /// </summary>
    public class PbDockPanel : DockPanel
    {
    }
}
