/*
 * Step area series with an IsGradient switch. A change made after the template is applied asks the
 * hosting ObdenixChart to refresh segments. Every CreateSegments call pushes the current
 * IsGradient value onto the freshly built segments through SetSegmentIsGradient. New data sources
 * pass the same redirect check as the other runtime series, and converted sources arrive through
 * UpdateFromSpecialSource.
 */
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixStepAreaSeries : StepAreaSeries, IObdenixChartSeries, IObdenixSegmentHandling, IObdenixGradientHandling
{
    #region IsGradient DependencyProperty

    /// <summary>
    /// Defaults to false.
    /// </summary>
    public static readonly DependencyProperty IsGradientProperty =
        DependencyProperty.Register("IsGradient", typeof(bool), typeof(ObdenixStepAreaSeries),
            new PropertyMetadata(false, OnIsGradientPropertyChanged));

    public bool IsGradient
    {
        get { return (bool)GetValue(IsGradientProperty); }
        set { SetValue(IsGradientProperty, value); }
    }

    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixStepAreaSeries)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
    {
        // Before the template is applied no refresh is requested, but CreateSegments still pushes
        // the stored value onto the next segments it builds.
        if (TemplateApplied)
        {
            UpdateSegments();
        }
    }

    #endregion

    #region ChartSegments Properties

    public ObservableCollection<ChartSegment> ChartSegments
    {
        get { return Segments; }
    }

    public bool ChartSegmentsCreated { get; protected set; }
    
    protected bool TemplateApplied { get; set; }

    #endregion

    #region Overriden Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        TemplateApplied = true;
    }
    #endregion

    #region Methods


    /// <summary>
    /// Does nothing unless the series is hosted in an ObdenixChart.
    /// </summary>
    protected virtual void UpdateSegments()
    {
        if (Area is ObdenixChart pbSfChart)
        {
            pbSfChart.UpdateSegments();
        }
    }

    /// <summary>
    /// Segments of this series are ObdenixStepAreaSegment, which carry the gradient setting.
    /// </summary>
    protected override ChartSegment CreateSegment()
    {
        return new ObdenixStepAreaSegment();
    }

    #endregion

    #region ChartSegment handling

    public override void CreateSegments()
    {
        base.CreateSegments();
        // Must follow base.CreateSegments, because only then do the new segments exist to receive
        // the flag; unlike the corner-radius series, this method requests no chart refresh.
        this.SetSegmentIsGradient(IsGradient);

        ChartSegmentsCreated = true;
    }

    #endregion

    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        // When this returns true, the base data-source handling is skipped.
        if (this.MayRedirectBindingForSpecialSource(newValue))
        {
            return;
        }

        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// With no base call, the inherited mouse-move handling does not run.
    /// </summary>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {

    }

    public void UpdateFromSpecialSource(IEnumerable newValue)
    {
        // If the conversion fails, ItemsSource keeps its previous value.
        if (this.TryConvertSpecialSource(newValue, out var convertedValue))
        {
            ItemsSource = convertedValue;
        }
    }
}
