using System;

namespace Obdenix.Common.Win32.Enums
{
    /// <summary>
    /// State flags of a Win32 DISPLAY_DEVICE.
    /// </summary>
    [Flags]
    public enum DisplayDeviceStateFlags
    {
        None = 0x0,
        AttachedToDesktop = 0x1,
        MultiDriver = 0x2,
        PrimaryDevice = 0x4,
        MirroringDriver = 0x8,
        VgaCompatible = 0x10,
        Removable = 0x20,
        Disconnect = 0x2000000,
        Remote = 0x4000000,
        ModesPruned = 0x8000000
    }

    /// <summary>
    /// Win32 DEVMODE display orientation.
    /// </summary>
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 1,
        Angle180 = 2,
        Angle270 = 3
    }
}
