using Obdenix.Common.Win32.Enums;

namespace Obdenix.Common.Win32.Structs
{
    /// <summary>
    /// The display mode a box reports (api/display), with the names of the Win32 DEVMODE fields
    /// the Designer reads. The box sends them as Width, Height and Orientation.
    /// </summary>
    public struct Devmode
    {
        [Newtonsoft.Json.JsonProperty("Width")]
        public int dmPelsWidth;

        [Newtonsoft.Json.JsonProperty("Height")]
        public int dmPelsHeight;

        [Newtonsoft.Json.JsonProperty("Orientation")]
        public ScreenOrientation dmDisplayOrientation;
    }
}
