using System.Runtime.InteropServices;

// The display helper of the Runtime and the web runtime's management API; the Designer asks it whether a
// box's resolution is above full HD.

namespace Obdenix.Common.Helpers
{
    /// <summary>
    /// Result of ChangeDisplaySettingsEx (the Win32 DISP_CHANGE_* codes).
    /// </summary>
    public enum DispChange
    {
        Successful = 0,
        Restart = 1,
        Failed = -1,
        BadMode = -2,
        NotUpdated = -3,
        BadFlags = -4,
        BadParam = -5,
        BadDualView = -6
    }

    /// <summary>
    /// The primary display's current mode, as reported by the management API.
    /// </summary>
    public class DisplayDeviceInfo
    {
        public string DeviceName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>0 = 0°, 1 = 90°, 2 = 180°, 3 = 270° (DMDO_*).</summary>
        public int Orientation { get; set; }
        public int RefreshRate { get; set; }
        public int BitsPerPixel { get; set; }
    }

    /// <summary>
    /// Reads and changes the primary display's mode through user32 (EnumDisplaySettings,
    /// ChangeDisplaySettingsEx).
    /// </summary>
    public static class DisplayHelper
    {
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DM_BITSPERPEL = 0x40000;
        private const int DM_PELSWIDTH = 0x80000;
        private const int DM_PELSHEIGHT = 0x100000;
        private const int DM_DISPLAYFREQUENCY = 0x400000;
        private const int DM_DISPLAYORIENTATION = 0x80;
        private const int CDS_UPDATEREGISTRY = 0x01;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ChangeDisplaySettingsEx(string deviceName, ref DEVMODE devMode, nint hwnd, int flags, nint lParam);

        private static DEVMODE NewDevMode() => new DEVMODE { dmSize = (short)Marshal.SizeOf<DEVMODE>() };

        private static DEVMODE GetCurrentMode()
        {
            var mode = NewDevMode();
            // Off Windows there is no user32: no display mode is reported.
            if (OperatingSystem.IsWindows() && !EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode))
            {
                throw new InvalidOperationException("The current display settings could not be read.");
            }
            return mode;
        }

        public static DisplayDeviceInfo QueryDisplayDeviceInfo()
        {
            var mode = GetCurrentMode();
            return new DisplayDeviceInfo
            {
                DeviceName = mode.dmDeviceName,
                Width = mode.dmPelsWidth,
                Height = mode.dmPelsHeight,
                Orientation = mode.dmDisplayOrientation,
                RefreshRate = mode.dmDisplayFrequency,
                BitsPerPixel = mode.dmBitsPerPel
            };
        }

        /// <summary>
        /// A value of -1 keeps that setting. Turning between portrait and landscape swaps width and
        /// height unless both are given.
        /// </summary>
        public static DispChange ChangeDisplaySettings(int height, int width, int orientation)
        {
            var mode = GetCurrentMode();
            if (orientation >= 0 && orientation != mode.dmDisplayOrientation)
            {
                if ((orientation % 2) != (mode.dmDisplayOrientation % 2))
                {
                    (mode.dmPelsWidth, mode.dmPelsHeight) = (mode.dmPelsHeight, mode.dmPelsWidth);
                }
                mode.dmDisplayOrientation = orientation;
                mode.dmFields |= DM_DISPLAYORIENTATION;
            }
            if (width >= 0)
            {
                mode.dmPelsWidth = width;
            }
            if (height >= 0)
            {
                mode.dmPelsHeight = height;
            }
            mode.dmFields |= DM_PELSWIDTH | DM_PELSHEIGHT;
            return (DispChange)ChangeDisplaySettingsEx(null, ref mode, 0, CDS_UPDATEREGISTRY, 0);
        }

        public static (uint width, uint height, uint refreshRate) GetPrimaryResolution()
        {
            var mode = GetCurrentMode();
            return ((uint)mode.dmPelsWidth, (uint)mode.dmPelsHeight, (uint)mode.dmDisplayFrequency);
        }

        /// <summary>Every distinct width, height and refresh rate the primary display offers.</summary>
        public static IReadOnlyList<(uint width, uint height, uint refreshRate)> GetSupportedScreenResolutions()
        {
            var result = new List<(uint width, uint height, uint refreshRate)>();
            var mode = NewDevMode();
            for (var i = 0; OperatingSystem.IsWindows() && EnumDisplaySettings(null, i, ref mode); i++)
            {
                var entry = ((uint)mode.dmPelsWidth, (uint)mode.dmPelsHeight, (uint)mode.dmDisplayFrequency);
                if (!result.Contains(entry))
                {
                    result.Add(entry);
                }
            }
            return result;
        }

        /// <summary>The supported modes with the same aspect ratio as the current one.</summary>
        public static IReadOnlyList<(uint width, uint height, uint refreshRate)> GetProportionalModes()
        {
            var (width, height, _) = GetPrimaryResolution();
            return GetSupportedScreenResolutions()
                .Where(m => (long)m.width * height == (long)m.height * width)
                .ToList();
        }

        public static void ChangeDisplayResolution(int width, int height, int refreshRate)
        {
            var mode = GetCurrentMode();
            mode.dmPelsWidth = width;
            mode.dmPelsHeight = height;
            mode.dmDisplayFrequency = refreshRate;
            mode.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY | DM_BITSPERPEL;
            var result = (DispChange)ChangeDisplaySettingsEx(null, ref mode, 0, CDS_UPDATEREGISTRY, 0);
            if (result != DispChange.Successful && result != DispChange.Restart)
            {
                throw new InvalidOperationException($"The display mode {width}x{height}@{refreshRate} could not be set ({result}).");
            }
        }

        /// <summary>True when either side is larger than full HD (1920x1080) in its orientation.</summary>
        public static bool IsResolutionLargerThanFullHD(int width, int height) =>
            width > height ? width > 1920 || height > 1080 : width > 1080 || height > 1920;
    }
}
