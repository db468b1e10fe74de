/*
 * Wraps Syncfusion chart series so that each new data source passes through shared special-source
 * helpers before the Syncfusion base logic sees it. Each series overrides OnDataSourceChanged with
 * the same gate. If MayRedirectBindingForSpecialSource returns true, the base handler is skipped.
 * Otherwise, for every series except the 3D pie, MayHandleOtherSpecialSources runs and then the
 * base handler. UpdateFromSpecialSource tries TryConvertSpecialSource on a value and, only on
 * success, assigns the result to ItemsSource. The range-column and spline-area series also hold
 * corner and gradient settings, and ask an ObdenixChart host to refresh its segments when those
 * change.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls
{
    #region ObdenixFastHiLoOpenCloseBitmapSeries

    /// <summary>
    /// FastHiLoOpenCloseBitmapSeries with the shared data-source gate, an empty mouse-move override
    /// and the special-source update method; most series below repeat these three members
    /// unchanged.
    /// </summary>
    public class ObdenixFastHiLoOpenCloseBitmapSeries : FastHiLoOpenCloseBitmapSeries, IObdenixChartSeries
    {
        /// <summary>
        /// Both the old and new sources arrive here whenever the series' data source changes, and
        /// the base handler runs only if the redirect check below declines the new value.
        /// </summary>
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // A true result ends the method: neither MayHandleOtherSpecialSources nor
            // base.OnDataSourceChanged runs, so Syncfusion's own reaction to this new source is
            // skipped.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                // Runs before the base handler and sees both values, so whatever it does with the
                // old and new sources is done before Syncfusion processes the new one.
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// The body is empty and base is never called, so the mouse-move handling inherited from
        /// the Syncfusion series does not run for this series.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Applies an externally supplied value as the series' items, but only after it has been
        /// converted.
        /// </summary>
        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // newValue is reused as the out argument, so on success it holds the converted
            // sequence; on failure ItemsSource is left untouched and the series keeps its current
            // data.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixFastLineBitmapSeries

    /// <summary>
    /// FastLineBitmapSeries with the same data-source gate, empty mouse-move override and
    /// conditional ItemsSource update as the series above.
    /// </summary>
    public class ObdenixFastLineBitmapSeries : FastLineBitmapSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // A true result from the redirect check skips both the other-source step and the base
            // handler for this change.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // Only a successful conversion replaces ItemsSource; a failed one leaves the previous
            // items in place.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixFastLineSeries

    /// <summary>
    /// FastLineSeries variant of the shared pattern: redirect check first, then the other-source
    /// helper and the base handler, plus a silenced mouse-move.
    /// </summary>
    public class ObdenixFastLineSeries : FastLineSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Swallows mouse-move events for this series by not calling the base implementation.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixFastScatterBitmapSeries

    /// <summary>
    /// FastScatterBitmapSeries carrying the shared special-source routing and an empty mouse-move
    /// override.
    /// </summary>
    public class ObdenixFastScatterBitmapSeries : FastScatterBitmapSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // The base data-source handler is reached only when the redirect check returns false.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixFastStepLineBitmapSeries

    /// <summary>
    /// FastStepLineBitmapSeries with the shared special-source routing; its three overrides match
    /// the first series in this file.
    /// </summary>
    public class ObdenixFastStepLineBitmapSeries : FastStepLineBitmapSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // The converted value, not the original argument, becomes ItemsSource.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixFunnelSeries

    /// <summary>
    /// FunnelSeries with the shared data-source gate, silenced mouse-move and special-source
    /// update.
    /// </summary>
    public class ObdenixFunnelSeries : FunnelSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Redirected sources never reach the funnel's base handler.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixHiLoOpenCloseSeries

    /// <summary>
    /// HiLoOpenCloseSeries using the same special-source routing as its bitmap counterpart at the
    /// top of the file.
    /// </summary>
    public class ObdenixHiLoOpenCloseSeries : HiLoOpenCloseSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixHiLoSeries

    /// <summary>
    /// HiLoSeries with the shared special-source routing and no mouse-move handling of its own or
    /// of its base.
    /// </summary>
    public class ObdenixHiLoSeries : HiLoSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixHistogramSeries

    /// <summary>
    /// HistogramSeries carrying the shared special-source routing; a redirected source skips the
    /// histogram's base processing entirely.
    /// </summary>
    public class ObdenixHistogramSeries : HistogramSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixLineSeries

    /// <summary>
    /// LineSeries with the shared data-source gate, empty mouse-move override and conditional
    /// ItemsSource update.
    /// </summary>
    public class ObdenixLineSeries : LineSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixPieSeries

    /// <summary>
    /// PieSeries with the shared special-source routing and a silenced mouse-move.
    /// </summary>
    public class ObdenixPieSeries : PieSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixPieSeries3D

    /// <summary>
    /// PieSeries3D wrapper whose data-source override differs from every other series here by
    /// leaving out MayHandleOtherSpecialSources.
    /// </summary>
    public class ObdenixPieSeries3D : PieSeries3D, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Only the redirect check guards the base call here: when it returns false, the base
            // handler runs directly with no other-source step before it.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // Same conversion gate as the other series: ItemsSource changes only when conversion
            // succeeds.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixPolarSeries

    /// <summary>
    /// PolarSeries with the shared special-source routing and an empty mouse-move override.
    /// </summary>
    public class ObdenixPolarSeries : PolarSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixPyramidSeries

    /// <summary>
    /// PyramidSeries with the shared data-source gate and special-source update.
    /// </summary>
    public class ObdenixPyramidSeries : PyramidSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixRadarSeries

    /// <summary>
    /// RadarSeries with the shared special-source routing and silenced mouse-move.
    /// </summary>
    public class ObdenixRadarSeries : RadarSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixRangeAreaSeries

    /// <summary>
    /// RangeAreaSeries with the shared special-source routing; its members match the first series
    /// in the file.
    /// </summary>
    public class ObdenixRangeAreaSeries : RangeAreaSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixRangeColumnSeries

    /// <summary>
    /// Range-column series with adjustable rounded corners. The corner drawing is left to
    /// ObdenixRangeColumnSegment and to the owning ObdenixChart; this class only stores the
    /// settings and asks the chart to refresh its segments.
    /// </summary>
    public class ObdenixRangeColumnSeries : RangeColumnSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner
    {
        #region Dependency Properties & Accessors

        /// <summary>
        /// Default 0.0. No coercion or validation callback is registered, so any double is stored
        /// as given. WPF raises the change callback only when the value actually differs, so
        /// setting 8 twice triggers one refresh request.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(ObdenixRangeColumnSeries), new PropertyMetadata(0.0, OnCornerRadiusPropertyChanged));

        public double CornerRadius
        {
            get
            {
                return (double) this.GetValue(CornerRadiusProperty);
            }
            set
            {
                this.SetValue(CornerRadiusProperty, value);
            }
        }

        /// <summary>
        /// The property is registered with this class as owner, so d is always this series or a
        /// subclass and the cast holds.
        /// </summary>
        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRangeColumnSeries)d).OnCornerRadiusChanged((double) e.OldValue, (double) e.NewValue);
        }

        /// <summary>
        /// Virtual so subclasses can react differently. Example: a change from 0 to 8 asks the host
        /// chart to update only if the template is already applied; before that the new value is
        /// just stored.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateSegments();
            }
        }

        /// <summary>
        /// Default RoundedCornersPosition.None; together with CornerRadius it makes up the corner
        /// settings the chart reads when refreshing.
        /// </summary>
        public static readonly DependencyProperty RoundedCornersPositionProperty =
            DependencyProperty.Register(nameof(RoundedCornersPosition), typeof(RoundedCornersPosition), typeof(ObdenixRangeColumnSeries), new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));

        public RoundedCornersPosition RoundedCornersPosition
        {
            get
            {
                return (RoundedCornersPosition) this.GetValue(RoundedCornersPositionProperty);
            }
            set
            {
                this.SetValue(RoundedCornersPositionProperty, value);
            }
        }

        /// <summary>
        /// Forwards old and new enum values to the instance handler, as the corner-radius callback
        /// does.
        /// </summary>
        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixRangeColumnSeries)d).OnRoundedCornersPositionChanged((RoundedCornersPosition) e.OldValue, (RoundedCornersPosition) e.NewValue);
        }

        /// <summary>
        /// Same guard as the corner-radius handler: a position set in markup before the template is
        /// applied does not trigger a refresh by itself.
        /// </summary>
        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateSegments();
            }
        }

        /// <summary>
        /// This is the series' own Segments collection exposed through IObdenixSegmentHandling,
        /// not a separate list. Changes to it are changes to the series.
        /// </summary>
        public ObservableCollection<ChartSegment> ChartSegments
        {
            get
            {
                return this.Segments;
            }
        }

        /// <summary>
        /// Becomes true after the first CreateSegments call and is never reset in this class.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; }
        /// <summary>
        /// Set only in OnApplyTemplate; it keeps property-change handlers from asking for a segment
        /// refresh before the series has its visual template.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Set after the base call, so the flag is raised only once the base template work has
            // finished.
            this.TemplateApplied = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This runs only when the series is hosted in a ObdenixChart. Under any other chart area
        /// the call does nothing, and the corner settings have no effect.
        /// </summary>
        protected virtual void UpdateSegments()
        {
            if (this.Area is ObdenixChart obdenixChart)
            {
                obdenixChart.UpdateSegments();
            }
        }

        /// <summary>
        /// Factory override, so segments built for this series are ObdenixRangeColumnSegment
        /// instances that can carry the corner styling.
        /// </summary>
        protected override ChartSegment CreateSegment()
        {
            return new ObdenixRangeColumnSegment();
        }

        public override void CreateSegments()
        {
            // The base builds the segments first, so the flag and the refresh below act on the new
            // set.
            base.CreateSegments();

            // Raised before the refresh request, so anything reading it during that update already
            // sees true.
            this.ChartSegmentsCreated = true;

            // Segments rebuilt while the series is not yet loaded skip the chart refresh; corner
            // settings set earlier are applied only when a later rebuild or property change occurs
            // after loading.
            if (this.IsLoaded)
            {
                this.UpdateSegments();
            }
        }

        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Same redirect gate as the other series; the corner settings play no part in
            // data-source handling.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Empty override without a base call, so inherited mouse-move handling is skipped for
        /// range columns too.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // A converted value replaces ItemsSource; that can lead to new segments and, once the
            // series is loaded, a chart refresh through CreateSegments.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }

        #endregion
    }

    #endregion

    #region ObdenixScatterSeries

    /// <summary>
    /// ScatterSeries with the shared special-source routing and silenced mouse-move.
    /// </summary>
    public class ObdenixScatterSeries : ScatterSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixSplineAreaSeries

    /// <summary>
    /// Spline-area series with an optional gradient fill. The IsGradient value is passed down to
    /// every segment each time segments are rebuilt, and the owning ObdenixChart is asked to
    /// refresh when the value changes later.
    /// </summary>
    public class ObdenixSplineAreaSeries : SplineAreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
    {
        #region Dependency Properties & Accessors

        /// <summary>
        /// Default false. A change before the template is applied does not trigger a refresh by
        /// itself, but CreateSegments still passes the current value to each new segment.
        /// </summary>
        public static readonly DependencyProperty IsGradientProperty =
            DependencyProperty.Register(nameof(IsGradient), typeof(bool), typeof(ObdenixSplineAreaSeries), new PropertyMetadata(false, OnIsGradientPropertyChanged));

        public bool IsGradient
        {
            get
            {
                return (bool) this.GetValue(IsGradientProperty);
            }
            set
            {
                this.SetValue(IsGradientProperty, value);
            }
        }

        /// <summary>
        /// Registered with this class as owner, so the cast to ObdenixSplineAreaSeries holds for
        /// every instance the callback receives.
        /// </summary>
        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixSplineAreaSeries)d).OnIsGradientChanged((bool) e.OldValue, (bool) e.NewValue);
        }

        /// <summary>
        /// Example: setting IsGradient to true after the template is applied asks the host chart to
        /// update; setting it beforehand only stores the value until the next CreateSegments.
        /// </summary>
        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
        {
            if (this.TemplateApplied)
            {
                this.UpdateSegments();
            }
        }

        /// <summary>
        /// This is the series' own Segments collection exposed through IObdenixSegmentHandling,
        /// not a separate list. Changes to it are changes to the series.
        /// </summary>
        public ObservableCollection<ChartSegment> ChartSegments
        {
            get
            {
                return this.Segments;
            }
        }

        /// <summary>
        /// Becomes true after the first CreateSegments and stays true; unlike the range-column
        /// series, no chart refresh follows here.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; }
        /// <summary>
        /// Guards OnIsGradientChanged so no refresh request is made before the visual template
        /// exists.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Raised after the base template logic, so gradient changes from then on reach the
            // host chart.
            this.TemplateApplied = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This runs only when the series is hosted in a ObdenixChart. Under any other chart area
        /// the call does nothing, and a change to IsGradient is not applied until the segments are
        /// rebuilt.
        /// </summary>
        protected virtual void UpdateSegments()
        {
            if (this.Area is ObdenixChart obdenixChart)
            {
                obdenixChart.UpdateSegments();
            }
        }

        /// <summary>
        /// Factory override, so the base builder produces ObdenixSplineAreaSegment instances that
        /// SetSegmentIsGradient can act on.
        /// </summary>
        protected override ChartSegment CreateSegment()
        {
            return new ObdenixSplineAreaSegment();
        }

        public override void CreateSegments()
        {
            // Must run first: the gradient value is written to the segments this call has just
            // created, not to stale ones.
            base.CreateSegments();

            // Pushes the current IsGradient value into the freshly built segments, so a value set
            // before the template was applied still takes effect on every rebuild.
            this.SetSegmentIsGradient(this.IsGradient);

            // Raised last, only after the segments exist and carry the gradient value.
            this.ChartSegmentsCreated = true;
        }

        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Data-source changes go through the same redirect gate; the gradient value is
            // reapplied only when segments are rebuilt.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Mouse-move handling of the base spline-area series is skipped by this empty override.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // Converted values become ItemsSource; a failed conversion leaves the current items
            // and segments as they are.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }

        #endregion
    }

    #endregion

    #region ObdenixSplineRangeAreaSeries

    /// <summary>
    /// SplineRangeAreaSeries with the shared data-source gate, empty mouse-move override and
    /// special-source update.
    /// </summary>
    public class ObdenixSplineRangeAreaSeries : SplineRangeAreaSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // When the redirect check returns true, the base handler does not see this source
            // change.
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixSplineSeries

    /// <summary>
    /// SplineSeries with the shared special-source routing and silenced mouse-move.
    /// </summary>
    public class ObdenixSplineSeries : SplineSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                // The assignment happens only after a successful conversion, so ItemsSource never
                // receives a value that failed to convert.
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixStackingArea100Series

    /// <summary>
    /// StackingArea100Series with the shared special-source routing; the base stacking logic sees
    /// only sources the redirect check declines.
    /// </summary>
    public class ObdenixStackingArea100Series : StackingArea100Series, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion

    #region ObdenixStackingAreaSeries

    /// <summary>
    /// StackingAreaSeries with the shared data-source gate, empty mouse-move override and
    /// conditional ItemsSource update.
    /// </summary>
    public class ObdenixStackingAreaSeries : StackingAreaSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!this.MayRedirectBindingForSpecialSource(newValue))
            {
                // Runs between the redirect check and the base handler, as in every series here
                // except the 3D pie.
                this.MayHandleOtherSpecialSources(oldValue, newValue);
                base.OnDataSourceChanged(oldValue, newValue);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // On failure the out value is discarded and ItemsSource keeps its previous items.
            if (this.TryConvertSpecialSource(newValue, out newValue))
            {
                this.ItemsSource = newValue;
            }
        }
    }

    #endregion
}
