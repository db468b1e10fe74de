/*
 * Classifies a user agent string into a browser name and an operating system name. It uses
 * case-insensitive substring checks tried in a fixed order and returns the first match, or
 * Unknown.
 */
using System;

namespace Obdenix.HUB.BLL.Services;

internal static class WebRuntimeUserAgentParser
{
    public static (string browser, string os) Parse(string userAgent)
    {
        // Null, empty or whitespace input returns Unknown for both parts without scanning.
        if (string.IsNullOrWhiteSpace(userAgent))
        {
            return ("Unknown", "Unknown");
        }

        return (ParseBrowser(userAgent), ParseOperatingSystem(userAgent));
    }

    private static string ParseBrowser(string ua)
    {
        // Order matters: Edge UA includes "Chrome" and "Safari"; Opera UA includes "Chrome";
        // CriOS = Chrome on iOS; FxiOS = Firefox on iOS.
        if (Contains(ua, "Edg") || Contains(ua, "Edge")) return "Edge";
        if (Contains(ua, "OPR") || Contains(ua, "Opera")) return "Opera";
        if (Contains(ua, "SamsungBrowser")) return "Samsung Internet";
        if (Contains(ua, "Firefox") || Contains(ua, "FxiOS")) return "Firefox";
        if (Contains(ua, "CriOS")) return "Chrome";
        if (Contains(ua, "Chrome") || Contains(ua, "Chromium")) return "Chrome";
        // Safari comes after the Chrome checks because Chrome user agents also contain Safari.
        if (Contains(ua, "Safari")) return "Safari";
        // The Internet Explorer tokens are checked last; they match only when none of the earlier
        // tokens appear.
        if (Contains(ua, "MSIE") || Contains(ua, "Trident")) return "Internet Explorer";

        return "Unknown";
    }

    /// <summary>
    /// Order matters here too: iPhone strings also contain Mac OS, so iOS is tested first, and
    /// Android strings contain Linux, so Android precedes Linux.
    /// </summary>
    private static string ParseOperatingSystem(string ua)
    {
        if (Contains(ua, "Windows")) return "Windows";
        if (Contains(ua, "Android")) return "Android";
        if (Contains(ua, "iPhone") || Contains(ua, "iPad") || Contains(ua, "iPod")) return "iOS";
        if (Contains(ua, "Mac OS")) return "macOS";
        if (Contains(ua, "CrOS")) return "ChromeOS";
        if (Contains(ua, "Linux")) return "Linux";

        return "Unknown";
    }

    /// <summary>
    /// Ordinal, case-insensitive search, so the token "edg" also matches inside longer words such
    /// as "Edge".
    /// </summary>
    private static bool Contains(string haystack, string needle) =>
        haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
}
