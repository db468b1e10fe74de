/*
 * Abstract base for a template control that draws around a DesignerControl: it calls UpdateVisual
 * whenever that control's layout updates, subscribing in InitializeTemplate and unsubscribing in
 * Dispose.
 */
using System;
using Obdenix.Common;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls;

internal abstract class DesignerChrome(DesignerControl control) : TemplateControl, IDisposable
{
    private Designer _designer;
    private DesignerSurface _surface;

    public DesignerControl Control { get; } = control.GetOrThrowIfNull(nameof(control));

    /// <summary>
    /// Looked up on first use and cached; a null result is looked up again on the next access.
    /// </summary>
    public Designer ContainingDesigner => _designer ??= Control.GetDesigner();

    public DesignerSurface ContainingSurface => _surface ??= ContainingDesigner?.GetSurface();

    protected override void InitializeTemplate()
    {
        Control.LayoutUpdated += OnControlLayoutUpdated;
    }

    protected virtual void OnControlLayoutUpdated(object sender, EventArgs e)
    {
        UpdateVisual();
    }

    public virtual void Dispose()
    {
        Control.LayoutUpdated -= OnControlLayoutUpdated;
    }
}
