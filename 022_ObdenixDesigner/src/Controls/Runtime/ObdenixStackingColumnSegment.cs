/*
 * Adds rounded corners and computed stroke settings to a stacked column segment. Two dependency
 * properties hold the corner radius and corner position, with defaults of zero and None, and each
 * change raises the segment's property-change notification. CreateVisual wraps the parameterless
 * CreateVisual result in a ContentControl and assigns it straight to the base control field.
 * Update recomputes the corner radius, stroke and stroke thickness before the base class draws.
 */
using System.Windows;
using System.Windows.Controls;

using Obdenix.Runtime.Controls;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    /// <summary>
    /// Represents a customized implementation of the <see cref="StackingColumnSegment"/> class for use in the SfChart.
    /// This class is specifically used in <see cref="ObdenixSfStackingColumnChart"/>.
    /// </summary>
    public class ObdenixStackingColumnSegment : StackingColumnSegment, IObdenixRoundedCornerSegment
    {
        /// <summary>
        /// Explicit implementations pass the base XData and YData through the interface without
        /// adding public members to the segment.
        /// </summary>
        double IObdenixRoundedCornerSegment.XData => XData;
        double IObdenixRoundedCornerSegment.YData => YData;

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), 
            typeof(CornerRadius), 
            typeof(ObdenixStackingColumnSegment), 
            new PropertyMetadata(new CornerRadius(0), OnCornerRadiusPropertyChanged));

        /// <summary>
        /// Gets or sets the <see cref="CornerRadius"/> for this <see cref="ObdenixStackingColumnSegment"/>.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStackingColumnSegment)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        /// <summary>
        /// Raising the notification here lets anything bound to CornerRadius see the new radius.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            OnPropertyChanged(nameof(CornerRadius));
        }

        public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register(
            nameof(RoundedCornersPosition),
            typeof(RoundedCornersPosition),
            typeof(ObdenixStackingColumnSegment),
            new PropertyMetadata(
                RoundedCornersPosition.None,
                OnRoundedCornersPositionPropertyChanged));

        /// <summary>
        /// Gets or sets the <see cref="RoundedCornersPosition"/> for this <see cref="ObdenixStackingColumnSegment"/>.
        /// </summary>
        public RoundedCornersPosition RoundedCornersPosition
        {
            get => (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty);
            set => SetValue(RoundedCornersPositionProperty, value);
        }

        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStackingColumnSegment)d).OnRoundedCornersPositionChanged(
                (RoundedCornersPosition)e.OldValue,
                (RoundedCornersPosition)e.NewValue);
        }

        /// <summary>
        /// Raising the notification here lets anything bound to RoundedCornersPosition see the new
        /// position.
        /// </summary>
        protected virtual void OnRoundedCornersPositionChanged(
            RoundedCornersPosition oldValue,
            RoundedCornersPosition newValue)
        {
            OnPropertyChanged(nameof(RoundedCornersPosition));
        }

        /// <summary>
        /// The size argument is not used. Tag links the wrapper back to this segment. Assigning it
        /// to control lets the base class hold the same element that is returned to the chart.
        /// </summary>
        public override UIElement CreateVisual(Size size)
        {
            var segment = this;
            var content = new ContentControl { Content = this.CreateVisual(), Tag = this };
            segment.control = content;

            return content;
        }

        /// <summary>
        /// Recomputes only the corner radius, so callers can refresh the corners without a full
        /// update of stroke and geometry.
        /// </summary>
        public virtual void UpdateCornerRadius()
        {
            CornerRadius = this.CreateCornerRadius();
        }

        /// <summary>
        /// Ordering matters: the radius, stroke and thickness are set first so that base.Update
        /// draws with the fresh values.
        /// </summary>
        public override void Update(IChartTransformer? transformer)
        {
            CornerRadius = this.CreateCornerRadius();
            Stroke = this.CreateStroke();
            StrokeThickness = this.CreateStrokeThickness();
            base.Update(transformer);
        }
    }
}
