/*
 * A panel that only registers an Orientation dependency property, defaulting to Horizontal; it
 * overrides neither measure nor arrange.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixWrapPanel : Panel
{
    public static readonly DependencyProperty OrientationProperty =
       DependencyProperty.Register("Orientation", typeof(Orientation),
       typeof(ObdenixWrapPanel), new PropertyMetadata(Orientation.Horizontal));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
}
