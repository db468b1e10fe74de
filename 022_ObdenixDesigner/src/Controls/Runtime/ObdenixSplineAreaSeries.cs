/*
 * Spline area series built from ObdenixSplineAreaSegment objects, with an added IsGradient
 * setting. After the base builds the segments, the current IsGradient value is pushed into them
 * through SetSegmentIsGradient. Once the template is applied, a later IsGradient change asks the
 * hosting ObdenixChart to redraw. Data-source changes pass through the special-source helpers
 * first, and mouse moves are ignored.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Obdenix.Runtime.Controls;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    public class ObdenixSplineAreaSeries : SplineAreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
    {
        #region IsGradient Property
        /// <summary>
        /// Defaults to false, and every change goes through the overridable OnIsGradientChanged.
        /// </summary>
        public static readonly DependencyProperty IsGradientProperty =
            DependencyProperty.Register(nameof(IsGradient), typeof(bool),
            typeof(ObdenixSplineAreaSeries), new PropertyMetadata(false, OnIsGradientPropertyChanged));

        public bool IsGradient
        {
            get => (bool)GetValue(IsGradientProperty);
            set => SetValue(IsGradientProperty, value);
        }

        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (ObdenixSplineAreaSeries)d;
            series.OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
        {
            // Until OnApplyTemplate has run, no redraw is requested and the value is only stored.
            if (TemplateApplied)
                UpdateSegments();
        }
        #endregion

        #region IObdenixSegmentHandling
        /// <summary>
        /// Returns whatever the base Segments property returns, on each access.
        /// </summary>
        public ObservableCollection<ChartSegment> ChartSegments => this.Segments;
        public bool ChartSegmentsCreated { get; protected set; } = false;
        protected bool TemplateApplied { get; set; } = false;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The flag is set after the base call, so a change raised during base template work
            // does not redraw.
            TemplateApplied = true;
        }

        /// <summary>
        /// Does nothing unless the series sits in a ObdenixChart; the chart performs the redraw.
        /// </summary>
        protected virtual void UpdateSegments()
        {
            if (this.Area is ObdenixChart baseChart)
                baseChart.UpdateSegments();
        }

        protected override ChartSegment CreateSegment()
        {
            return new ObdenixSplineAreaSegment();
        }

        public override void CreateSegments()
        {
            base.CreateSegments();
            // This must follow base.CreateSegments so the newly built segments receive the current
            // IsGradient value.
            this.SetSegmentIsGradient(this.IsGradient);

            // Only the flag is set here, and no chart redraw is requested after the rebuild.
            ChartSegmentsCreated = true;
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
