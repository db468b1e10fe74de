using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A FieldPath is a path that has data in the
    /// parent block.
    /// </summary>
    [TypeName("field_path")]
    public class FieldPath : Field<Viewbox>
    {
        /// <summary>
        /// Non-null only while a rotation exists, whether it is running or paused; StartRotate uses
        /// it to avoid starting a second storyboard.
        /// </summary>
        private Storyboard _rotateStoryboard;

        /// <summary>
        /// Creates a new FieldPath.
        /// </summary>
        /// <param name="data">The Path data that determines the visual appearence.</param>
        /// <param name="width">The Path width in device independed pixels (DIPs).</param>
        /// <param name="height">The Path height in device independed pixels (DIPs).</param>
        public FieldPath(string data, double width, double height)
            : this(data, width, height, -1, -1)
        {
        }

        /// <summary>
        /// Creates a new FieldPath.
        /// </summary>
        /// <param name="data">The Path data that determines the visual appearence.</param>
        /// <param name="width">The Path width in device independed pixels (DIPs).</param>
        /// <param name="height">The Path height in device independed pixels (DIPs).</param>
        /// <param name="viewboxWidth">The width that is used to compute the viewbox (Note: Must be bigger than or equal to path width).</param>
        /// <param name="viewboxHeight">the height that is used to compute the viewbox (Note: Must be bigger than or equal to path height).</param>
        public FieldPath(string data, double width, double height, double viewboxWidth, double viewboxHeight)
        {
            // Geometry.Parse below needs real path markup.
            data.ThrowIfNullOrEmpty("data");

            // The centred RotateTransform is what StartRotate animates; without it StartRotate
            // does nothing.
            Viewbox viewbox = new Viewbox
            {
                Width = width,
                Height = height,
                RenderTransform = new RotateTransform(),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };

            // A transparent background makes the whole box hit-testable, not just the painted path
            // strokes.
            Border border = new Border
            {
                Background = Brushes.Transparent
            };

            Path path = new Path
            {
                Data = Geometry.Parse(data),
                Fill = Brushes.White,
                Stroke = Brushes.White
            };

            border.Child = path;
            viewbox.Child = border;

            // The viewbox size applies only when both values are positive; the -1 passed by the
            // shorter constructor skips it. The path is then laid out at this size and scaled down
            // into width and height.
            if (viewboxWidth > 0 && viewboxHeight > 0)
            {
                FrameworkElement fe = (((viewbox.Child as Border)?.Child) as Path);
                fe.Width = viewboxWidth;
                fe.Height = viewboxHeight;
            }

            Initialize(viewbox, null, null);
        }

        /// <summary>
        /// Update the field before its rendered.
        /// </summary>
        public override void UpdateBeforeRender()
        {
            // The brush takes the block's secondary colour, so the icon matches the block.
            // Freezing makes it read-only and usable across threads.
            var brush = new SolidColorBrush(SourceBlock.GetSecondaryColour());
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            Path path = GetPathShape();
            path.Fill = brush;
            path.Stroke = brush;
        }

        /// <summary>
        /// Validates the new value and converts it to a string.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected override object ValidateType(object newValue)
        {
            // Any value is stored as its ToString() text; null is stored as an empty string.
            if (!(newValue is string))
                newValue = newValue?.ToString();

            if (newValue == null)
                return string.Empty;

            return newValue;
        }

        /// <summary>
        /// Returns the <code>System.Windows.Shapes.Path</code> with which
        /// the viewbox is created.
        /// </summary>
        /// <returns>The <code>System.Windows.Shapes.Path</code> object.</returns>
        public Path GetPathShape()
        {
            return ((Control.Child as Border)?.Child) as Path;
        }

        /// <summary>
        /// Sets <code>System.Windows.Shapes.Path.Data</code> to <code>data</code>.
        /// </summary>
        /// <param name="data">The new path data.</param>
        public void SetPathData(string data)
        {
            // Does nothing if the child tree is not Border and then Path.
            Path path = ((Control.Child as Border)?.Child) as Path;
            if (path != null)
            {
                path.Data = Geometry.Parse(data);
            }
        }

        /// <summary>
        /// Start a rotation around the field (for example waiting animation)
        /// </summary>
        public void StartRotate()
        {
            // Calling this again while a rotation exists is a no-op; StopRotate must run first
            // before a new rotation can start.
            if (_rotateStoryboard != null)
                return;

            Viewbox viewbox = Control;

            // The storyboard has to be built and started on the control's UI thread; Invoke blocks
            // the caller until that is done.
            viewbox?.Dispatcher.Invoke(() =>
            {
                if (viewbox.RenderTransform is RotateTransform)
                {
                    Storyboard sb = null;

                    // Counting from 360 down to 0 turns the icon anticlockwise, one turn every 2.5
                    // seconds.
                    DoubleAnimation animation = new DoubleAnimation
                    {
                        From = 360,
                        To = 0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(2500d)),
                        RepeatBehavior = RepeatBehavior.Forever
                    };

                    Storyboard.SetTarget(animation, viewbox);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("(Viewbox.RenderTransform).(RotateTransform.Angle)"));

                    sb = new Storyboard();
                    sb.Children.Add(animation);

                    sb.Begin();
                    _rotateStoryboard = sb;
                }
            });
        }

        /// <summary>
        /// Stop rotation around field
        /// </summary>
        public void StopRotate()
        {
            if (_rotateStoryboard != null)
            {
                _rotateStoryboard.Stop();
                _rotateStoryboard = null;
            }
        }

        /// <summary>
        /// Pause rotation around field
        /// </summary>
        public void PauseRotate()
        {
            if (_rotateStoryboard != null)
            {
                var state = _rotateStoryboard.GetCurrentState();

                // Only a clock that is running or filling can be paused; other states are skipped.
                if (state == ClockState.Active || state == ClockState.Filling)
                    _rotateStoryboard.Pause();
            }
        }

        /// <summary>
        /// Resume rotation around field if it was paused before
        /// </summary>
        public void ResumeRotate()
        {
            if (_rotateStoryboard != null)
            {
                if (_rotateStoryboard.GetIsPaused())
                    _rotateStoryboard.Resume();
            }
        }
    }
}
