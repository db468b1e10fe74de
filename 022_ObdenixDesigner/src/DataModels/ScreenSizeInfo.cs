/*
 * Holds a screen width and height with 1920x1080 defaults, and rejects any side smaller than 300
 * on validation.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

[System.Diagnostics.DebuggerDisplay("{Width}x{Height}")]
public class ScreenSizeInfo : InfoObject
{
    private double _width, _height;
    private const double DefaultWidth = 1920;
    private const double DefaultHeight = 1080;

    public double Width
    {
        get { return _width; }
        set
        {
            SetProperty(value, ref _width);
        }
    }

    public double Height
    {
        get { return _height; }
        set
        {
            SetProperty(value, ref _height);
        }
    }

    public ScreenSizeInfo()
    {
        Width = DefaultWidth;
        Height = DefaultHeight;
    }

    protected override object CloneOverride()
    {
        // The copy carries only the two sizes, for example 1280x720 gives a new 1280x720 instance.
        return new ScreenSizeInfo() { Width = Width, Height = Height };
    }

    public override void Validate(ValidationResultCollection messages)
    {
        // Each side is checked on its own, so a 1280x200 size reports only the height error.
        if (Width < 300)
            messages.AddError(ResourcesHelper.GetValue("ScreenSizeInfo_ScreenSizeWidthMustBeAtLeast_0_", 300));

        if (Height < 300)
            messages.AddError(ResourcesHelper.GetValue("ScreenSizeInfo_ScreenSizeHeightMustBeAtLeast_0_", 300));
    }
}
