/*
 * Derives a MIME type from a file name or an extension. A few extensions are mapped here, the rest
 * go to MimeMappingHelpers, and anything still unknown becomes text/plain.
 */
using System.Linq;

namespace Obdenix.Runtime.Helpers;

public static class MimeTypeHelper
{
    public static string GetMimeTypeFromName(string name)
    {
        if (string.IsNullOrEmpty(name) || !name.Contains("."))
        {
            return string.Empty;
        }

        // Only the text after the last dot counts, so "report.final.log" gives "log". A trailing
        // dot gives an empty extension and therefore an empty result.
        return GetMimeTypeFromExtension(name.Split('.').Last());
    }

    public static string GetMimeTypeFromExtension(string @extension)
    {
        if (string.IsNullOrEmpty(@extension))
        {
            return string.Empty;
        }

        if (@extension.First().Equals('.'))
        {
            @extension = @extension.Substring(1, @extension.Length - 1);
        }

        // Matching is case-sensitive, so "LOG" skips the custom arms and is resolved by the
        // provider.
        return @extension switch
        {
            // Custom mappings:
            "log" => "text/plain",
            "pbmx" => "application/zip",
            "pbmxpackage" => "application/zip",
            // If the extension is not known, checking with the original ASP.NET Core Mapping: https://github.com/dotnet/aspnetcore/blob/main/src/StaticFiles/src/FileExtensionContentTypeProvider.cs
            _ => MimeMappingHelpers.GetMimeMapping(@extension) ?? "text/plain",
        };
    }
}
