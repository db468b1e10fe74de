using System.Windows.Media;

namespace Obdenix.Designer.Scripting.Mocks;

internal class ColorsMock
{
    /// <summary>
    /// Static auto-property initializers run once, top to bottom, when ColorsMock is first
    /// initialized. If ColorMock.FromColor throws for any one colour, the whole type initializer
    /// fails. After that, reading any property in this class raises TypeInitializationException,
    /// not just the property for the failing colour.
    /// </summary>
    public static ColorMock AliceBlue { get; } = ColorMock.FromColor(Colors.AliceBlue);
    public static ColorMock AntiqueWhite { get; } = ColorMock.FromColor(Colors.AntiqueWhite);
    /// <summary>
    /// WPF gives Aqua and Cyan the same colour value, so two properties here wrap equal colours.
    /// Whether a script sees them as equal depends on ColorMock's equality, not on anything in this
    /// class.
    /// </summary>
    public static ColorMock Aqua { get; } = ColorMock.FromColor(Colors.Aqua);
    public static ColorMock Aquamarine { get; } = ColorMock.FromColor(Colors.Aquamarine);
    public static ColorMock Azure { get; } = ColorMock.FromColor(Colors.Azure);
    public static ColorMock Beige { get; } = ColorMock.FromColor(Colors.Beige);
    public static ColorMock Bisque { get; } = ColorMock.FromColor(Colors.Bisque);
    /// <summary>
    /// Black and White are the two ends of the opaque grey scale. From dark to light the greys in
    /// between run DimGray 105, Gray 128, DarkGray 169, Silver 192, LightGray 211, Gainsboro 220,
    /// WhiteSmoke 245, where each number is the shared value of all three channels.
    /// </summary>
    public static ColorMock Black { get; } = ColorMock.FromColor(Colors.Black);
    public static ColorMock BlanchedAlmond { get; } = ColorMock.FromColor(Colors.BlanchedAlmond);
    public static ColorMock Blue { get; } = ColorMock.FromColor(Colors.Blue);
    public static ColorMock BlueViolet { get; } = ColorMock.FromColor(Colors.BlueViolet);
    public static ColorMock Brown { get; } = ColorMock.FromColor(Colors.Brown);
    public static ColorMock BurlyWood { get; } = ColorMock.FromColor(Colors.BurlyWood);
    public static ColorMock CadetBlue { get; } = ColorMock.FromColor(Colors.CadetBlue);
    public static ColorMock Chartreuse { get; } = ColorMock.FromColor(Colors.Chartreuse);
    public static ColorMock Chocolate { get; } = ColorMock.FromColor(Colors.Chocolate);
    public static ColorMock Coral { get; } = ColorMock.FromColor(Colors.Coral);
    public static ColorMock CornflowerBlue { get; } = ColorMock.FromColor(Colors.CornflowerBlue);
    public static ColorMock Cornsilk { get; } = ColorMock.FromColor(Colors.Cornsilk);
    public static ColorMock Crimson { get; } = ColorMock.FromColor(Colors.Crimson);
    /// <summary>
    /// Same colour value as Aqua above. Removing either property drops that name from the class,
    /// even though the colour stays reachable through the other name.
    /// </summary>
    public static ColorMock Cyan { get; } = ColorMock.FromColor(Colors.Cyan);
    public static ColorMock DarkBlue { get; } = ColorMock.FromColor(Colors.DarkBlue);
    public static ColorMock DarkCyan { get; } = ColorMock.FromColor(Colors.DarkCyan);
    public static ColorMock DarkGoldenrod { get; } = ColorMock.FromColor(Colors.DarkGoldenrod);
    /// <summary>
    /// Despite its name, DarkGray is lighter than Gray: its channels are 169 against Gray's 128. A
    /// script that picks "dark" by name therefore gets the lighter of the two.
    /// </summary>
    public static ColorMock DarkGray { get; } = ColorMock.FromColor(Colors.DarkGray);
    public static ColorMock DarkGreen { get; } = ColorMock.FromColor(Colors.DarkGreen);
    public static ColorMock DarkKhaki { get; } = ColorMock.FromColor(Colors.DarkKhaki);
    public static ColorMock DarkMagenta { get; } = ColorMock.FromColor(Colors.DarkMagenta);
    public static ColorMock DarkOliveGreen { get; } = ColorMock.FromColor(Colors.DarkOliveGreen);
    public static ColorMock DarkOrange { get; } = ColorMock.FromColor(Colors.DarkOrange);
    public static ColorMock DarkOrchid { get; } = ColorMock.FromColor(Colors.DarkOrchid);
    public static ColorMock DarkRed { get; } = ColorMock.FromColor(Colors.DarkRed);
    public static ColorMock DarkSalmon { get; } = ColorMock.FromColor(Colors.DarkSalmon);
    public static ColorMock DarkSeaGreen { get; } = ColorMock.FromColor(Colors.DarkSeaGreen);
    public static ColorMock DarkSlateBlue { get; } = ColorMock.FromColor(Colors.DarkSlateBlue);
    public static ColorMock DarkSlateGray { get; } = ColorMock.FromColor(Colors.DarkSlateGray);
    public static ColorMock DarkTurquoise { get; } = ColorMock.FromColor(Colors.DarkTurquoise);
    public static ColorMock DarkViolet { get; } = ColorMock.FromColor(Colors.DarkViolet);
    public static ColorMock DeepPink { get; } = ColorMock.FromColor(Colors.DeepPink);
    public static ColorMock DeepSkyBlue { get; } = ColorMock.FromColor(Colors.DeepSkyBlue);
    /// <summary>
    /// DimGray, at 105 per channel, is the darkest named grey above Black.
    /// </summary>
    public static ColorMock DimGray { get; } = ColorMock.FromColor(Colors.DimGray);
    public static ColorMock DodgerBlue { get; } = ColorMock.FromColor(Colors.DodgerBlue);
    public static ColorMock Firebrick { get; } = ColorMock.FromColor(Colors.Firebrick);
    public static ColorMock FloralWhite { get; } = ColorMock.FromColor(Colors.FloralWhite);
    public static ColorMock ForestGreen { get; } = ColorMock.FromColor(Colors.ForestGreen);
    /// <summary>
    /// Same colour value as Magenta below, so these two properties wrap equal colours, as Aqua and
    /// Cyan do.
    /// </summary>
    public static ColorMock Fuchsia { get; } = ColorMock.FromColor(Colors.Fuchsia);
    public static ColorMock Gainsboro { get; } = ColorMock.FromColor(Colors.Gainsboro);
    public static ColorMock GhostWhite { get; } = ColorMock.FromColor(Colors.GhostWhite);
    public static ColorMock Gold { get; } = ColorMock.FromColor(Colors.Gold);
    public static ColorMock Goldenrod { get; } = ColorMock.FromColor(Colors.Goldenrod);
    public static ColorMock Gray { get; } = ColorMock.FromColor(Colors.Gray);
    /// <summary>
    /// Green is the half-intensity green, with its green channel at 128. Full-intensity green is
    /// Lime below, so the two names give visibly different colours and are not interchangeable.
    /// </summary>
    public static ColorMock Green { get; } = ColorMock.FromColor(Colors.Green);
    public static ColorMock GreenYellow { get; } = ColorMock.FromColor(Colors.GreenYellow);
    public static ColorMock Honeydew { get; } = ColorMock.FromColor(Colors.Honeydew);
    public static ColorMock HotPink { get; } = ColorMock.FromColor(Colors.HotPink);
    public static ColorMock IndianRed { get; } = ColorMock.FromColor(Colors.IndianRed);
    public static ColorMock Indigo { get; } = ColorMock.FromColor(Colors.Indigo);
    public static ColorMock Ivory { get; } = ColorMock.FromColor(Colors.Ivory);
    public static ColorMock Khaki { get; } = ColorMock.FromColor(Colors.Khaki);
    public static ColorMock Lavender { get; } = ColorMock.FromColor(Colors.Lavender);
    public static ColorMock LavenderBlush { get; } = ColorMock.FromColor(Colors.LavenderBlush);
    public static ColorMock LawnGreen { get; } = ColorMock.FromColor(Colors.LawnGreen);
    public static ColorMock LemonChiffon { get; } = ColorMock.FromColor(Colors.LemonChiffon);
    public static ColorMock LightBlue { get; } = ColorMock.FromColor(Colors.LightBlue);
    public static ColorMock LightCoral { get; } = ColorMock.FromColor(Colors.LightCoral);
    public static ColorMock LightCyan { get; } = ColorMock.FromColor(Colors.LightCyan);
    public static ColorMock LightGoldenrodYellow { get; } = ColorMock.FromColor(Colors.LightGoldenrodYellow);
    public static ColorMock LightGray { get; } = ColorMock.FromColor(Colors.LightGray);
    public static ColorMock LightGreen { get; } = ColorMock.FromColor(Colors.LightGreen);
    public static ColorMock LightPink { get; } = ColorMock.FromColor(Colors.LightPink);
    public static ColorMock LightSalmon { get; } = ColorMock.FromColor(Colors.LightSalmon);
    public static ColorMock LightSeaGreen { get; } = ColorMock.FromColor(Colors.LightSeaGreen);
    public static ColorMock LightSkyBlue { get; } = ColorMock.FromColor(Colors.LightSkyBlue);
    public static ColorMock LightSlateGray { get; } = ColorMock.FromColor(Colors.LightSlateGray);
    public static ColorMock LightSteelBlue { get; } = ColorMock.FromColor(Colors.LightSteelBlue);
    public static ColorMock LightYellow { get; } = ColorMock.FromColor(Colors.LightYellow);
    /// <summary>
    /// Lime has its green channel at 255 and the other two at 0. LimeGreen just below is a
    /// different, mixed colour.
    /// </summary>
    public static ColorMock Lime { get; } = ColorMock.FromColor(Colors.Lime);
    public static ColorMock LimeGreen { get; } = ColorMock.FromColor(Colors.LimeGreen);
    public static ColorMock Linen { get; } = ColorMock.FromColor(Colors.Linen);
    /// <summary>
    /// Same colour value as Fuchsia above.
    /// </summary>
    public static ColorMock Magenta { get; } = ColorMock.FromColor(Colors.Magenta);
    /// <summary>
    /// Maroon is half-intensity red, with its red channel at 128, while Red below is 255. Navy
    /// against Blue, Olive against Yellow and Teal against Aqua follow the same half-versus-full
    /// pattern.
    /// </summary>
    public static ColorMock Maroon { get; } = ColorMock.FromColor(Colors.Maroon);
    public static ColorMock MediumAquamarine { get; } = ColorMock.FromColor(Colors.MediumAquamarine);
    public static ColorMock MediumBlue { get; } = ColorMock.FromColor(Colors.MediumBlue);
    public static ColorMock MediumOrchid { get; } = ColorMock.FromColor(Colors.MediumOrchid);
    public static ColorMock MediumPurple { get; } = ColorMock.FromColor(Colors.MediumPurple);
    public static ColorMock MediumSeaGreen { get; } = ColorMock.FromColor(Colors.MediumSeaGreen);
    public static ColorMock MediumSlateBlue { get; } = ColorMock.FromColor(Colors.MediumSlateBlue);
    public static ColorMock MediumSpringGreen { get; } = ColorMock.FromColor(Colors.MediumSpringGreen);
    public static ColorMock MediumTurquoise { get; } = ColorMock.FromColor(Colors.MediumTurquoise);
    public static ColorMock MediumVioletRed { get; } = ColorMock.FromColor(Colors.MediumVioletRed);
    public static ColorMock MidnightBlue { get; } = ColorMock.FromColor(Colors.MidnightBlue);
    public static ColorMock MintCream { get; } = ColorMock.FromColor(Colors.MintCream);
    public static ColorMock MistyRose { get; } = ColorMock.FromColor(Colors.MistyRose);
    public static ColorMock Moccasin { get; } = ColorMock.FromColor(Colors.Moccasin);
    public static ColorMock NavajoWhite { get; } = ColorMock.FromColor(Colors.NavajoWhite);
    public static ColorMock Navy { get; } = ColorMock.FromColor(Colors.Navy);
    public static ColorMock OldLace { get; } = ColorMock.FromColor(Colors.OldLace);
    public static ColorMock Olive { get; } = ColorMock.FromColor(Colors.Olive);
    public static ColorMock OliveDrab { get; } = ColorMock.FromColor(Colors.OliveDrab);
    public static ColorMock Orange { get; } = ColorMock.FromColor(Colors.Orange);
    public static ColorMock OrangeRed { get; } = ColorMock.FromColor(Colors.OrangeRed);
    public static ColorMock Orchid { get; } = ColorMock.FromColor(Colors.Orchid);
    public static ColorMock PaleGoldenrod { get; } = ColorMock.FromColor(Colors.PaleGoldenrod);
    public static ColorMock PaleGreen { get; } = ColorMock.FromColor(Colors.PaleGreen);
    public static ColorMock PaleTurquoise { get; } = ColorMock.FromColor(Colors.PaleTurquoise);
    public static ColorMock PaleVioletRed { get; } = ColorMock.FromColor(Colors.PaleVioletRed);
    public static ColorMock PapayaWhip { get; } = ColorMock.FromColor(Colors.PapayaWhip);
    public static ColorMock PeachPuff { get; } = ColorMock.FromColor(Colors.PeachPuff);
    public static ColorMock Peru { get; } = ColorMock.FromColor(Colors.Peru);
    public static ColorMock Pink { get; } = ColorMock.FromColor(Colors.Pink);
    public static ColorMock Plum { get; } = ColorMock.FromColor(Colors.Plum);
    public static ColorMock PowderBlue { get; } = ColorMock.FromColor(Colors.PowderBlue);
    public static ColorMock Purple { get; } = ColorMock.FromColor(Colors.Purple);
    public static ColorMock Red { get; } = ColorMock.FromColor(Colors.Red);
    public static ColorMock RosyBrown { get; } = ColorMock.FromColor(Colors.RosyBrown);
    public static ColorMock RoyalBlue { get; } = ColorMock.FromColor(Colors.RoyalBlue);
    public static ColorMock SaddleBrown { get; } = ColorMock.FromColor(Colors.SaddleBrown);
    public static ColorMock Salmon { get; } = ColorMock.FromColor(Colors.Salmon);
    public static ColorMock SandyBrown { get; } = ColorMock.FromColor(Colors.SandyBrown);
    public static ColorMock SeaGreen { get; } = ColorMock.FromColor(Colors.SeaGreen);
    public static ColorMock SeaShell { get; } = ColorMock.FromColor(Colors.SeaShell);
    public static ColorMock Sienna { get; } = ColorMock.FromColor(Colors.Sienna);
    /// <summary>
    /// Silver at 192 per channel falls between DarkGray (169) and LightGray (211) on the grey
    /// scale.
    /// </summary>
    public static ColorMock Silver { get; } = ColorMock.FromColor(Colors.Silver);
    public static ColorMock SkyBlue { get; } = ColorMock.FromColor(Colors.SkyBlue);
    public static ColorMock SlateBlue { get; } = ColorMock.FromColor(Colors.SlateBlue);
    public static ColorMock SlateGray { get; } = ColorMock.FromColor(Colors.SlateGray);
    public static ColorMock Snow { get; } = ColorMock.FromColor(Colors.Snow);
    public static ColorMock SpringGreen { get; } = ColorMock.FromColor(Colors.SpringGreen);
    public static ColorMock SteelBlue { get; } = ColorMock.FromColor(Colors.SteelBlue);
    public static ColorMock Tan { get; } = ColorMock.FromColor(Colors.Tan);
    public static ColorMock Teal { get; } = ColorMock.FromColor(Colors.Teal);
    public static ColorMock Thistle { get; } = ColorMock.FromColor(Colors.Thistle);
    public static ColorMock Tomato { get; } = ColorMock.FromColor(Colors.Tomato);
    /// <summary>
    /// Transparent is the only colour here with alpha zero; every other property wraps a fully
    /// opaque colour. Anything drawn with it shows nothing, whatever its RGB channels hold.
    /// </summary>
    public static ColorMock Transparent { get; } = ColorMock.FromColor(Colors.Transparent);
    public static ColorMock Turquoise { get; } = ColorMock.FromColor(Colors.Turquoise);
    public static ColorMock Violet { get; } = ColorMock.FromColor(Colors.Violet);
    public static ColorMock Wheat { get; } = ColorMock.FromColor(Colors.Wheat);
    /// <summary>
    /// White has all three channels at 255, the top of the grey scale that starts at Black.
    /// </summary>
    public static ColorMock White { get; } = ColorMock.FromColor(Colors.White);
    public static ColorMock WhiteSmoke { get; } = ColorMock.FromColor(Colors.WhiteSmoke);
    public static ColorMock Yellow { get; } = ColorMock.FromColor(Colors.Yellow);
    public static ColorMock YellowGreen { get; } = ColorMock.FromColor(Colors.YellowGreen);
}
