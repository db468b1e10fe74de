/*
 * Holds one display's device name, desktop position, orientation, resolution, refresh frequency
 * and raw flag bits as plain settable properties, with no validation.
 */
using Obdenix.Common.Win32.Enums;

namespace Obdenix.Common.Types
{
    public class DisplaySettings
    {
        public string DeviceName { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public ScreenOrientation Orientation { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int DisplayFlags { get; set; }
        public int Frequency { get; set; }
    }
}
