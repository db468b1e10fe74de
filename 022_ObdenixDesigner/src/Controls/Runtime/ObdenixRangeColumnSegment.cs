/*
 * Applies to a range column segment the same rounded-corner and stroke handling as the column
 * segment, without threshold lines or gradients. CreateVisual wraps the drawing from the
 * CreateVisual extension in a ContentControl kept in the inherited control field. Each Update
 * derives corner radius, stroke and thickness before the base lays out the column. A using alias
 * makes RoundedCornersPosition refer to the Obdenix.Runtime.Controls type throughout.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using RoundedCornersPosition = Obdenix.Runtime.Controls.RoundedCornersPosition;

namespace Obdenix.Designer.Controls.Runtime
{
    public class ObdenixRangeColumnSegment : RangeColumnSegment, IObdenixRoundedCornerSegment
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixRangeColumnSegment), new PropertyMetadata(new CornerRadius(0.0), OnCornerRadiusPropertyChanged));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRangeColumnSegment)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }
        /// <summary>
        /// Only raises a property-change notification for listeners of this segment.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            OnPropertyChanged("CornerRadius");
        }

        public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition), typeof(ObdenixRangeColumnSegment), new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));
        public RoundedCornersPosition RoundedCornersPosition
        {
            get { return (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty); }
            set { SetValue(RoundedCornersPositionProperty, value); }
        }
        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRangeColumnSegment)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue);
        }
        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
        {
            OnPropertyChanged("RoundedCornersPosition");
        }

        /// <summary>
        /// Explicit implementations give IObdenixRoundedCornerSegment the base segment's data
        /// coordinates.
        /// </summary>
        double IObdenixRoundedCornerSegment.XData => XData;
        double IObdenixRoundedCornerSegment.YData => YData;

        public override UIElement CreateVisual(Size size)
        {
            // Tag points back at this segment, so code holding the visual can reach the segment.
            control = new ContentControl
            {
                Content = this.CreateVisual(),
                Tag = this
            };

            return control;
        }

        /// <summary>
        /// Recomputes the corner radius only, leaving stroke and layout untouched.
        /// </summary>
        public virtual void UpdateCornerRadius()
        {
            CornerRadius = this.CreateCornerRadius();
        }

        public override void Update(IChartTransformer transformer)
        {
            // Set before base.Update so the base lays out the segment with this pass's corner and
            // stroke values.
            CornerRadius = this.CreateCornerRadius();
            Stroke = this.CreateStroke();
            StrokeThickness = this.CreateStrokeThickness();

            base.Update(transformer);
        }
    }
}
