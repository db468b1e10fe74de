using System;

namespace Obdenix.Common.Win32
{
    /// <summary>
    ///     Common constants used for native interop.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        ///     Indicates that the environment block of the new process uses Unicode characters.
        /// </summary>
        internal const Int32 CreateUnicodeEnvironment = 0x00000400;

        /// <summary>
        ///     The process is a console application that is being run without a console window.
        ///     Therefore, the console handle for the application is not set.
        /// </summary>
        internal const Int32 CreateNoWindow = 0x08000000;

        /// <summary>
        ///     Indicates an invalid Terminal Services session ID.
        /// </summary>
        internal const UInt32 InvalidSessionId = UInt32.MaxValue;

        /// <summary>
        ///     Defines the current terminal server.
        /// </summary>
        internal static readonly IntPtr WtsCurrentServerHandle = IntPtr.Zero;
    }
}
