using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The Windows known folders the Designer saves files to.
    /// </summary>
    public enum KnownFolder
    {
        Downloads
    }

    /// <summary>
    /// Finds the current user's known folders (e.g. Downloads, which the user may have moved)
    /// through the shell.
    /// </summary>
    public static class KnownFoldersHelper
    {
        private static readonly Dictionary<KnownFolder, Guid> KnownFolderIds = new Dictionary<KnownFolder, Guid>
        {
            { KnownFolder.Downloads, new Guid("374DE290-123F-4565-9164-39C4925E467B") }
        };

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        /// <summary>The folder's current path; throws when the shell cannot give it.</summary>
        public static string GetPath(KnownFolder knownFolder)
        {
            var result = SHGetKnownFolderPath(KnownFolderIds[knownFolder], 0, IntPtr.Zero, out var path);
            if (result != 0)
            {
                Marshal.ThrowExceptionForHR(result);
            }

            return path;
        }
    }
}
