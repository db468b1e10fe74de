namespace Obdenix.Designer.Controls
{
    using System.Windows;

    /// <summary>
    /// An empty element that keeps a gap between two blocks of a dialog.
    /// </summary>
    public class PbSpacer : FrameworkElement
    {
        static PbSpacer()
        {
            HeightProperty.OverrideMetadata(typeof(PbSpacer), new FrameworkPropertyMetadata(10d));
        }
    }
}
