/*
 * Reads an embedded manifest resource from a type's assembly and returns its bytes as a base64
 * string.
 */
using System;
using System.IO;

namespace Obdenix.ExtensionKit;

internal static class ImageSourceHelper
{
    /// <summary>
    /// Looks in this library's own assembly.
    /// </summary>
    public static string GetImageStringFromEmbeddedResource(string key) =>
        GetImageStringFromEmbeddedResource(typeof(ImageSourceHelper), key);

    public static string GetImageStringFromEmbeddedResource(Type type, string key)
    {
        try
        {
            using var stream = type.Assembly.GetManifestResourceStream(key);
            // A missing resource gives a null stream and ends with a null result.
            if (stream != null)
            {
                using var ms = new MemoryStream();
                stream.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        catch
        {
        }

        return null;
    }
}
