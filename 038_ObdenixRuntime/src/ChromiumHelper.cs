/*
 * Loads the CefSharp core assembly from the application's base directory and points a browser at
 * inline HTML by packing that HTML into a data URI.
 */
using CefSharp.Web;
using System;
using System.IO;
using System.Reflection;

namespace Obdenix.Runtime
{
    public static class ChromiumHelper
    {
        public static void TryUseChromium()
        {
            try
            {
                Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + @"\CefSharp.Core.dll");
            }
            catch (Exception ex)
            {
                // Any load failure is rethrown as FileNotFoundException, with the original as the
                // inner exception, so callers catch one type to detect the missing Chromium
                // runtime.
                throw new FileNotFoundException("Chromium core assembly not available.", ex);
            }
        }

        public static void SetAddressWithDataUriString(ObdenixChromiumWebBrowser browser, string html)
        {
            // A null browser or empty HTML leaves the current address unchanged.
            if (browser != null && !html.IsNullOrEmpty())
            {
                var htmlString = new HtmlString(html, false);
                var dataUri = htmlString.ToDataUriString();

                browser.Address = dataUri;
            }
        }
    }
}
