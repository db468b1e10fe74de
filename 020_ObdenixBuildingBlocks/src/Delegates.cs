/*
 * Declares the delegate signatures for block, variable, workspace, drag, zoom and text-field
 * events, plus three parameterless callbacks that return a value on demand. Most follow the
 * (sender, args) event pattern, each with its own args type, so a handler sees both the raising
 * object and event-specific data.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public delegate void BlockAddedEventHandler(object sender, BlockAddedEventArgs e);


    public delegate void BlockChangedEventHandler(object sender, BlockChangedEventArgs e);


    public delegate void BlockMovedEventHandler(object sender, BlockMovedEventArgs e);


    public delegate void BlockRemovedEventHandler(object sender, BlockRemovedEventArgs e);


    /// <summary>
    /// Unlike the other handlers, this one receives only the event data and no sender.
    /// </summary>
    public delegate void ChangeListener(System.EventArgs e);


    public delegate void CommentTextChangedEventHandler(object sender, CommentTextChangedRoutedEventArgs e);


    public delegate void DateChangedEventHandler(object sender, DateChangedRoutedEventArgs e);


    public delegate void ElementDragCompletedEventHandler(object sender, ElementDragCompletedEventArgs e);


    public delegate void ElementDragDeltaEventHandler(object sender, ElementDragDeltaEventArgs e);


    public delegate void ElementDragStartedEventHandler(object sender, ElementDragStartedEventArgs e);


    /// <summary>
    /// This and the next two callbacks take no arguments; the comment and warning callbacks return
    /// a string, and the zoom callback returns a double.
    /// </summary>
    public delegate string GetCommentTextCallback();


    public delegate string GetWarningTextCallback();


    public delegate double GetZoomLevelCallback();


    public delegate void LinkTextChangedEventHandler(object sender, LinkTextChangedRoutedEventArgs e);


    public delegate void LinkTextClickedEventHandler(object sender, LinkTextClickedRoutedEventArgs e);


    public delegate void MultipleBlocksRemovedEventHandler(object sender, MultipleBlocksRemovedEventArgs e);


    public delegate void VariableCreatedEventHandler(object sender, VariableCreatedEventArgs e);


    public delegate void VariableRemovedEventHandler(object sender, VariableRemovedEventArgs e);


    public delegate void VariableRenamedEventHandler(object sender, VariableRenamedEventArgs e);


    public delegate void WorkspaceClearedEventHandler(object sender, WorkspaceClearedEventArgs e);


    public delegate void WorkspaceLoadedEventHandler(object sender, WorkspaceLoadedEventArgs e);


    public delegate void ZoomChangedEventHandler(object sender, ZoomChangedEventArgs e);
}
