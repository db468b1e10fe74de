using Obdenix.Common.Win32.Enums;

namespace Obdenix.Common.Win32.Structs
{
    /// <summary>
    /// The display mode a box reports (api/display), with the names of the Win32 DEVMODE fields
    /// the Designer reads.
    /// </summary>
    public struct Devmode
    {
        public int dmPelsWidth;

        public int dmPelsHeight;

        public ScreenOrientation dmDisplayOrientation;
    }
}
