using CefSharp;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The browser engine's settings from the package's browser options.
    /// </summary>
    public class ObdenixCefSharpSettings : CefSettings
    {
        /// <param name="allowAllCertificates">Accept sites whose certificate does not verify.</param>
        /// <param name="userAgent">Sent instead of the engine's own user agent when set.</param>
        /// <param name="allowCrossPlatformUsage">Let pages load from other origins (no same-origin checks).</param>
        /// <param name="persistCache">Keep cookies and cache in <see cref="FolderPaths.CefCachePath"/> between runs.</param>
        public ObdenixCefSharpSettings(bool allowAllCertificates, string userAgent, bool allowCrossPlatformUsage, bool persistCache = false)
        {
            if (allowAllCertificates)
            {
                CefCommandLineArgs["ignore-certificate-errors"] = "1";
            }

            if (!string.IsNullOrWhiteSpace(userAgent))
            {
                UserAgent = userAgent;
            }

            if (allowCrossPlatformUsage)
            {
                CefCommandLineArgs["disable-web-security"] = "1";
            }

            if (persistCache)
            {
                RootCachePath = FolderPaths.CefCachePath;
                CachePath = FolderPaths.CefCachePath;
            }
        }
    }
}
