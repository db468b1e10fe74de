/*
 * Extends the charting library's bar series with settings held as dependency properties: corner
 * radius, rounded-corner position, gradient and thresholds. Their change callbacks ask for a
 * refresh only after OnApplyTemplate has run. The ThresholdValues string is parsed into a
 * collection when the template applies and again on each later change. CreateSegments builds
 * ObdenixBarSegment instances, applies the gradient flag, resets interiors and rebuilds this
 * series' threshold annotations under a per-instance Guid. ThresholdValueStatus is a one-shot
 * trigger that recreates segments and then resets itself to zero, and each new data source is
 * first offered to a special-source redirect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;
using Obdenix.Runtime.Controls;

using SfChartSegment = Syncfusion.UI.Xaml.Charts.ChartSegment;

namespace Obdenix.Designer.Controls.Runtime
{
    /// <summary>
    /// The segment, rounded-corner and gradient interfaces are served by the dependency properties,
    /// ChartSegments and ChartSegmentsCreated below.
    /// </summary>
    public class ObdenixBarSeries : BarSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner, IObdenixGradientHandling
    {
        /// <summary>
        /// Parsed form of ThresholdValues. It is null while the string is null or empty, and it is
        /// passed as-is to CreateAnnotationsForCode on every segment build.
        /// </summary>
        private ThresholdValueDefinitionCollection _thresholdValues;
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(ObdenixBarSeries), new PropertyMetadata(default(double), new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));

        public double CornerRadius { get { return (double)this.GetValue(CornerRadiusProperty); } set { this.SetValue(CornerRadiusProperty, value); } }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixBarSeries)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue); }

        /// <summary>
        /// Before OnApplyTemplate the new radius is only stored, and no refresh is requested for
        /// it.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(double oldValue, double newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register(nameof(RoundedCornersPosition), typeof(RoundedCornersPosition), typeof(ObdenixBarSeries), new PropertyMetadata(RoundedCornersPosition.None, new PropertyChangedCallback(OnRoundedCornersPositionPropertyChanged)));

        public RoundedCornersPosition RoundedCornersPosition { get { return (RoundedCornersPosition)this.GetValue(RoundedCornersPositionProperty); } set { this.SetValue(RoundedCornersPositionProperty, value); } }

        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixBarSeries)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue); }

        /// <summary>
        /// Uses the same template gate as the corner radius, so a change made before the template
        /// applies requests no refresh.
        /// </summary>
        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        /// <summary>
        /// Plain string with no change callback. It is read only when CreateSegments hands it to
        /// CreateAnnotationsForCode, so a new value is used at the next segment build.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(string), typeof(ObdenixBarSeries), new PropertyMetadata(null));

        public string Source { get { return (string)this.GetValue(SourceProperty); } set { this.SetValue(SourceProperty, value); } }

        public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register(nameof(ObdenixBarSeries.ThresholdValues), typeof(string), typeof(ObdenixBarSeries), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnThresholdValuesPropertyChanged)));

        public string ThresholdValues { get { return (string)this.GetValue(ThresholdValuesProperty); } set { this.SetValue(ThresholdValuesProperty, value); } }

        private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixBarSeries)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue); }

        /// <summary>
        /// Parsing comes before UpdateArea so the area update works with the new collection. A
        /// change made before the template applies is still picked up, because OnApplyTemplate
        /// parses the current string.
        /// </summary>
        protected virtual void OnThresholdValuesChanged(string oldValue, string newValue) { if (this.TemplateApplied) { this.UpdateThresholdValues(newValue); this.UpdateArea(); } }

        public static readonly DependencyProperty ThresholdValueStatusProperty = DependencyProperty.Register(nameof(ObdenixBarSeries.ThresholdValueStatus), typeof(int), typeof(ObdenixBarSeries), new PropertyMetadata(0, new PropertyChangedCallback(OnThresholdValueStatusPropertyChanged)));

        public int ThresholdValueStatus { get { return (int)this.GetValue(ThresholdValueStatusProperty); } set { this.SetValue(ThresholdValueStatusProperty, value); } }

        private static void OnThresholdValueStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixBarSeries)d).OnThresholdValueStatusChanged((int)e.OldValue, (int)e.NewValue); }

        /// <summary>
        /// Acts as a pulse. Setting 1 after the template applies recreates the area's segments,
        /// then the value is reset to 0. That reset re-enters this callback with newValue 0 and
        /// does nothing, so setting 1 again triggers again. A negative value, or a positive one set
        /// before the template applies, is reset without recreating anything.
        /// </summary>
        protected virtual void OnThresholdValueStatusChanged(int oldValue, int newValue) { if (this.TemplateApplied && newValue > 0) { SfChartExtensions.RecreateSegments(this.Area); } if (newValue != 0) { ThresholdValueStatus = 0; } }

        /// <summary>
        /// Per-instance Guid given to both DeleteAnnotationsForCode and CreateAnnotationsForCode,
        /// so each build first removes what the previous build created under this code.
        /// </summary>
        private Guid _code = Guid.NewGuid();
        public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register(nameof(IsGradient), typeof(bool), typeof(ObdenixBarSeries), new PropertyMetadata(false, new PropertyChangedCallback(OnIsGradientPropertyChanged)));

        public bool IsGradient { get { return (bool)this.GetValue(IsGradientProperty); } set { this.SetValue(IsGradientProperty, value); } }

        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixBarSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue); }

        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        /// <summary>
        /// Returns the base Segments collection itself, so callers reached through the interfaces
        /// see the live segments.
        /// </summary>
        public ObservableCollection<SfChartSegment> ChartSegments { get { return this.Segments; } }

        /// <summary>
        /// Set to true at the end of every CreateSegments and never cleared in this class.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; }

        /// <summary>
        /// Overrides the default style key so WPF looks up a style keyed to this type instead of to
        /// BarSeries.
        /// </summary>
        static ObdenixBarSeries() { FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixBarSeries), new FrameworkPropertyMetadata(typeof(ObdenixBarSeries))); }

        /// <summary>
        /// Gates every property callback above; it stays false until OnApplyTemplate finishes.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        protected ChartSeriesPanel SeriesPanel { get; set; }

        protected ChartAdornmentPresenter AdornmentPresenter { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The `as` casts leave these null when the template has no part with that name or the
            // part has another type.
            this.SeriesPanel = this.GetTemplateChild("seriesPanel") as ChartSeriesPanel;
            this.AdornmentPresenter = this.GetTemplateChild("adornmentPresenter") as ChartAdornmentPresenter;
            // Parsing runs before TemplateApplied becomes true, so a ThresholdValues set earlier,
            // whose callback skipped parsing, is picked up here.
            this.UpdateThresholdValues(this.ThresholdValues);
            this.TemplateApplied = true;
        }

        /// <summary>
        /// A null or empty string clears the previously parsed thresholds.
        /// </summary>
        protected virtual void UpdateThresholdValues(string value)
        {
            if (!value.IsNullOrEmpty()) {
                this._thresholdValues = ThresholdValueDefinitionCollection.FromStringRepresentation(value);
            } else {
                this._thresholdValues = null;
            }
        }

        protected virtual void UpdateArea()
        {
            this.Area.UpdateArea();
        }

        protected virtual void UpdateSegments()
        {
            // Only an ObdenixChart host can refresh segments; under any other area this call does
            // nothing.
            if(this.Area is ObdenixChart chart)
            {
                chart.UpdateSegments();
            }
        }

        protected override SfChartSegment CreateSegment()
        {
            // Makes the base build ObdenixBarSegment instances, the same type that
            // CreateAnnotationsForCode is given below.
            return new ObdenixBarSegment();
        }

        public override void CreateSegments()
        {
            // The base builds a fresh set of segments first, and the gradient flag and interior
            // reset that follow apply to that new set.
            base.CreateSegments();
            this.SetSegmentIsGradient(this.IsGradient);
            this.ResetSegmentInterior();
            // Annotations under this series' Guid are removed before new ones are made, so
            // repeated builds do not stack them. When no thresholds are parsed, the create call
            // receives null.
            this.DeleteAnnotationsForCode(this._code);
            this.CreateAnnotationsForCode<ObdenixBarSegment>(this._thresholdValues, this._code, this.Source);
            this.ChartSegmentsCreated = true;

            // Before the series is loaded, the host refresh is skipped; once loaded, every build
            // also asks the ObdenixChart host to update its segments.
            if (this.IsLoaded)
            {
                this.UpdateSegments();
            }
        }

        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // When the redirect helper returns true it has taken over the new value, and base
            // data-source handling is skipped.
            if (this.MayRedirectBindingForSpecialSource(newValue))
                return;

            base.OnDataSourceChanged(oldValue, newValue);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // disable all highlighting hover actions
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // ItemsSource changes only when conversion succeeds; otherwise the current source
            // stays in place.
            if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
                this.ItemsSource = newItemsSource;
        }
    }
}
