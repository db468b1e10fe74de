using System.Windows;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This adorner can be used to display the block selection chrome.
/// It simply forwards the block given.
/// </summary>
public class BlockSelectionAdorner : WorkspaceAdorner
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BlockSelectionAdorner" /> class.
    /// </summary>
    /// <param name="adornedControl">The UI element adorned.</param>
    /// <param name="block">The block to be displayed.</param>
    public BlockSelectionAdorner(UIElement adornedControl, Block block)
        : base(adornedControl, block?.Workspace)
    {
        // The chrome draws the selection outline; the adorner only hosts it as its single visual
        // child.
        Visuals.Add(new BlockSelectionChrome(block));
    }
}
