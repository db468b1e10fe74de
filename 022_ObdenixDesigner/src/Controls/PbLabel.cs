namespace Obdenix.Designer.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The caption label of the Designer's dialogs.
    /// </summary>
    public class PbLabel : Label
    {
    }
}
