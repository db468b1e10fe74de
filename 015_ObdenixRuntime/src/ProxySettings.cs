/*
 * Reads and writes the current user's Windows Internet Settings proxy values ProxyEnable,
 * ProxyServer and ProxyOverride, and converts them to and from a Proxy. Enable and Disable only
 * change the registry and report whether ProxyEnable reads back as expected; Refresh is the
 * separate step that tells WinINet, through InternetSetOption, that its settings changed and
 * should be reloaded.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Obdenix;

namespace Obdenix.Runtime
{
    static class ProxySettings
    {
        const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll")]
        static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static Proxy Get()
        {
            using (var registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
            {
                var enabled = (int)registry.GetValue("ProxyEnable", 0);

                // A disabled proxy gives an empty Proxy, whatever server or overrides are still
                // stored.
                if (enabled == 0)
                {
                    return new Proxy();
                }

                var server = (string)registry.GetValue("ProxyServer", string.Empty);
                var overrides = (string)registry.GetValue("ProxyOverride", string.Empty);

                var overridesItems = overrides.Split(';', StringSplitOptions.RemoveEmptyEntries);

                // The <local> override entry becomes the BypassProxyOnLocal flag and is taken out
                // of the list, so "*.corp;<local>" yields true and a list holding only "*.corp".
                var bypassProxyOnLocal = overridesItems.Contains("<local>");

                if (bypassProxyOnLocal)
                {
                    var list = new System.Collections.Generic.List<string>(overridesItems);

                    list.Remove("<local>");

                    overridesItems = list.ToArray();
                }

                return new Proxy(server, bypassProxyOnLocal, overridesItems);
            }
        }

        public static bool Enable(string proxyServer, string proxyOverride)
        {
            using (var registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
            {
                registry.SetValue("ProxyEnable", 1);
                registry.SetValue("ProxyServer", proxyServer);
                registry.SetValue("ProxyOverride", proxyOverride);

                return (int)registry.GetValue("ProxyEnable", 0) == 1;
            }
        }

        public static bool Disable()
        {
            using (var registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
            {
                registry.SetValue("ProxyEnable", 0);
                // DeleteValue skips a value that is already absent, so disabling when no server or
                // override is stored still succeeds.
                registry.DeleteValue("ProxyServer", false);
                registry.DeleteValue("ProxyOverride", false);

                // Reading back with a default of 1 makes a missing ProxyEnable count as failure.
                return (int)registry.GetValue("ProxyEnable", 1) == 0;
            }
        }

        public static void Refresh()
        {
            // Both calls pass no handle and no buffer, so they are not tied to a particular
            // internet handle; settings-changed is sent first, then refresh.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
