/*
 * A templated control that only carries an icon key, icon dimensions and a corner radius for its
 * theme style. The defaults are an empty key, a 20 by 20 icon and square corners. DefaultStyleKey
 * selects the style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls;

public class ValriMexIcon : Control
{
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(string), typeof(ValriMexIcon),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(ValriMexIcon),
            new PropertyMetadata(20.0));

    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(ValriMexIcon),
            new PropertyMetadata(20.0));

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ValriMexIcon),
            new PropertyMetadata(new CornerRadius(0)));

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// Without this key the theme style for this control would not be applied, and the plain
    /// Control would render nothing.
    /// </summary>
    public ValriMexIcon()
    {
        DefaultStyleKey = typeof(ValriMexIcon);
    }
}
