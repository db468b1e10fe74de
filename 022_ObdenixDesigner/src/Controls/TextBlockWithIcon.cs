/*
 * Defines a lookless control that shows text with an icon: it only declares properties, and its
 * look comes from a style keyed by its type. Text, Icon and IconPosition describe the content, and
 * IconWidth and IconHeight size the icon at 18 by 18 by default. The font and foreground
 * properties reuse the TextElement properties, so they take the values set on parent elements in
 * the same way a TextBlock does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

public class TextBlockWithIcon : Control
{
    public TextBlockWithIcon()
    {
        // Makes WPF look up the default style under this type's key, not under the Control key, so
        // a style for TextBlockWithIcon must exist for anything to render.
        DefaultStyleKey = typeof(TextBlockWithIcon);
    }

    /// <summary>
    /// Defaults to an empty string rather than null, so a template binding to it gets text even
    /// when nothing is set.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextBlockWithIcon), new PropertyMetadata(string.Empty));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Held as a string and not as an image; the template decides how the value is turned into an
    /// icon. Defaults to empty.
    /// </summary>
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(string), typeof(TextBlockWithIcon), new PropertyMetadata(string.Empty));

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>
    /// The icon is on the left unless another TextBlockWithIconPosition value is set.
    /// </summary>
    public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register(nameof(IconPosition), typeof(TextBlockWithIconPosition), typeof(TextBlockWithIcon), new PropertyMetadata(TextBlockWithIconPosition.Left));

    public TextBlockWithIconPosition IconPosition
    {
        get => (TextBlockWithIconPosition)GetValue(IconPositionProperty);
        set => SetValue(IconPositionProperty, value);
    }

    /// <summary>
    /// AddOwner shares TextElement's property and its metadata, including inheritance, so a
    /// FontSize set on a parent panel flows down here unless set locally.
    /// </summary>
    public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(TextBlockWithIcon));

    public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(TextBlockWithIcon));

    public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(TextBlockWithIcon));

    public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(TextBlockWithIcon));

    /// <summary>
    /// These wrappers read and write the shared properties declared above, so setting FontSize here
    /// is the same as setting TextElement.FontSize on this element.
    /// </summary>
    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    public FontWeight FontWeight
    {
        get => (FontWeight)GetValue(FontWeightProperty);
        set => SetValue(FontWeightProperty, value);
    }

    public FontFamily FontFamily
    {
        get => (FontFamily)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    /// <summary>
    /// Binds two-way by default, so a binding on IconWidth with no mode also pushes changes back to
    /// its source; the default is 18 device-independent units.
    /// </summary>
    public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(TextBlockWithIcon), new FrameworkPropertyMetadata((double)18, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    /// <summary>
    /// Same defaults and two-way binding as IconWidth, so a default icon is 18 by 18.
    /// </summary>
    public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(TextBlockWithIcon), new FrameworkPropertyMetadata((double)18, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }
}
