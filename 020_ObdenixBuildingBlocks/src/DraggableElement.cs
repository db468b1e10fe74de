using System;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks;


/// <summary>
/// Base class that adds drag and resize functionality to UI elements.
/// </summary>
public class DraggableElement : FrameworkElement
{
    #region Properties

    /// <summary>
    /// When true, a drag starts on any pointer movement at all, with no system drag threshold, and
    /// the element keeps full opacity while it moves.
    /// </summary>
    public static readonly DependencyProperty IsResizeModeProperty = DependencyProperty.Register(
        "IsResizeMode",
        typeof(bool),
        typeof(DraggableElement),
        new FrameworkPropertyMetadata(false));

    /// <summary>
    /// DependencyProperty for the IsResizeMode property.
    /// </summary>
    public bool IsResizeMode
    {
        get => (bool)GetValue(IsResizeModeProperty);
        set => SetValue(IsResizeModeProperty, value);
    }

    /// <summary>
    /// The key stays with the class so that only DraggableElement and derived classes can set
    /// IsDragging; outside code can only read it.
    /// </summary>
    public static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(IsDragging),
        typeof(bool),
        typeof(DraggableElement),
        new FrameworkPropertyMetadata(false, OnIsDraggingPropertyChanged));

    public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;
    /// <summary>
    /// DependencyProperty for the IsDragging property.
    /// </summary>
    public bool IsDragging
    {
        get => (bool)GetValue(IsDraggingProperty);
        protected set => SetValue(IsDraggingPropertyKey, value);
    }

    /// <summary>
    /// Called when the value of the IsDragging property changes. Raises routed events accordingly.
    /// </summary>
    /// <param name="d">The dependency object that holds the IsDragging property.</param>
    /// <param name="e">Information about the changed IsDragging property value.</param>
    private static void OnIsDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DraggableElement)d).OnIsDraggingChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// Runs on every change of IsDragging, including the reset to false from CancelDrag or from a
    /// release of the left button during a move.
    /// </summary>
    protected virtual void OnIsDraggingChanged(bool oldValue, bool newValue) { }

    #endregion

    #region DragStartedEvent

    /// <summary>
    /// Occurs when the left mouse button is pressed while the mouse is over this DraggableElement, 
    /// and then the mouse is moved beyond the drag threshold.
    /// </summary>
    public event ElementDragStartedEventHandler DragStarted
    {
        add
        {
            AddHandler(DragStartedEvent, value);
        }
        remove
        {
            RemoveHandler(DragStartedEvent, value);
        }
    }
    public static readonly RoutedEvent DragStartedEvent = EventManager.RegisterRoutedEvent(
        "DragStarted",
        RoutingStrategy.Bubble,
        typeof(ElementDragStartedEventHandler),
        typeof(DraggableElement));

    /// <summary>
    /// Raise the DragStarted event on this DraggableElement.
    /// </summary>
    /// <param name="horizontalOffset">The horizontal position of the cursor within this DraggableElement when the drag occurred.</param>
    /// <param name="verticalOffset">The vertical position of the cursor within this DraggableElement when the drag occurred.</param>
    public void RaiseDragStarted(
        double horizontalOffset,
        double verticalOffset,
        MouseEventArgs mouseInfo)
    {
        // The offsets are the press position inside this element, not the distance moved, so a
        // handler can keep the grab point under the cursor.
        var args = new ElementDragStartedEventArgs(
            DragStartedEvent,
            this,
            horizontalOffset,
            verticalOffset,
            mouseInfo);
        OnDragStarted(args);
    }

    /// <summary>
    /// Raises the DragStarted routed event.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected virtual void OnDragStarted(ElementDragStartedEventArgs e)
    {
        RaiseEvent(e);
    }

    #endregion

    #region DragDelta

    public event ElementDragDeltaEventHandler DragDelta
    {
        add
        {
            AddHandler(DragDeltaEvent, value);
        }
        remove
        {
            RemoveHandler(DragDeltaEvent, value);
        }
    }
    public static readonly RoutedEvent DragDeltaEvent = EventManager.RegisterRoutedEvent(
        "DragDelta",
        RoutingStrategy.Bubble,
        typeof(ElementDragDeltaEventHandler),
        typeof(DraggableElement));

    /// <summary>
    /// Raises the DragDelta routed event on this DraggableElement.
    /// </summary>
    /// <param name="horizontalChange">The horizontal change distance that has been detected.</param>
    /// <param name="verticalChange">The vertical change distance that has been detected.</param>
    public void RaiseDragDelta(double horizontalChange, double verticalChange, MouseEventArgs mouseInfo)
    {
        // The change is measured from the press point in element coordinates, so each event
        // carries the running total, not the step since the last event.
        var args = new ElementDragDeltaEventArgs(
            DragDeltaEvent,
            this,
            horizontalChange,
            verticalChange,
            mouseInfo);
        OnDragDelta(args);
    }

    /// <summary>
    /// Raises the DragDelta routed event.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected virtual void OnDragDelta(ElementDragDeltaEventArgs e)
    {
        RaiseEvent(e);
    }
    #endregion

    #region DragCompletedEvent

    public event ElementDragCompletedEventHandler DragCompleted
    {
        add
        {
            AddHandler(DragCompletedEvent, value);
        }
        remove
        {
            RemoveHandler(DragCompletedEvent, value);
        }
    }
    public static readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent(
        "DragCompleted",
        RoutingStrategy.Bubble,
        typeof(ElementDragCompletedEventHandler),
        typeof(DraggableElement));

    /// <summary>
    /// Raises the DragCompleted routed event on this DraggableElement.
    /// </summary>
    /// <param name="horizontalChange">The total horizontal change that has been detected.</param>
    /// <param name="verticalChange">The total vertical change that has been detected.</param>
    /// <param name="canceled">True if the drag was aborted.</param>
    public void RaiseDragCompleted(double horizontalChange, double verticalChange, bool canceled, MouseEventArgs mouseInfo)
    {
        // The change is measured in screen coordinates from the press point, so it stays correct
        // even if the element has moved while being dragged.
        var args = new ElementDragCompletedEventArgs(
            DragCompletedEvent,
            this,
            horizontalChange,
            verticalChange,
            canceled,
            mouseInfo);
        OnDragCompleted(args);
    }

    /// <summary>
    /// Raises the DragCompleted routed event.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected virtual void OnDragCompleted(ElementDragCompletedEventArgs e)
    {
        RaiseEvent(e);
    }

    #endregion

    #region Mouse Handling

    /// <summary>
    /// Static constructor that adds mouse tracking related event handlers.
    /// </summary>
    static DraggableElement()
    {
        // The element does not take keyboard focus by default; the Focus call at drag start only
        // succeeds if a style or caller sets Focusable.
        UIElement.FocusableProperty.OverrideMetadata(typeof(DraggableElement),
            new FrameworkPropertyMetadata(false));
        // A class handler sees every lost capture, including capture taken by another element or
        // by the window losing activation.
        EventManager.RegisterClassHandler(typeof(DraggableElement),
            Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
    }

    private bool _dragStarted = false;

    /// <summary>
    /// NaN in X means no press is pending; OnMouseMove checks only X to decide whether drag
    /// detection may run.
    /// </summary>
    private Point _startPosition = new Point(double.NaN, double.NaN);

    private Point _startScreenPosition = new Point(double.NaN, double.NaN);

    private Point _previousScreenPosition = new Point(double.NaN, double.NaN);

    /// <summary>
    /// Resets the start position for detecting the beginning of a drag.
    /// </summary>
    public void ResetDragData()
    {
        // Only the press data is cleared; the screen positions are kept because they are
        // overwritten at the next drag start.
        _dragStarted = false;
        _startPosition.X = Double.NaN;
        _startPosition.Y = Double.NaN;
    }

    /// <summary>
    /// Cancels dragging the element.
    /// </summary>
    public void CancelDrag(MouseEventArgs e)
    {
        // Doing nothing when no drag is running lets this be called both from the lost-capture
        // handler and from failed event raises.
        if (IsDragging)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            IsDragging = false;
            // This undoes the 0.7 opacity set at drag start. A resize drag never lowered it, so
            // setting 1.0 changes nothing there.
            Opacity = 1.0;
            bool raiseCompleted = _dragStarted;
            ResetDragData();
            if (raiseCompleted)
                RaiseDragCompleted(
                    _previousScreenPosition.X - _startScreenPosition.X,
                    _previousScreenPosition.Y - _startScreenPosition.Y,
                    true,
                    e);
        }
    }

    private static void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        DraggableElement thumb = (DraggableElement)sender;

        // ReleaseMouseCapture in the normal button-up path also raises LostMouseCapture, but
        // IsDragging is already set to false by then, so CancelDrag does nothing.
        if (Mouse.Captured != thumb)
        {
            thumb.CancelDrag(e);
        }
    }

    /// <summary>
    /// Called before the MouseLeftButtonDown event occurs.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        _startPosition = e.GetPosition(this);
        base.OnMouseLeftButtonDown(e);
    }

    /// <summary>
    /// Called before the MouseLeftButtonUp event occurs.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        // The press data is cleared first so that no MouseMove after the release can start a new
        // drag.
        ResetDragData();
        if (IsMouseCaptured)
        {
            if (IsDragging)
            {
                e.Handled = true;
                // IsDragging is not set to false here; the LostMouseCapture raised by this release
                // goes to CancelDrag, which sets it false and restores opacity before
                // DragCompleted is raised.
                ReleaseMouseCapture();
                var currentPoint = PointToScreen(e.GetPosition(this));
                RaiseDragCompleted(currentPoint.X - _startScreenPosition.X, currentPoint.Y - _startScreenPosition.Y, false, e);
            }
        }
        base.OnMouseLeftButtonUp(e);
    }

    /// <summary>
    /// Called before the MouseMove event occurs. When dragging is not yet started, this method checks
    /// if the mouse was moved too much (which would trigger a drag to start). When dragging has started,
    /// afterwards the mouse move events are being tracked.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        // The base handler runs first, so a handler that marks the event as handled stops drag
        // detection and delta events for this move.
        base.OnMouseMove(e);
        if (!e.Handled)
        {
            if (!_startPosition.X.Equals(Double.NaN))
            {
                Point currentPoint = e.GetPosition(this);

                // check if we have to start the drag operation
                if (!IsDragging)
                {
                    // Zero thresholds in resize mode mean even a one-pixel move starts the resize.
                    var horizontalDragThreshold = IsResizeMode ? 0.0 : SystemParameters.MinimumHorizontalDragDistance;
                    var verticalDragThreshold = IsResizeMode ? 0.0 : SystemParameters.MinimumVerticalDragDistance;
                    // Start minus current gives a vector with the opposite sign to the movement;
                    // only its size is used here.
                    Vector dragDelta = _startPosition - currentPoint;

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if ((Math.Abs(dragDelta.X) > horizontalDragThreshold ||
                            Math.Abs(dragDelta.Y) > verticalDragThreshold))
                        {
                            e.Handled = true;
                            IsDragging = true;
                            if (!IsResizeMode)
                            {
                                Opacity = 0.7;

                            }
                            Focus();
                            // Capture keeps move and up events coming to this element while the
                            // pointer is outside it. Losing the capture later ends the drag
                            // through OnLostMouseCapture.
                            CaptureMouse();

                            _dragStarted = true;
                            // the drag operation is canceled in case raising the event fails
                            var startScreenPoint = PointToScreen(_startPosition);
                            _startScreenPosition = startScreenPoint;
                            _previousScreenPosition = _startScreenPosition;
                            Boolean success = false;
                            try
                            {
                                // If a DragStarted handler throws, the finally block cancels the
                                // drag and the exception still propagates.
                                RaiseDragStarted(_startPosition.X, _startPosition.Y, e);
                                success = true;
                            }
                            finally
                            {
                                if (!success)
                                    CancelDrag(e);
                            }
                        }
                    }
                }
                // dragging has started, raise drag delta events accordingly
                if (IsDragging && _dragStarted)
                {
                    // check if mouse button is still pressed (that should be covered by calling CancelDrag() 
                    // in the lostmousecacpture event)
                    if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
                    {
                        // Releasing the capture here ends the drag through OnLostMouseCapture,
                        // which raises DragCompleted as canceled.
                        if (e.MouseDevice.Captured == this)
                            ReleaseMouseCapture();
                        IsDragging = false;
                        ResetDragData();
                        return;
                    }

                    var currentScreenPoint = PointToScreen(currentPoint);
                    // Screen positions are compared, so an element that moves under a still cursor
                    // raises no delta. For example, press at (10,10) and move to (14,10): the
                    // first delta is (4,0).
                    if (currentScreenPoint != _previousScreenPosition)
                    {
                        _previousScreenPosition = currentScreenPoint;
                        e.Handled = true;
                        Boolean success = false;
                        try
                        {
                            RaiseDragDelta(
                                currentPoint.X - _startPosition.X,
                                currentPoint.Y - _startPosition.Y,
                                e);
                            success = true;
                        }
                        finally
                        {
                            if (!success)
                                CancelDrag(e);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
