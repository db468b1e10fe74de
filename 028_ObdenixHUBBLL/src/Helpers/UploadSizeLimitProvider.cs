namespace Obdenix.HUB.BLL.Helpers;

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Serilog;

/// <summary>
/// Provides the maximum allowed upload size derived from web.config.
/// The value is read defensively from the requestLimits element.
/// </summary>
public static class UploadSizeLimitProvider
{
    /// <summary>
    /// Read once per process; later changes to web.config are not seen until restart.
    /// </summary>
    private static readonly Lazy<long?> LazyMaxAllowedContentLength =
        new Lazy<long?>(ReadMaxAllowedContentLength);

    /// <summary>
    /// Gets the maximum allowed upload size in bytes, read from web.config.
    /// </summary>
    public static long? MaxAllowedContentLength
    {
        get { return LazyMaxAllowedContentLength.Value; }
    }

    private static long? ReadMaxAllowedContentLength()
    {
        string baseDirPath = Path.Combine(AppContext.BaseDirectory, "web.config");
        string currentDirPath = Path.Combine(Directory.GetCurrentDirectory(), "web.config");

        // The application base directory wins over the working directory; the second is tried only
        // if the first gives no usable value.
        foreach (string webConfigPath in new[] { baseDirPath, currentDirPath })
        {
            try
            {
                if (!File.Exists(webConfigPath))
                    continue;

                XDocument document = XDocument.Load(webConfigPath);
                // Takes the first requestLimits element anywhere in the file that has a non-blank
                // maxAllowedContentLength.
                string rawValue = document.Descendants("requestLimits")
                    .Select(e => e.Attribute("maxAllowedContentLength")?.Value)
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

                long parsed;
                // Zero, negative or non-numeric values count as not set, and the next path is
                // tried.
                if (long.TryParse(rawValue, out parsed) && parsed > 0)
                    return parsed;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not read the upload size limit from '{Path}'.", webConfigPath);
            }
        }

        // Null means no limit was found in either location.
        return null;
    }
}
