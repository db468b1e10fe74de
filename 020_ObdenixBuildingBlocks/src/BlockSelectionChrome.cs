using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Obdenix.BuildingBlocks;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This chrome is used to chrown the block, in order to display the selection feedback.
/// </summary>
public class BlockSelectionChrome : WorkspaceChrome
{
    /// <summary>
    /// Registers this type as its own default style key so a theme style for it supplies the
    /// template.
    /// </summary>
    static BlockSelectionChrome()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BlockSelectionChrome),
            new FrameworkPropertyMetadata(typeof(BlockSelectionChrome)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BlockSelectionChrome" /> class.
    /// </summary>
    /// <param name="block">The block to be decorated.</param>
    public BlockSelectionChrome(Block block) : base(block)
    {
        // Geometry is captured here because the template part does not exist yet; it is applied
        // once the template is initialized.
        Geometry = Block.GetOutlineGeometryInfo()?.BlockOutlineWithInternals;
    }

    /// <summary>
    /// Gets or sets the block path. Templates should contain an appropriately named element.
    /// </summary>
    /// <value>
    /// The block path.
    /// </value>
    protected Path BlockPath { get; set; }

    /// <summary>
    /// Gets or sets the geometry.
    /// </summary>
    /// <value>
    /// The geometry.
    /// </value>
    protected Geometry Geometry { get; set; }

    /// <summary>
    /// Initializes the template.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // Templates must contain a Path named "BlockPath", otherwise the later assignments to it
        // fail.
        BlockPath = GetTemplateChild("BlockPath") as Path;

        if (Geometry is not null)
        {
            BlockPath.Data = Geometry;
        }
    }

    /// <summary>
    /// Updates the visual.
    /// </summary>
    protected override void UpdateVisual()
    {
        // The outline is rebuilt only when the block flags a change, and the flag is cleared
        // afterwards so each layout pass does not rebuild it again.
        if (Block.HasOutlineGeometryChanged())
        {
            var newGeometry = Block.GetOutlineGeometryInfo()?.BlockOutlineWithInternals;
            BlockPath.Data = newGeometry;
            Block.SetOutlineGeometryChanged(false);
        }

        // The chrome covers the whole workspace, so the path is shifted by the block's offset
        // within the workspace to sit over the block.
        var positionInWorkspace = Block.TranslatePoint(new Point(0, 0), Block.Workspace);

        BlockPath.Margin = new Thickness(positionInWorkspace.X, positionInWorkspace.Y, 0, 0);
    }
}
