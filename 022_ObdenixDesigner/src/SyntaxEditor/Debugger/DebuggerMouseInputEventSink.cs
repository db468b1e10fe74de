/*
 * Lets a click in the editor's indicator margin remove breakpoints from the clicked line or add
 * one there, and raises BreakpointUpdated for each change. All the work happens in
 * OnViewMouseDown, and every pointer-sink interface method is empty.
 */
namespace Obdenix.Designer.SyntaxEditor.Debugger;

using System.Windows.Input;
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;

internal class DebuggerMouseInputEventSink : IEditorViewPointerInputEventSink
{
    public event EventHandler BreakpointUpdated;
    protected virtual void OnViewMouseDown(IEditorView view, MouseButtonEventArgs e)
    {
        if (e is not null && !e.Handled)
        {
            IHitTestResult hitTestResult = view.SyntaxEditor.HitTest(e.GetPosition(view.VisualElement));

            // Only clicks on the margin keyed "Indicator" affect breakpoints. Clicks elsewhere,
            // and events already marked handled, are left alone.
            if (hitTestResult.Type == HitTestResultType.ViewMargin && ((IKeyedObject)hitTestResult.ViewMargin).Key == "Indicator")
            {
                // Terminate if we are not over a valid view line
                if (hitTestResult.ViewLine is null)
                    return;

                // Remove any existing breakpoints before
                int result = view.SyntaxEditor.Document.IndicatorManager.Breakpoints.RemoveAll(tr =>
                {
                    // Each breakpoint's start offset is translated to the current snapshot before
                    // the test, so breakpoints created on older document versions still match the
                    // clicked line.
                    TextRange range = hitTestResult.ViewLine.TextRange;
                    return range.IntersectsWith(tr.VersionRange.Translate(view.CurrentSnapshot).StartOffset);
                });

                bool bNotify = true;
                // A click on a line that has breakpoints only removes them. A new one is toggled
                // on through the helper only when nothing was removed, and the helper's return
                // value decides whether listeners are notified.
                if (result == 0)
                {
                    bNotify = DebuggerSyntaxEditorHelper.ToggleBreakpoint(new TextSnapshotOffset(hitTestResult.Snapshot, hitTestResult.Offset));
                }

                if (BreakpointUpdated is not null && bNotify)
                {
                    BreakpointUpdated(this, new EventArgs());
                }
            }
        }
    }

    public void NotifyPointerEntered(IEditorView view, InputPointerEventArgs e)
    {
    }

    public void NotifyPointerExited(IEditorView view, InputPointerEventArgs e)
    {
    }

    public void NotifyPointerHovered(IEditorView view, InputPointerEventArgs e)
    {
    }

    public void NotifyPointerMoved(IEditorView view, InputPointerEventArgs e)
    {
    }

    public void NotifyPointerPressed(IEditorView view, InputPointerButtonEventArgs e)
    {
    }

    public void NotifyPointerReleased(IEditorView view, InputPointerButtonEventArgs e)
    {
    }

    public void NotifyPointerWheel(IEditorView view, InputPointerWheelEventArgs e)
    {
    }
}
