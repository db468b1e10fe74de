/*
 * A Button with extra dependency properties for an icon key or an icon geometry, a corner radius,
 * icon dimensions and a named preset, all meant to be read by its theme template. Setting
 * DefaultStyleKey makes the default style keyed to this type apply, instead of the plain Button
 * style. The properties hold values and do not respond to changes themselves.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls;

public class ValriMexButton : Button
{
    /// <summary>
    /// The defaults are an empty icon key, square corners and an 18 by 18 icon.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(string), typeof(ValriMexButton),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ValriMexButton),
            new PropertyMetadata(new CornerRadius(0)));

    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(ValriMexButton),
            new PropertyMetadata(18.0));

    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(ValriMexButton),
            new PropertyMetadata(18.0));

    /// <summary>
    /// The icon as a geometry (a Path's data), for buttons drawn from a path resource rather than an icon key.
    /// </summary>
    public static readonly DependencyProperty IconPathProperty =
        DependencyProperty.Register(nameof(IconPath), typeof(System.Windows.Media.Geometry), typeof(ValriMexButton),
            new PropertyMetadata(null));

    /// <summary>
    /// A named preset look (e.g. "ClearSmall", "Refresh") that a theme style can trigger on.
    /// </summary>
    public static readonly DependencyProperty PbStyleProperty =
        DependencyProperty.Register(nameof(PbStyle), typeof(string), typeof(ValriMexButton),
            new PropertyMetadata(string.Empty));

    public System.Windows.Media.Geometry IconPath
    {
        get => (System.Windows.Media.Geometry)GetValue(IconPathProperty);
        set => SetValue(IconPathProperty, value);
    }

    public string PbStyle
    {
        get => (string)GetValue(PbStyleProperty);
        set => SetValue(PbStyleProperty, value);
    }

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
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

    /// <summary>
    /// Without this key the control would pick up the inherited Button style, and the extra
    /// properties would have no template reading them.
    /// </summary>
    public ValriMexButton()
    {
        DefaultStyleKey = typeof(ValriMexButton);
    }
}
