using System.Runtime.InteropServices;
using Microsoft.Win32;
using Obdenix.Common;

namespace Obdenix.Designer.Core;

/// <summary>
/// Manage the local proxy settings.
/// </summary>
internal static class ProxySettings
{
    #region Fields

    /// <summary>
    /// wininet option codes passed to InternetSetOption to make running programs notice the change.
    /// </summary>
    private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

    private const int INTERNET_OPTION_REFRESH = 37;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the current proxy.
    /// </summary>
    public static Proxy Get()
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

        // A missing ProxyEnable counts as disabled and yields an empty proxy; other values are
        // ignored in that case.
        if ((int)key.GetValue("ProxyEnable", 0) == 0)
        {
            return new Proxy();
        }

        string address = (string)key.GetValue("ProxyServer", string.Empty);

        // ProxyOverride is semicolon separated; empty entries are dropped, so "a;;b" gives two
        // entries.
        string[] bypassList = ((string)key.GetValue("ProxyOverride", string.Empty)).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        // The "<local>" token is turned into the BypassProxyOnLocal flag rather than kept in the
        // list.
        bool bypassProxyOnLocal = bypassList.Contains("<local>");

        if (bypassProxyOnLocal)
        {
            var temp = new List<string>(bypassList);
            // Remove drops only the first "<local>"; a duplicate would stay in the list.
            temp.Remove("<local>");
            bypassList = temp.ToArray();
        }

        return new Proxy(address, bypassProxyOnLocal, bypassList);
    }

    [DllImport("wininet.dll")]
    private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

    /// <summary>
    /// Enabled the proxy.
    /// </summary>
    public static bool Enable(string proxyServer, string proxyOverride)
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

        // The registry change alone does not reach running programs; Refresh must be called
        // afterwards.
        key.SetValue("ProxyEnable", 1);
        key.SetValue("ProxyServer", proxyServer);
        key.SetValue("ProxyOverride", proxyOverride);

        // Reads the value back to report whether the write took effect.
        return (int)key.GetValue("ProxyEnable", 0) == 1;
    }

    /// <summary>
    /// Disabled the proxy.
    /// </summary>
    public static bool Disable()
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

        key.SetValue("ProxyEnable", 0);
        // DeleteValue skips a value that does not exist, so disabling twice succeeds.
        key.DeleteValue("ProxyServer", false);
        key.DeleteValue("ProxyOverride", false);

        return (int)key.GetValue("ProxyEnable", 1) == 0;
    }

    /// <summary>
    /// Refreshes the proxy to apply the new settings.
    /// </summary>
    public static void Refresh()
    {
        // Settings-changed must come before refresh so the refresh picks up the new values.
        InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
        InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
    }
    #endregion
}
