using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The text block that shows an item's name in the explorer and block trees; the tree code
    /// finds it in an item's template to mark a dragged item bold and to line up the margins.
    /// </summary>
    internal class HighlightingTextBlock : TextBlock
    {
    }
}
