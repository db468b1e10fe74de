/*
 * Holds the name, descriptive string, key, identifier and state flags of one display device, with
 * no behavior.
 */
using Obdenix.Common.Win32.Enums;

namespace Obdenix.Common.Types
{
    public class DisplayInfo
    {
        public string DisplayName { get; set; }
        public string DisplayString { get; set; }
        public string DisplayKey { get; set; }
        public string DisplayId { get; set; }
        public DisplayDeviceStateFlags Flags { get; set; }
    }
}
