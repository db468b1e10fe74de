namespace Obdenix.Designer.Controls
{
    public delegate void ControlDragStartedEventHandler(object sender, ControlDragStartedEventArgs e);

    public delegate void ControlDragDeltaEventHandler(object sender, ControlDragDeltaEventArgs e);

    /// <summary>
    /// The handler of <see cref="DraggableControl.DragCompleted"/>; the Designer's own, with its
    /// <see cref="ControlDragCompletedEventArgs"/> (not the building blocks' delegate of that name).
    /// </summary>
    public delegate void ElementDragCompletedEventHandler(object sender, ControlDragCompletedEventArgs e);

    public delegate void ConnectionSelectorPopupClosedHandler(object sender, ConnectionSelectorPopupClosedEventArgs e);
}
