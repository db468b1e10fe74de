/*
 * Reads and writes the current user's WinINet proxy values in the registry and maps them to a
 * Proxy. Enable and Disable only change registry values. Refresh is a separate call that asks
 * WinINet to pick up the change.
 */
using Obdenix.Runtime;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Obdenix.Runtime
{
    internal static class ProxySettings
    {
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPTION_REFRESH = 37;
        private const string KeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
        /// <summary>
        /// This marker in ProxyOverride stands for bypassing local addresses. Get turns it into
        /// BypassProxyOnLocal.
        /// </summary>
        private const string ProxyBypassLocal = "<local>";

        [DllImport("wininet.dll")]
        static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static Proxy Get()
        {
            using (var rKey = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                // With ProxyEnable absent or 0, Get returns an empty Proxy, and server and
                // override values are ignored.
                var proxyEnableValue = (int)rKey.GetValue("ProxyEnable", 0);
                if (proxyEnableValue == 0)
                {
                    return new Proxy();
                }

                var proxyServerValue = (string)rKey.GetValue("ProxyServer", string.Empty);
                var proxyOverrideValue = (string)rKey.GetValue("ProxyOverride", string.Empty);
                // Example: host1;<local>; splits into host1 and <local>, because empty entries are
                // dropped. The marker is then removed, giving BypassProxyOnLocal true and the list
                // host1.
                var proxyOverrides = proxyOverrideValue.Split([';'], StringSplitOptions.RemoveEmptyEntries);

                var bypassProxyOnLocal = proxyOverrides.Contains(ProxyBypassLocal);
                if (bypassProxyOnLocal)
                {
                    var list = new System.Collections.Generic.List<string>(proxyOverrides);
                    list.Remove(ProxyBypassLocal);
                    proxyOverrides = list.ToArray();
                }

                return new Proxy(proxyServerValue, bypassProxyOnLocal, proxyOverrides);
            }
        }

        public static bool Enable(string proxyServer, string proxyOverride)
        {
            using (var rKey = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                rKey.SetValue("ProxyEnable", 1);
                rKey.SetValue("ProxyServer", proxyServer);
                rKey.SetValue("ProxyOverride", proxyOverride);

                // Success is judged by reading ProxyEnable back after writing it.
                return (int)rKey.GetValue("ProxyEnable", 0) == 1;
            }
        }

        public static bool Disable()
        {

            using (var rKey = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                rKey.SetValue("ProxyEnable", 0);
                // DeleteValue skips a value that is already absent, for example when Disable is
                // called twice.
                rKey.DeleteValue("ProxyServer", false);
                rKey.DeleteValue("ProxyOverride", false);

                // The fallback of 1 makes a missing ProxyEnable value count as failure.
                return (int)rKey.GetValue("ProxyEnable", 1) == 0;
            }
        }

        /// <summary>
        /// The settings-changed notice goes first and the refresh second.
        /// </summary>
        public static void Refresh()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
