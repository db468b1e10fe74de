/*
 * Four-byte ARGB colour mock. Its parameterless constructor gives opaque black, with alpha 255 and
 * all colour channels 0.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal struct ColorMock
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public ColorMock()
        {
            A = 255;
            R = 0;
            G = 0;
            B = 0;
        }

        public override string ToString()
        {
            // Formats each channel as two uppercase hex digits in A, R, G, B order; for example,
            // A=255, R=0, G=128, B=255 gives "#FF0080FF".
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }

        public static ColorMock FromArgb(byte a, byte r, byte g, byte b)
        {
            return default(ColorMock);
        }

        [MockMemberIgnore]
        public static ColorMock FromColor(System.Windows.Media.Color color)
        {
            // Copies each channel from a WPF Color unchanged.
            return new ColorMock
            {
                A = color.A,
                R = color.R,
                G = color.G,
                B = color.B
            };
        }
    }
}
