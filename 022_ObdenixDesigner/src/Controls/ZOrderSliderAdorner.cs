using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Obdenix;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A vertical "slider" shown above the controls of a selected z-order group, originating at the center of
    /// its controls. It represents the group's whole place in the current stack: dragging the thumb walks the
    /// group through its stack slots one step at a time, and on release the group is left at the
    /// slot it was dropped on.
    /// </summary>
    internal class ZOrderSliderAdorner : DesignerAdorner
    {
        private const double PanelWidth = 40;
        private const double PanelHeight = 180;
        private const double ThumbSize = 18;
        private const double TrackThickness = 4;

        private const string SelectionBlueColor = "#9FBDF4";

        /// <summary>Automation id of the dragged thumb, so it can be located via the accessibility tree.</summary>
        internal const string ThumbAutomationId = "ZOrderSlider_Thumb";

        private readonly DesignerControl[] _controls;
        private readonly int _count;
        private readonly int _currentGroupIndex;
        private readonly Action _onDragStarted;
        private readonly Func<int, bool> _onStep;
        private readonly Action _onDragCompleted;

        private readonly Grid _root;
        private readonly Border _panel;
        private readonly Canvas _track;
        private readonly Rectangle _trackLine;
        private readonly Thumb _thumb;
        private double _trackHeight;

        // The slot the thumb has been applied to so far - only ever changes one step at a time, via _onStep.
        private int _appliedSlot;
        private bool _dragging;

        public ZOrderSliderAdorner(Designer designer, UIElement surface, DesignerControl[] controls, int count, int currentGroupIndex,
            Action onDragStarted, Func<int, bool> onStep, Action onDragCompleted) : base(surface, designer)
        {
            _controls = controls.GetOrThrowIfNull(nameof(controls));
            _count = count;
            _currentGroupIndex = currentGroupIndex;
            _onDragStarted = onDragStarted;
            _onStep = onStep;
            _onDragCompleted = onDragCompleted;

            IsHitTestVisible = true;

            _trackLine = new Rectangle
            {
                Width = TrackThickness,
                Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(SelectionBlueColor)),
                RadiusX = TrackThickness / 2,
                RadiusY = TrackThickness / 2
            };
            _thumb = new Thumb
            {
                Width = ThumbSize,
                Height = ThumbSize,
                Cursor = Cursors.SizeNS,
                Template = CreateThumbTemplate()
            };
            AutomationProperties.SetAutomationId(_thumb, ThumbAutomationId);
            _thumb.DragStarted += OnThumbDragStarted;
            _thumb.DragDelta += OnThumbDragDelta;
            _thumb.DragCompleted += OnThumbDragCompleted;

            _track = new Canvas();
            _track.Children.Add(_trackLine);
            _track.Children.Add(_thumb);
            _track.SizeChanged += OnTrackSizeChanged;

            _panel = new Border
            {
                Width = PanelWidth,
                Height = PanelHeight,
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x2B, 0x2B, 0x2B)),
                Padding = new Thickness(0, 8, 0, 8),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Child = _track
            };

            _root = new Grid();
            _root.Children.Add(_panel);
            Visuals.Add(_root);

            ContainingSurface.LayoutUpdated += OnSurfaceLayoutUpdated;
        }

        private ControlTemplate CreateThumbTemplate()
        {
            var ellipse = new FrameworkElementFactory(typeof(Ellipse));
            ellipse.SetResourceReference(Shape.FillProperty, "OrangeStyleButtonBackground");
            return new ControlTemplate(typeof(Thumb)) { VisualTree = ellipse };
        }

        private void OnSurfaceLayoutUpdated(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // While dragging, the panel is not moved, so restacking the controls under the mouse
            // cannot shift the track being dragged.
            if (_dragging || _controls.Length == 0)
            {
                return;
            }

            var rect = ControlHelper.GetControlsRect(_controls, ContainingSurface);
            double scale = ContainingDesigner.ContentScale;
            double centerX = (rect.X + rect.Width / 2) * scale;
            double centerY = (rect.Y + rect.Height / 2) * scale;
            // The panel's Left/Top Margin positions it by its top-left corner (no Left/Right, Top/Bottom
            // alignment), so subtract half its Width/Height to put the controls' center at (centerX, centerY).
            _panel.Margin = new Thickness(
                centerX - PanelWidth / 2,
                centerY - PanelHeight / 2,
                0, 0);
        }

        private void OnTrackSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The thumb is centred on the line, so its top can travel only the track height minus
            // one thumb; with a 180 panel less 16 padding that gives 164 - 18 = 146.
            _trackHeight = Math.Max(0, _track.ActualHeight - ThumbSize);
            double centerX = _track.ActualWidth / 2;
            Canvas.SetLeft(_trackLine, centerX - TrackThickness / 2);
            Canvas.SetTop(_trackLine, ThumbSize / 2);
            _trackLine.Height = _trackHeight;
            Canvas.SetLeft(_thumb, centerX - ThumbSize / 2);
            // A resize mid-drag keeps the thumb on the slot already applied, not the one the drag
            // began from.
            PositionThumbForSlot(_dragging ? _appliedSlot : _currentGroupIndex);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var size = base.ArrangeOverride(arrangeBounds);
            UpdatePosition();
            return size;
        }

        private double TopForSlot(int slot)
        {
            if (_count <= 1)
            {
                return 0;
            }
            // Slots are spread evenly from top to bottom; with 5 slots and a 146 track, slot 2
            // sits at 2/4 * 146 = 73.
            return ((double)slot / (_count - 1)) * _trackHeight;
        }

        private int SlotFromTop(double top)
        {
            // With one slot, no track yet or no position, the thumb maps back to the group's
            // starting slot.
            if (_count <= 1 || _trackHeight <= 0 || double.IsNaN(top))
            {
                return _currentGroupIndex;
            }
            // Rounds to the nearest slot, so the thumb switches halfway between two slot
            // positions; 100 on a 146 track with 5 slots gives 2.74, so slot 3.
            return Math.Clamp((int)Math.Round(top / _trackHeight * (_count - 1)), 0, _count - 1);
        }

        private void PositionThumbForSlot(int slot)
        {
            Canvas.SetTop(_thumb, TopForSlot(slot));
        }

        private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            _dragging = true;
            // Each drag counts its steps from the group's starting slot, as the stack is not
            // reread here.
            _appliedSlot = _currentGroupIndex;
            _onDragStarted?.Invoke();
            e.Handled = true;
        }

        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            double top = Canvas.GetTop(_thumb);
            // Before the first size change the thumb has no Canvas.Top, so the applied slot's
            // position is used as the start.
            if (double.IsNaN(top))
            {
                top = TopForSlot(_appliedSlot);
            }
            // The thumb follows the mouse freely within the track; only the stack moves in whole
            // steps.
            top = Math.Clamp(top + e.VerticalChange, 0, _trackHeight);
            Canvas.SetTop(_thumb, top);

            StepTowards(SlotFromTop(top));
            e.Handled = true;
        }

        // Walks the group one stack step at a time toward the desired slot, until either it gets there or a step
        // can't be performed (reached one end of the stack).
        private void StepTowards(int desiredSlot)
        {
            // Only one of these loops can run; each step is counted just when the callback reports
            // it was performed, so the applied slot stays equal to the real stack position.
            while (_appliedSlot < desiredSlot && _onStep?.Invoke(1) == true)
            {
                _appliedSlot++;
            }
            while (_appliedSlot > desiredSlot && _onStep?.Invoke(-1) == true)
            {
                _appliedSlot--;
            }
        }

        private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Snap the thumb to the slot it actually ended up applied at - anything dragged past an end of the
            // stack shows the thumb pinned there, rather than left floating where the mouse released it.
            PositionThumbForSlot(_appliedSlot);
            // Cleared after snapping so the next layout pass can place the panel over the controls
            // again.
            _dragging = false;
            _onDragCompleted?.Invoke();
            e.Handled = true;
        }

        /// <summary>
        /// Detaches the handlers added in the constructor so the surface's layout event no longer
        /// keeps this adorner alive.
        /// </summary>
        public void Dispose()
        {
            _thumb.DragStarted -= OnThumbDragStarted;
            _thumb.DragDelta -= OnThumbDragDelta;
            _thumb.DragCompleted -= OnThumbDragCompleted;
            _track.SizeChanged -= OnTrackSizeChanged;
            if (ContainingSurface != null)
            {
                ContainingSurface.LayoutUpdated -= OnSurfaceLayoutUpdated;
            }
        }
    }
}
