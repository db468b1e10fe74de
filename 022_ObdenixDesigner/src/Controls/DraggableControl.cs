/*
 * Turns a left-button press, a move past the drag thresholds and a release into the bubbling
 * routed events DragStarted, DragDelta and DragCompleted. OnMouseLeftButtonDown arms a drag by
 * storing the press point. OnMouseMove starts the drag once the pointer moves far enough: it
 * captures the mouse, dims the control to 0.7 opacity and raises DragStarted, then raises
 * DragDelta for each move to a new screen point. OnMouseLeftButtonUp ends the drag with a
 * DragCompleted that is not canceled. CancelDrag is reached from lost capture or from a throwing
 * handler; it undoes the drag state and may report a canceled DragCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    public class DraggableControl : Control
    {
        /// <summary>
        /// The key is public, but the IsDragging setter is protected. Each change passes through
        /// OnIsDraggingPropertyChanged to the virtual OnIsDraggingChanged.
        /// </summary>
        public static readonly DependencyPropertyKey IsDraggingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsDragging", typeof(bool), typeof(DraggableControl), new FrameworkPropertyMetadata(false, OnIsDraggingPropertyChanged));
        public static readonly DependencyProperty IsDraggingProperty =
            IsDraggingPropertyKey.DependencyProperty;

        /// <summary>
        /// True from the moment the threshold is crossed until ResetDragData runs. CancelDrag reads
        /// it to decide whether a DragCompleted is owed.
        /// </summary>
        bool _dragStarted;
        /// <summary>
        /// NaN in X means no press is armed. OnMouseMove tests this with Equals, because
        /// Double.Equals treats NaN as equal to NaN while == does not.
        /// </summary>
        Point _startPosition = new Point(Double.NaN, Double.NaN);
        /// <summary>
        /// Holds the screen position of the press, which is the origin for DragCompleted totals.
        /// </summary>
        Point _startScreenPosition;
        /// <summary>
        /// Holds the screen position of the last DragDelta. Moves that map to this same point are
        /// skipped, and a canceled DragCompleted measures up to this point.
        /// </summary>
        Point _previousScreenPosition;

        /// <summary>
        /// Both thresholds start at the system drag distances, and subclasses may set other values.
        /// </summary>
        protected double MinimumVerticalDragDistance { get; set; } = SystemParameters.MinimumVerticalDragDistance;
        protected double MinimumHorizontalDragDistance { get; set; } = SystemParameters.MinimumHorizontalDragDistance;

        /// <summary>
        /// Identifies the read only IsDragging dependency property
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            protected set { SetValue(IsDraggingPropertyKey, value); }
        }

        private static void OnIsDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DraggableControl)d).OnIsDraggingChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Fires when the IsDraggingPropertyKey changes
        /// </summary>
        protected virtual void OnIsDraggingChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Identifies the routed DragStarted event
        /// </summary>
        public static readonly RoutedEvent DragStartedEvent;

        /// <summary>
        /// Adds or removes a DragStarted event handler. The event
        /// fires when dragging starts on an element.
        /// </summary>
        public event ControlDragStartedEventHandler DragStarted
        {
            add { AddHandler(DragStartedEvent, value); }
            remove { RemoveHandler(DragStartedEvent, value); }
        }

        /// <summary>
        /// Raises the DragStarted event
        /// </summary>
        public void RaiseDragStarted(Point startPosition, double horizontalOffset, double verticalOffset, MouseEventArgs mouseInfo)
        {
            OnDragStarted(new ControlDragStartedEventArgs(DragStartedEvent, this, startPosition, horizontalOffset, verticalOffset, mouseInfo));
        }

        /// <summary>
        /// Fires the DragStarted event
        /// </summary>
        protected virtual void OnDragStarted(ControlDragStartedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the routed DragDelta event
        /// </summary>
        public static readonly RoutedEvent DragDeltaEvent;

        /// <summary>
        /// Adds or removes a DragDelta event handler. This event fires
        /// when the mouse is moved and the element changed position.
        /// </summary>
        public event ControlDragDeltaEventHandler DragDelta
        {
            add { AddHandler(DragDeltaEvent, value); }
            remove { RemoveHandler(DragDeltaEvent, value); }
        }

        /// <summary>
        /// Raised the DragDelta event
        /// </summary>
        public void RaiseDragDelta(double horizontalChange, double verticalChange, MouseEventArgs mouseInfo)
        {
            OnDragDelta(new ControlDragDeltaEventArgs(DragDeltaEvent, this, horizontalChange, verticalChange, mouseInfo));
        }

        /// <summary>
        /// Fires the DragDelta event
        /// </summary>
        protected virtual void OnDragDelta(ControlDragDeltaEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the routed DragCompleted event
        /// </summary>
        public static readonly RoutedEvent DragCompletedEvent;

        /// <summary>
        /// Adds or removes a DragCompleted event handler. This event
        /// fires when dragging on an element ends (mouse up or cancel).
        /// </summary>
        public event ElementDragCompletedEventHandler DragCompleted
        {
            add { AddHandler(DragCompletedEvent, value); }
            remove { RemoveHandler(DragCompletedEvent, value); }
        }

        /// <summary>
        /// Raises the DragCompleted event
        /// </summary>
        public void RaiseDragCompleted(double horizontalChange, double verticalChange, bool canceled, MouseEventArgs mouseInfo)
        {
            OnDragCompleted(new ControlDragCompletedEventArgs(DragCompletedEvent, this, horizontalChange, verticalChange, canceled, mouseInfo));
        }

        /// <summary>
        /// Fires the DragCompleted event
        /// </summary>
        protected virtual void OnDragCompleted(ControlDragCompletedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// The three events are registered as bubbling, so handlers on ancestors receive them. The
        /// class handler makes each instance react to lost mouse capture.
        /// </summary>
        static DraggableControl()
        {
            DragStartedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragStarted",
                    RoutingStrategy.Bubble,
                    typeof(ControlDragStartedEventHandler),
                    typeof(DraggableControl));

            DragDeltaEvent =
                EventManager.RegisterRoutedEvent(
                    "DragDelta",
                    RoutingStrategy.Bubble,
                    typeof(ControlDragDeltaEventHandler),
                    typeof(DraggableControl));

            DragCompletedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragCompleted",
                    RoutingStrategy.Bubble,
                    typeof(ElementDragCompletedEventHandler),
                    typeof(DraggableControl));

            // Not focusable by default
            FocusableProperty.OverrideMetadata(typeof(DraggableControl),
                new FrameworkPropertyMetadata(false));

            EventManager.RegisterClassHandler(typeof(DraggableControl), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
        }

        /// <summary>
        /// Resets all the drag data after a mouse up.
        /// </summary>
        public void ResetDragData()
        {
            // Only the armed press and the started flag are cleared; IsDragging, capture and
            // opacity are left to the caller.
            _dragStarted = false;
            _startPosition.X = Double.NaN;
            _startPosition.Y = Double.NaN;
        }

        /// <summary>
        /// Cancels a drag action
        /// </summary>
        public void CancelDrag(MouseEventArgs e)
        {
            if (IsDragging)
            {
                // Opacity goes back from the 0.7 set when the drag began. DragCompleted is
                // raised here as canceled when a drag had started.
                bool raiseCompleted = _dragStarted;
                ResetDragData();
                if (IsMouseCaptured) ReleaseMouseCapture();
                IsDragging = false;
                Opacity = 1;
                if (raiseCompleted)
                {
                    // Totals run to the last DragDelta point, not to the pointer's current
                    // position. Example: a start screen point of (100,200) and a last delta point
                    // of (130,190) report (30,-10) with canceled set.
                    RaiseDragCompleted(_previousScreenPosition.X - _startScreenPosition.X, _previousScreenPosition.Y - _startScreenPosition.Y, true, e);
                }
            }
        }

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            var draggable = (DraggableControl)sender;
            // The drag is canceled only when capture is no longer on this control. CancelDrag
            // itself does nothing unless IsDragging is true.
            if (Mouse.Captured != draggable)
            {
                draggable.CancelDrag(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Recording the point arms the drag; nothing more happens until the pointer moves.
            _startPosition = e.GetPosition(this);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // ResetDragData runs first, so a press released without a drag just disarms. When a
            // drag is under way, ReleaseMouseCapture leads through OnLostMouseCapture to
            // CancelDrag, which clears IsDragging and opacity. Because _dragStarted is already
            // false, that path raises no second DragCompleted.
            ResetDragData();
            if (IsMouseCaptured && IsDragging)
            {
                e.Handled = true;
                ReleaseMouseCapture();
                var movePoint = PointToScreen(e.GetPosition(this));
                // Example: a start screen point of (100,200) and a release at (160,230) report
                // (60,30), not canceled.
                RaiseDragCompleted(movePoint.X - _startScreenPosition.X, movePoint.Y - _startScreenPosition.Y, false, e);
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Middle-button moves, and left-button moves with Left Alt held, return before any
            // drag logic. No drag starts from them, and a running drag gets no DragDelta.
            if (e.MiddleButton == MouseButtonState.Pressed ||
                (e.LeftButton == MouseButtonState.Pressed && Keyboard.IsKeyDown(Key.LeftAlt)))
            {
                return;
            }

            base.OnMouseMove(e);

            // Moves already handled and moves with no armed press are ignored.
            if (!e.Handled && !_startPosition.X.Equals(Double.NaN))
            {
                var currentPosition = e.GetPosition(this);

                if (!IsDragging)
                {
                    // The delta is start minus current, and Math.Abs makes its direction
                    // irrelevant. Example: with both thresholds at 4, moving from (10,10) to
                    // (15,11) gives (-5,-1), and 5 > 4 starts the drag.
                    var delta = _startPosition - currentPosition;
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (Math.Abs(delta.X) > MinimumHorizontalDragDistance ||
                            Math.Abs(delta.Y) > MinimumVerticalDragDistance)
                        {
                            e.Handled = true;

                            // IsDragging is set before capture is taken, so CancelDrag, which
                            // capture changes can reach, sees a drag in progress.
                            IsDragging = true;
                            Opacity = 0.7;
                            Focus();
                            CaptureMouse();
                            _dragStarted = true;

                            // start event
                            var screenPosition = PointToScreen(this._startPosition);
                            _startScreenPosition = screenPosition;

                            _previousScreenPosition = screenPosition;
                            // If a DragStarted handler throws, the finally block cancels the drag
                            // before the exception moves on, releasing capture and restoring
                            // opacity.
                            bool cancelled = true;
                            try
                            {
                                // The press point is passed both as the start position and as the
                                // two offsets.
                                RaiseDragStarted(_startPosition, _startPosition.X, _startPosition.Y, e);
                                cancelled = false;
                            }
                            finally
                            {
                                if (cancelled)
                                {
                                    CancelDrag(e);
                                }
                            }
                        }
                    }
                }

                if (IsDragging && _dragStarted)
                {
                    // The button was released without this control getting the up event. Releasing
                    // the capture cancels the drag, which raises DragCompleted as canceled.
                    if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
                    {
                        if (Equals(e.MouseDevice.Captured, this))
                        {
                            ReleaseMouseCapture();
                        }
                        // IsDragging is also cleared here directly, which covers the case where
                        // capture was not held and so no cancel ran.
                        IsDragging = false;
                        ResetDragData();
                        return;
                    }

                    // Comparing in screen coordinates skips moves that leave the pointer at the
                    // same screen point.
                    var osPosition = PointToScreen(currentPosition);
                    if (osPosition != _previousScreenPosition)
                    {
                        _previousScreenPosition = osPosition;
                        e.Handled = true;

                        // A DragDelta handler that throws cancels the drag in the same way a
                        // throwing DragStarted handler does.
                        bool cancelled = true;
                        try
                        {
                            // Changes are measured from the press point in this control's own
                            // coordinates. Example: a press at (10,10) with the pointer at (40,25)
                            // gives (30,15).
                            RaiseDragDelta(currentPosition.X - _startPosition.X, currentPosition.Y - _startPosition.Y, e);
                            cancelled = false;
                        }
                        finally
                        {
                            if (cancelled)
                            {
                                CancelDrag(e);
                            }
                        }
                    }
                }
            }
        }
    }
}
