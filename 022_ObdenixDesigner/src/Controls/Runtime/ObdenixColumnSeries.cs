/*
 * Extends the charting library's column series with settings held as dependency properties: corner
 * radius, rounded-corner position, gradient and thresholds. Their change callbacks request a
 * refresh only after OnApplyTemplate has run. The ThresholdValues string is parsed into a
 * collection when the template applies and again on each later change. CreateSegments builds
 * ObdenixColumnSegment instances, applies the gradient flag, resets interiors and rebuilds this
 * series' threshold annotations under a per-instance Guid. ThresholdValueStatus is a one-shot
 * trigger that recreates segments and resets itself to zero, and each instance starts with empty
 * points shown.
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
    public class ObdenixColumnSeries : ColumnSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixRoundedCorner, IObdenixGradientHandling
    {
        /// <summary>
        /// Parsed form of ThresholdValues. It is null when the string is null or empty, and it is
        /// handed unchanged to CreateAnnotationsForCode at each segment build.
        /// </summary>
        private ThresholdValueDefinitionCollection _thresholdValues;
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(double), typeof(ObdenixColumnSeries), new PropertyMetadata(default(double), new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));

        public double CornerRadius { get { return (double)this.GetValue(CornerRadiusProperty); } set { this.SetValue(CornerRadiusProperty, value); } }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixColumnSeries)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue); }

        /// <summary>
        /// Before OnApplyTemplate a new radius is only stored, and no segment refresh is requested.
        /// </summary>
        protected virtual void OnCornerRadiusChanged(double oldValue, double newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition), typeof(ObdenixColumnSeries), new PropertyMetadata(RoundedCornersPosition.None, new PropertyChangedCallback(OnRoundedCornersPositionPropertyChanged)));

        public RoundedCornersPosition RoundedCornersPosition { get { return (RoundedCornersPosition)this.GetValue(RoundedCornersPositionProperty); } set { this.SetValue(RoundedCornersPositionProperty, value); } }

        private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixColumnSeries)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue); }

        /// <summary>
        /// Follows the same template gate as CornerRadius, so early changes only store the value.
        /// </summary>
        protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        /// <summary>
        /// Has no change callback and is read only inside CreateSegments, so a new value is used at
        /// the next segment build.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(string), typeof(ObdenixColumnSeries), new PropertyMetadata(null));

        public string Source { get { return (string)this.GetValue(SourceProperty); } set { this.SetValue(SourceProperty, value); } }

        public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register(nameof(ThresholdValues), typeof(string), typeof(ObdenixColumnSeries), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnThresholdValuesPropertyChanged)));

        public string ThresholdValues { get { return (string)this.GetValue(ThresholdValuesProperty); } set { this.SetValue(ThresholdValuesProperty, value); } }

        private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixColumnSeries)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue); }

        /// <summary>
        /// The collection is re-parsed before UpdateArea so the area update sees the new
        /// thresholds. An early change is not lost, because OnApplyTemplate parses whatever string
        /// is current.
        /// </summary>
        protected virtual void OnThresholdValuesChanged(string oldValue, string newValue) { if (this.TemplateApplied) { this.UpdateThresholdValues(newValue); this.UpdateArea(); } }

        public static readonly DependencyProperty ThresholdValueStatusProperty = DependencyProperty.Register(nameof(ThresholdValueStatus), typeof(int), typeof(ObdenixColumnSeries), new PropertyMetadata(0, new PropertyChangedCallback(OnThresholdValueStatusPropertyChanged)));

        public int ThresholdValueStatus { get { return (int)this.GetValue(ThresholdValueStatusProperty); } set { this.SetValue(ThresholdValueStatusProperty, value); } }

        private static void OnThresholdValueStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixColumnSeries)d).OnThresholdValueStatusChanged((int)e.OldValue, (int)e.NewValue); }

        /// <summary>
        /// Works as a pulse. Setting 1 after the template applies recreates the area's segments,
        /// then the property is reset to 0. The reset re-enters this callback with newValue 0 and
        /// does nothing, so setting 1 again fires again. A negative value, or a positive one set
        /// before the template applies, is only reset to 0.
        /// </summary>
        protected virtual void OnThresholdValueStatusChanged(int oldValue, int newValue) { if (this.TemplateApplied && newValue > 0) { SfChartExtensions.RecreateSegments(this.Area); } if (newValue != 0) { ThresholdValueStatus = 0; } }

        /// <summary>
        /// Per-instance Guid passed to both the delete and the create annotation calls, so each
        /// build removes the annotations that the previous build made under this code.
        /// </summary>
        private Guid _code = Guid.NewGuid();
        public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register(nameof(IsGradient), typeof(bool), typeof(ObdenixColumnSeries), new PropertyMetadata(false, new PropertyChangedCallback(OnIsGradientPropertyChanged)));

        public bool IsGradient { get { return (bool)this.GetValue(IsGradientProperty); } set { this.SetValue(IsGradientProperty, value); } }

        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((ObdenixColumnSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue); }

        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue) { if (this.TemplateApplied) { this.UpdateSegments(); } }

        /// <summary>
        /// Returns the base Segments collection itself, so interface callers see the live segments.
        /// </summary>
        public ObservableCollection<SfChartSegment> ChartSegments { get { return this.Segments; } }

        /// <summary>
        /// Set to true at the end of every CreateSegments and never cleared in this class.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; }

        /// <summary>
        /// Every instance starts with ShowEmptyPoints on, unlike the bar series, which keeps the
        /// base default.
        /// </summary>
        public ObdenixColumnSeries() { this.ShowEmptyPoints = true; }

        /// <summary>
        /// Overrides the default style key so WPF looks up a style keyed to this type instead of to
        /// ColumnSeries.
        /// </summary>
        static ObdenixColumnSeries() { FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixColumnSeries), new FrameworkPropertyMetadata(typeof(ObdenixColumnSeries))); }

        /// <summary>
        /// Gates the property callbacks above; it stays false until OnApplyTemplate completes.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        protected ChartSeriesPanel SeriesPanel { get; set; }

        protected ChartAdornmentPresenter AdornmentPresenter { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The `as` casts yield null when the template has no part with that name or the part
            // has another type.
            this.SeriesPanel = this.GetTemplateChild("seriesPanel") as ChartSeriesPanel;
            this.AdornmentPresenter = this.GetTemplateChild("adornmentPresenter") as ChartAdornmentPresenter;
            // Thresholds are parsed before the gate opens, so a ThresholdValues set before the
            // template applied, whose callback skipped parsing, is picked up here.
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
            // Forwards to the owning chart area; it runs only from the threshold callback, after
            // re-parsing.
            this.Area.UpdateArea();
        }

        /// <summary>
        /// Only a ObdenixChart host refreshes segments; any other area is ignored.
        /// </summary>
        protected virtual void UpdateSegments()
        {
            if (this.Area is ObdenixChart chart)
            {
                chart.UpdateSegments();
            }
        }

        protected override SfChartSegment CreateSegment()
        {
            // Makes the base build ObdenixColumnSegment instances, the type that
            // CreateAnnotationsForCode is given below.
            return new ObdenixColumnSegment();
        }

        public override void CreateSegments()
        {
            // The base first builds a fresh segment set, and the gradient flag and interior reset
            // that follow apply to those new segments.
            base.CreateSegments();
            this.SetSegmentIsGradient(this.IsGradient);
            this.ResetSegmentInterior();
            // Deleting under this series' Guid before creating keeps repeated builds from piling
            // up annotations; when no thresholds are parsed, null is passed on.
            this.DeleteAnnotationsForCode(this._code);
            this.CreateAnnotationsForCode<ObdenixColumnSegment>(this._thresholdValues, this._code, this.Source);
            this.ChartSegmentsCreated = true;

            // Until the series is loaded, the host refresh is skipped; after that, each build also
            // asks the ObdenixChart host to update segments.
            if (this.IsLoaded)
            {
                this.UpdateSegments();
            }
        }


        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // When the helper returns true it has taken the new value over, and the base
            // data-source handling does not run.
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
            // ItemsSource is assigned only after a successful conversion; otherwise the current
            // source stays.
            if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
                this.ItemsSource = newItemsSource;
        }

        /// <summary>
        /// Passes straight through to the base; both out lists are whatever the base builds from
        /// YValues.
        /// </summary>
        public override void CreateEmptyPointSegments(IList<double> YValues, out List<List<double>> yValList, out List<List<double>> xValList)
        {
            base.CreateEmptyPointSegments(YValues, out yValList, out xValList);
        }
    }
}
