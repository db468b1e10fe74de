/*
 * Looks up a content type for a file extension in ASP.NET Core's static-file extension table, and
 * returns null when the extension has no entry.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Obdenix.Runtime.Helpers
{
    public static class MimeMappingHelpers
    {
        private static readonly FileExtensionContentTypeProvider _provider = new FileExtensionContentTypeProvider();

        public static string GetMimeMapping(string fileExtension)
        {
            // The table's keys carry a leading dot, so "pdf" is looked up as ".pdf".
            if (!fileExtension.StartsWith("."))
            {
                fileExtension = "." + fileExtension;
            }

            if (!_provider.TryGetContentType(fileExtension, out var contentType))
            {
                return null;
            }

            return contentType;
        }
    }
}
