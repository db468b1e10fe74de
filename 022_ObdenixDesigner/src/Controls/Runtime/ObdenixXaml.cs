/*
 * Attached properties that XAML elements can carry: property and event script texts, a clip flag,
 * chart series binding paths and a chart items source. Only the items source has a change
 * callback. That callback passes the new sequence to the element when the element implements
 * IObdenixChartSeries.
 */
using System.Collections;
using System.Windows;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixXaml : DependencyObject
{
    /// <summary>
    /// The default is an empty string, so reading an unset element gives "" rather than null.
    /// </summary>
    public static readonly DependencyProperty PropertyScriptsProperty =
        DependencyProperty.RegisterAttached("PropertyScripts", typeof(string), typeof(ObdenixXaml), new FrameworkPropertyMetadata(string.Empty));
    public static void SetPropertyScripts(UIElement element, string value) => element.SetValue(PropertyScriptsProperty, value);
    public static string GetPropertyScripts(UIElement element) => (string)element.GetValue(PropertyScriptsProperty);
    public static readonly DependencyProperty EventScriptsProperty =
        DependencyProperty.RegisterAttached("EventScripts", typeof(string), typeof(ObdenixXaml), new FrameworkPropertyMetadata(string.Empty));
    /// <summary>
    /// The accessors take a FrameworkElement here but a UIElement for the others, which limits the
    /// elements that can carry event scripts.
    /// </summary>
    public static void SetEventScripts(FrameworkElement element, string value) => element.SetValue(EventScriptsProperty, value);
    public static string GetEventScripts(FrameworkElement element) => (string)element.GetValue(EventScriptsProperty);
    /// <summary>
    /// This is a separate property from UIElement.ClipToBounds; setting one does not set the other.
    /// </summary>
    public static readonly DependencyProperty ClipToBoundsProperty =
        DependencyProperty.RegisterAttached("ClipToBounds", typeof(bool), typeof(ObdenixXaml), new FrameworkPropertyMetadata(false));
    public static void SetClipToBounds(UIElement element, bool value) => element.SetValue(ClipToBoundsProperty, value);
    public static bool GetClipToBounds(UIElement element) => (bool)element.GetValue(ClipToBoundsProperty);
    /// <summary>
    /// The paths array is stored as given, with no copy and no check.
    /// </summary>
    public static readonly DependencyProperty ObdenixChartSeriesBindingPathsProperty =
        DependencyProperty.RegisterAttached("ObdenixChartSeriesBindingPaths", typeof(string[]), typeof(ObdenixXaml), new PropertyMetadata(null));
    public static void SetObdenixChartSeriesBindingPaths(UIElement element, string[] value) => element.SetValue(ObdenixChartSeriesBindingPathsProperty, value);
    public static string[] GetObdenixChartSeriesBindingPaths(UIElement element) => (string[])element.GetValue(ObdenixChartSeriesBindingPathsProperty);
    public static readonly DependencyProperty ObdenixChartSeriesItemsSourceProperty =
        DependencyProperty.RegisterAttached("ObdenixChartSeriesItemsSource", typeof(IEnumerable), typeof(ObdenixXaml), new PropertyMetadata(null, OnObdenixChartSeriesItemsSourceChanged));
    public static void SetObdenixChartSeriesItemsSource(UIElement element, IEnumerable value) => element.SetValue(ObdenixChartSeriesItemsSourceProperty, value);
    public static IEnumerable GetObdenixChartSeriesItemsSource(UIElement element) => (IEnumerable)element.GetValue(ObdenixChartSeriesItemsSourceProperty);

    /// <summary>
    /// The callback runs whenever the value changes. A value that is not an IEnumerable, or a
    /// cleared value, reaches the series as null.
    /// </summary>
    private static void OnObdenixChartSeriesItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is IObdenixChartSeries series)
        {
            // Elements that do not implement IObdenixChartSeries ignore the change.
            series.UpdateFromSpecialSource(e.NewValue as IEnumerable);
        }
    }
}
