using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Loads an image frame from an image file in the specified size.
/// </summary>
public class IconExtension : MarkupExtension
{
    private string _source;

    /// <summary>
    /// Path to an image file.
    /// </summary>
    public string Source
    {
        get => _source;
        // The setter prefixes the pack URI root, so Source must be given as an
        // application-relative path such as "/Images/app.ico".
        set => _source = "pack://application:,,," + value;
    }

    /// <summary>
    /// Desired width of the image in whole numbers.
    /// </summary>
    public int Size { get; set; }

    public IconExtension()
    { }

    public IconExtension(string source, int size)
    {
        Source = source;
        Size = size;
    }

    /// <summary>
    /// Returns the frame whose width equals Size, or the narrowest frame when none matches.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var decoder = BitmapDecoder.Create(new Uri(this.Source), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);

        // Several frames may share the requested width; the first one is taken.
        var frame = decoder.Frames.FirstOrDefault(f => f.Width == this.Size);
        if (frame == null)
            frame = decoder.Frames.OrderBy(f => f.Width).First();

        return frame;
    }
}
