/*
 * Reads when an open registry key was last written, using the Win32 RegQueryInfoKey call, and
 * returns the time as UTC. Only the last-write time is requested, and every other output pointer
 * is passed as null. Each failure path returns DateTime.MinValue: no key, a nonzero API result, a
 * zero timestamp or an exception. Callers therefore test against that value rather than catching
 * errors.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Liest den Zeitstempel des letzten Schreibvorgangs eines offenen Registrierungsschlüssels
    /// (<c>RegQueryInfoKey</c> → <c>lpftLastWriteTime</c>).
    /// </summary>
    public static class RegistryTimestamp
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryInfoKey(
            Microsoft.Win32.SafeHandles.SafeRegistryHandle hKey,
            IntPtr lpClass,
            IntPtr lpcchClass,
            IntPtr lpReserved,
            IntPtr lpcSubKeys,
            IntPtr lpcbMaxSubKeyLen,
            IntPtr lpcbMaxClassLen,
            IntPtr lpcValues,
            IntPtr lpcbMaxValueNameLen,
            IntPtr lpcbMaxValueLen,
            IntPtr lpcbSecurityDescriptor,
            out System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

        /// <summary>
        /// Gibt den Zeitpunkt der letzten Änderung des Schlüssels in UTC zurück. Ohne offenen Schlüssel
        /// und bei fehlgeschlagener Abfrage ist das Ergebnis <see cref="DateTime.MinValue"/>.
        /// </summary>
        public static DateTime LastWriteUtc(RegistryKey? key)
        {
            if (key == null)
            {
                return DateTime.MinValue;
            }

            try
            {
                // Passing IntPtr.Zero makes the API skip those outputs, so only lpftLastWriteTime
                // is filled.
                var result = RegQueryInfoKey(
                    key.Handle,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    out var lastWrite);
                // A nonzero result is a Win32 error code and raises no exception, so it is checked
                // here.
                if (result != 0)
                {
                    return DateTime.MinValue;
                }

                // The low part is cast to uint so that a negative int is not sign-extended over
                // the high word; for example, high 1 and low -1 give 0x1FFFFFFFF.
                var fileTime = ((long)lastWrite.dwHighDateTime << 32) | (uint)lastWrite.dwLowDateTime;
                return fileTime > 0 ? DateTime.FromFileTimeUtc(fileTime) : DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
