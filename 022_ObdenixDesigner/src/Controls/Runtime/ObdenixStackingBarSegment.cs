/*
 * Adds rounded corners and computed stroke settings to a stacked bar segment. Two dependency
 * properties hold the corner radius and corner position, and each change raises the segment's
 * property-change notification. CreateVisual wraps the parameterless CreateVisual result in a
 * ContentControl and stores it in the base class's private field through reflection. Update
 * recomputes the corner radius, stroke and stroke thickness before the base class draws.
 */
using System.Windows;
using System.Windows.Controls;

using Obdenix.Runtime.Controls;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    /// <summary>
    /// Represents a customized implementation of the <see cref="StackingBarSegment"/> class for use in the SfChart.
    /// This class is specifically used in <see cref="ObdenixSfStackingBarChart"/>.
    /// </summary>
    public class ObdenixStackingBarSegment : StackingBarSegment, IObdenixRoundedCornerSegment
    {
        /// <summary>
        /// Explicit implementations pass the base XData and YData through the interface without
        /// adding public members to the segment.
        /// </summary>
        double IObdenixRoundedCornerSegment.XData => XData;
        double IObdenixRoundedCornerSegment.YData => YData;

        /// <summary>
        /// Registration happens here and not in field initializers, so both properties and the
        /// reflected field are set before any instance is built. CornerRadius defaults to zero and
        /// RoundedCornersPosition defaults to None.
        /// </summary>
        static ObdenixStackingBarSegment()
        {
            CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius),
                typeof(CornerRadius), typeof(ObdenixStackingBarSegment),
                new PropertyMetadata(new CornerRadius(0), OnCornerRadiusPropertyChanged));
            RoundedCornersPositionProperty = DependencyProperty.Register(nameof(RoundedCornersPosition),
                typeof(RoundedCornersPosition), typeof(ObdenixStackingBarSegment),
                new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

            // Looks up the non-public instance field named control on BarSegment so that
            // CreateVisual can write to it.
            _controlField = typeof(BarSegment).GetField("control",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        }

        public static readonly DependencyProperty CornerRadiusProperty;
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStackingBarSegment)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        /// <summary>
        /// Raising the notification here lets anything bound to CornerRadius pick up the new value.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            OnPropertyChanged(nameof(CornerRadius));
        }

        public static readonly DependencyProperty RoundedCornersPositionProperty;
        public RoundedCornersPosition RoundedCornersPosition
        {
            get => (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty);
            set => SetValue(RoundedCornersPositionProperty, value);
        }
        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStackingBarSegment)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue,
                (RoundedCornersPosition)e.NewValue);
        }
        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
        {
            OnPropertyChanged(nameof(RoundedCornersPosition));
        }

        private static System.Reflection.FieldInfo _controlField;

        /// <summary>
        /// The ignored size is not passed on. Tag points back to this segment, and the wrapper goes
        /// into BarSegment's control field through reflection, so the base class holds the same
        /// element that is returned.
        /// </summary>
        public override UIElement CreateVisual(Size size)
        {
            var content = new ContentControl { Content = this.CreateVisual(), Tag = this };

            _controlField.SetValue(this, content);

            return content;
        }

        /// <summary>
        /// Recomputes only the corner radius. Stroke, thickness and the base update are left alone.
        /// </summary>
        public virtual void UpdateCornerRadius()
        {
            CornerRadius = this.CreateCornerRadius();
        }

        /// <summary>
        /// All three values are assigned before base.Update, so the base drawing step sees the
        /// recomputed values and not the previous ones.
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
