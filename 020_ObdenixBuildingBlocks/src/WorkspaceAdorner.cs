using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This adorner is the base class for all adorners within a workspace.
/// </summary>
public abstract class WorkspaceAdorner : Adorner
{
    /// <summary>Initializes a new instance of the <see cref="WorkspaceAdorner" /> class.</summary>
    /// <param name="adornedControl">The adorned control.</param>
    public WorkspaceAdorner(UIElement adornedControl)
        : base(adornedControl)
    {
        // Children must live in a VisualCollection parented to this adorner and be exposed through
        // the overrides below, or WPF never renders them.
        Visuals = new VisualCollection(this);
        // Snapping keeps thin chrome outlines crisp instead of blurred across pixel edges.
        SnapsToDevicePixels = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceAdorner"/> class.
    /// </summary>
    /// <param name="adornedControl">The displayed control.</param>
    /// <param name="workspace">The workspace to work with.</param>
    public WorkspaceAdorner(UIElement adornedControl, Workspace workspace)
        : this(adornedControl)
        => Workspace = workspace.GetOrThrowIfNull(nameof(workspace));

    /// <summary>
    /// Gets the workspace the adorner belongs to.
    /// </summary>
    /// <value>
    /// The workspace.
    /// </value>
    protected Workspace Workspace { get; }

    /// <summary>
    /// Gets the visual collection containing the visual children.
    /// </summary>
    /// <value>The visual child collection maintained by this adorner.</value>
    protected VisualCollection Visuals { get; }

    /// <summary>
    /// Gets the number of visual child elements within this element.
    /// </summary>
    /// <value>The visual children count.</value>
    protected override int VisualChildrenCount => Visuals.Count;

    /// <summary>
    /// Overrides <see cref="M:System.Windows.Media.Visual.GetVisualChild(System.Int32)" />, and returns a child at the specified index from a collection of child elements.
    /// </summary>
    /// <param name="index">The zero-based index of the requested child element in the collection.</param>
    /// <returns>
    /// The requested child element. This should not return <see langword="null" /> - if the provided index is less than zero or larger than the collection, an <see cref="T:System.ArgumentOutOfRangeException" /> is thrown.
    /// </returns>
    protected override Visual GetVisualChild(int index) => Visuals[index];

    /// <summary>Implements any custom measuring behavior for the adorner.</summary>
    /// <param name="constraint">A size to constrain the adorner to.</param>
    /// <returns>A <see cref="T:System.Windows.Size" /> object representing the amount of layout space needed by the adorner.</returns>
    /// <inheritdoc cref="!:https://learn.microsoft.com/en-us/dotnet/desktop/wpf/advanced/custom-layout#measurement-pass" />
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Roslynator", "RCS1163:Unused parameter.", Justification = "Part of the base method override.")]
    protected override Size MeasureOverride(Size constraint)
    {
        // trying to set the size to Infinity results in an exception
        // -> use the adorned element's RenderSize

        var adornedControlRenderSize = AdornedElement.RenderSize;

        // Children are measured against the adorned element's size because measuring with an
        // infinite constraint throws.
        foreach (UIElement item in Visuals)
        {
            item.Measure(adornedControlRenderSize);
        }

        return adornedControlRenderSize;
    }

    /// <summary>Implements any custom arranging behavior for the adorner.</summary>
    /// <param name="arrangeBounds">The final area within the parent that the adorner should use to arrange itself and its children.</param>
    /// <returns>A <see cref="T:System.Windows.Size" /> object representing the amount of layout space needed by the adorner.</returns>
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        foreach (UIElement item in Visuals)
        {
            // Every child spans the full arrange area from the origin; chromes place their content
            // themselves, for example through a margin.
            item.Arrange(new Rect(new Point(0, 0), arrangeBounds));
        }

        return arrangeBounds;
    }
}
