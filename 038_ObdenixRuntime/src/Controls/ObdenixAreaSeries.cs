using Syncfusion.UI.Xaml.Charts;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// A Obdenix specific area series based on the corresponding class of the Syncfusion charting library
    /// </summary>
	public class ObdenixAreaSeries : AreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
    {
        #region Public properties

        /// <summary>
        /// Defines the <see cref="IsGradient"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register("IsGradient", typeof(bool), typeof(ObdenixAreaSeries), new PropertyMetadata(false, OnIsGradientPropertyChanged));

        /// <summary>
        /// Gets or sets whether to use a gradient when filling up the area
        /// </summary>
        public bool IsGradient
        {
            get { return (bool)GetValue(IsGradientProperty); }
            set { SetValue(IsGradientProperty, value); }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Is called when the value of the <see cref="IsGradient"/> dependency property changes
        /// </summary>
        /// <param name="d">The chart series</param>
        /// <param name="e">Details about the property change</param>
        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixAreaSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Is called when the value of the <see cref="IsGradient"/> dependency property changes
        /// </summary>
        /// <param name="oldValue">Old value of the property</param>
        /// <param name="newValue">New value of the property</param>
        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
        {
            // Before OnApplyTemplate has run, a change to the flag only stores the value.
            // CreateSegments applies it when the segments are built.
            if (TemplateApplied)
            {
                UpdateSegments();
            }
        }

        #endregion

        #region Segment handling

        /// <summary>
        /// Gets the collection of chart segments
        /// </summary>
        public ObservableCollection<ChartSegment> ChartSegments { get { return Segments; } }

        /// <summary>
        /// Gets whether the <see cref="System.Windows.FrameworkElement.OnApplyTemplate"/> method was called. Segments
        /// can only be updated after having received that notification
        /// </summary>
        protected bool TemplateApplied { get; set; } = false;

        /// <summary>
        /// Is called when the <see cref="System.Windows.FrameworkElement.OnApplyTemplate"/> method is called
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The base template is applied first, so segments are only updated once the series is
            // ready.
            TemplateApplied = true;
        }

        /// <summary>
        /// Updates all segments (asks the chart to do this)
        /// </summary>
        protected virtual void UpdateSegments()
        {
            (Area as ObdenixChart)?.UpdateSegments();
        }

        /// <summary>
        /// Creates a new chart segment
        /// </summary>
        /// <returns>The chart segment</returns>
        protected override ChartSegment CreateSegment()
        {
            return new ObdenixAreaSegment();
        }

        #endregion

        #region Segment creation

        /// <summary>
        /// Indicates whether the series have already created any segment.
        /// </summary>
        public bool ChartSegmentsCreated { get; protected set; } = false;

        /// <summary>
        /// Creates chart segment.
        /// </summary>
        public override void CreateSegments()
        {
            base.CreateSegments();
            // Newly created segments start without the series' gradient setting, so it is pushed
            // down to them right after the base creates them.
            this.SetSegmentIsGradient(IsGradient);
            ChartSegmentsCreated = true;
        }

        #endregion

        #region Mouse event handling

        /// <summary>
        /// Overridden in order to suppress mouse movement
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        #endregion

        #region Source handling

        /// <summary>
        /// Is called when the value of the <see cref="XyDataSeries.ItemsSource"/> dependency property changes
        /// </summary>
        /// <param name="oldValue">Old value of the <see cref="XyDataSeries.ItemsSource"/> property</param>
        /// <param name="newValue">New value of the <see cref="XyDataSeries.ItemsSource"/> property</param>
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // When the binding is rerouted, the base handler is skipped for this value. The data
            // arrives later through UpdateFromSpecialSource as converted points.
            if (this.MayRedirectBindingForSpecialSource(newValue))
            {
                return;
            }

            this.MayHandleOtherSpecialSources(oldValue, newValue);
            base.OnDataSourceChanged(oldValue, newValue);
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the chart from a special source
        /// </summary>
        /// <param name="newValue">The special source</param>
        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            if (this.TryConvertSpecialSource(newValue, out var convertedSource))
            {
                // Setting ItemsSource to the converted list runs OnDataSourceChanged again. That
                // list is not an ObjectElementCollection, so it goes straight through to the base
                // handler.
                ItemsSource = convertedSource;
            }
        }

        #endregion
    }
}
