namespace Obdenix.Designer.Controls
{
    public delegate void ControlDragStartedEventHandler(object sender, ControlDragStartedEventArgs e);

    public delegate void ControlDragDeltaEventHandler(object sender, ControlDragDeltaEventArgs e);

    public delegate void ConnectionSelectorPopupClosedHandler(object sender, ConnectionSelectorPopupClosedEventArgs e);
}
