/*
 * Toggle button holding three path-data strings, one each for the checked, unchecked and
 * indeterminate states, for a template to choose from; all three default to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls;

internal class PathIconToggleButton : ToggleButton
{
    public string PathDataChecked
    {
        get => (string)GetValue(PathDataCheckedProperty);
        set => SetValue(PathDataCheckedProperty, value);
    }

    public static readonly DependencyProperty PathDataCheckedProperty =
        DependencyProperty.Register(nameof(PathDataChecked), typeof(string), typeof(PathIconToggleButton), null);

    public string PathDataUnchecked
    {
        get => (string)GetValue(PathDataUncheckedProperty);
        set => SetValue(PathDataUncheckedProperty, value);
    }

    public static readonly DependencyProperty PathDataUncheckedProperty =
        DependencyProperty.Register(nameof(PathDataUnchecked), typeof(string), typeof(PathIconToggleButton), null);

    public string PathDataThreeState
    {
        get => (string)GetValue(PathDataThreeStateProperty);
        set => SetValue(PathDataThreeStateProperty, value);
    }

    public static readonly DependencyProperty PathDataThreeStateProperty =
        DependencyProperty.Register(nameof(PathDataThreeState), typeof(string), typeof(PathIconToggleButton), null);

    public PathIconToggleButton()
    {
        // Keyed to the base ToggleButton style rather than one of its own, so the path properties
        // show only if a style or template set elsewhere uses them.
        this.DefaultStyleKey = typeof(System.Windows.Controls.Primitives.ToggleButton);
        this.Loaded += OnLoaded;
    }

    /// <summary>
    /// Builds the template once loaded; ApplyTemplate does nothing when a template is already
    /// applied.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.ApplyTemplate();
    }
}
