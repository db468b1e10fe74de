using System;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This chrome can be used to highlight a block.
/// </summary>
/// <remarks>
/// A chrome is a control overlaid the block which can be used to indicate block selection and drag and drop operations.
/// </remarks>
public abstract class WorkspaceChrome : TemplatedControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceChrome"/> class.
    /// </summary>
    /// <param name="block">The block to be decorated.</param>
    public WorkspaceChrome(Block block)
    {
        // A chrome is unusable without a block, so null is rejected here.
        Block = block.GetOrThrowIfNull(nameof(block));
    }

    /// <summary>
    /// Gets the block associated with the chrome.
    /// </summary>
    /// <value>
    /// The block.
    /// </value>
    public Block Block { get; }

    /// <summary>
    /// Initializes the template.
    /// </summary>
    protected override void InitializeTemplate()
    {
        // Subscribing here means the chrome only starts following layout changes once its template
        // exists, so UpdateVisual can rely on template parts.
        Block.LayoutUpdated += OnControlLayoutUpdated;
    }

    /// <summary>
    /// Handles the <see cref="FrameworkElement.LayoutUpdated" /> event of the control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected virtual void OnControlLayoutUpdated(object sender, EventArgs e)
    {
        UpdateVisual();
    }
}
