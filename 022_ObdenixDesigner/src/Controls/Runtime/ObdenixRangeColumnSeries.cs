/*
 * Range column series built from ObdenixRangeColumnSegment objects, with added corner radius and
 * rounded-corner position settings. Once the template is applied, a change to either setting asks
 * the hosting ObdenixChart to redraw the segments. Each segment rebuild also asks for that redraw,
 * but only after the series is loaded. Before the template is applied, a property change only
 * stores the value. Data-source changes pass through the special-source helpers first, and mouse
 * moves are ignored because the base handler is not called.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Obdenix.Runtime.Controls;

using Syncfusion.UI.Xaml.Charts;

using RoundedCornersPosition = Obdenix.Runtime.Controls.RoundedCornersPosition;

namespace Obdenix.Designer.Controls.Runtime
{
    public class ObdenixRangeColumnSeries : RangeColumnSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner
    {
        #region CornerRadius Property
        /// <summary>
        /// Defaults to 0.0, and every change is forwarded to the overridable OnCornerRadiusChanged.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double),
            typeof(ObdenixRangeColumnSeries), new PropertyMetadata(0.0, OnCornerRadiusPropertyChanged));

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on this type, so d is this series or a subclass of it and
            // the cast holds.
            var series = (ObdenixRangeColumnSeries)d;
            series.OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
        {
            // Until OnApplyTemplate has run, no redraw is requested and the new value is only
            // stored.
            if (TemplateApplied)
                UpdateSegments();
        }
        #endregion

        #region RoundedCornersPosition Property
        /// <summary>
        /// Defaults to None and follows the same flow as CornerRadius, through
        /// OnRoundedCornersPositionChanged.
        /// </summary>
        public static readonly DependencyProperty RoundedCornersPositionProperty =
            DependencyProperty.Register(nameof(RoundedCornersPosition), typeof(RoundedCornersPosition),
            typeof(ObdenixRangeColumnSeries), new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

        public RoundedCornersPosition RoundedCornersPosition
        {
            get => (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty);
            set => SetValue(RoundedCornersPositionProperty, value);
        }

        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixRangeColumnSeries)d;
            control.OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue);
        }

        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
        {
            // Until OnApplyTemplate has run, no redraw is requested.
            if (TemplateApplied)
                UpdateSegments();
        }
        #endregion

        #region IObdenixSegmentHandling
        /// <summary>
        /// Returns whatever the base Segments property returns, on each access.
        /// </summary>
        public ObservableCollection<ChartSegment> ChartSegments => this.Segments;
        /// <summary>
        /// Becomes true after the first CreateSegments call, and this class never sets it back to
        /// false.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; } = false;
        /// <summary>
        /// Gates the redraws triggered by property changes; it is set only after the base template
        /// work is done.
        /// </summary>
        protected bool TemplateApplied { get; set; } = false;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The flag is set after the base call, so a property change raised during base
            // template work does not redraw.
            TemplateApplied = true;
        }

        /// <summary>
        /// Does nothing unless the series sits in a ObdenixChart; the chart, not the series,
        /// redraws the segments.
        /// </summary>
        protected virtual void UpdateSegments()
        {
            if (this.Area is ObdenixChart baseChart)
                baseChart.UpdateSegments();
        }

        protected override ChartSegment CreateSegment()
        {
            // The base series gets this custom segment type whenever it creates a segment.
            return new ObdenixRangeColumnSegment();
        }

        public override void CreateSegments()
        {
            // The base builds the segments first, so both the flag and the redraw see the finished
            // set.
            base.CreateSegments();

            ChartSegmentsCreated = true;

            // While the series is not loaded, no redraw is requested, though ChartSegmentsCreated
            // still records that the segments were built.
            if (this.IsLoaded)
                UpdateSegments();
        }
        #endregion

        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // A true result skips base data-source handling entirely for this value.
            if (this.MayRedirectBindingForSpecialSource(newValue))
                return;

            base.OnDataSourceChanged(oldValue, newValue);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // If the conversion fails, ItemsSource is left unchanged.
            if (this.TryConvertSpecialSource(newValue, out var dataSource))
            {
                this.ItemsSource = dataSource;
            }
        }
    }
}
