/*
 * Button that carries an icon as a path-data string in the PathData dependency property, which has
 * no default value; the constructor keys its default style to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public class PathIconButton : Button
{
    public string PathData
    {
        get => (string)GetValue(PathDataProperty);
        set => SetValue(PathDataProperty, value);
    }

    public static readonly DependencyProperty PathDataProperty =
        DependencyProperty.Register(nameof(PathData), typeof(string), typeof(PathIconButton), null);

    public PathIconButton()
    {
        this.DefaultStyleKey = typeof(PathIconButton);
    }
}
