/*
 * Pairs one list element with its child items, forming a simple tree.
 */
namespace Obdenix.Runtime.RuntimePageControls;

public class TreeItem
{
    public ListElement Element { get; set; }
    public List<TreeItem> Children { get; set; } = new();
}
