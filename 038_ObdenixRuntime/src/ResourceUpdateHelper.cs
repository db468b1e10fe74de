/*
 * Lists file resources as JSON array text, and maps a resource's source URI to path parts, a local
 * file size and a replacement file. ReadListAsJson uses GetFileResourceParts to split and sort
 * entries, and GetFileResourceSizeInKb for its size filter. ReplaceResourceWithAsync reuses the
 * same parts to decide where to write.
 */
using System.Linq;

namespace Obdenix.Runtime
{
    internal static class ResourceUpdateHelper
    {
        /// <summary>
        /// lessThanKb of -1 turns the size filter off. For web access only readable files are
        /// listed. Entries are sorted by file name ignoring case. Values are JSON-escaped.
        /// </summary>
        public static string ReadListAsJson(System.Collections.Generic.IEnumerable<Resource> resources, bool forWebAccessValue = false, double lessThanKb = -1)
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("[\r\n");

            if (resources != null)
            {
                var count = 0;

                // Non-file resources are dropped and the read filter applies only for web access.
                // The parts are computed once per entry and used both for sorting and for output.
                foreach (var r in resources.Where(r => r is FileResource).Cast<FileResource>().ToList().Where(r => (forWebAccessValue && r.CanRead) || !forWebAccessValue).Select(r => new { Resource = r, Parts = GetFileResourceParts(r) }).OrderBy(r => r.Parts.file, System.StringComparer.OrdinalIgnoreCase))
                {
                    var fileResource = r.Resource;

                    // When a limit is given, the size check opens the local file for every entry;
                    // an entry exactly at the limit is left out.
                    if ((lessThanKb == -1) || (GetFileResourceSizeInKb(fileResource) < lessThanKb))
                    {
                        count += 1;
                        // The counter puts a comma before every entry except the first; a null or
                        // empty input yields just the brackets.
                        builder.Append(count > 1 ? ",\r\n" : "\r\n");

                        // CanRead and CanWrite are written below as quoted text "True" or "False",
                        // not as JSON booleans.
                        var (source, path, file) = r.Parts;
                        builder
                            .Append("\t\t{ \"ID\": \"").Append(System.Web.HttpUtility.JavaScriptStringEncode(fileResource.ID))
                            .Append("\", \"path\": \"").Append(System.Web.HttpUtility.JavaScriptStringEncode(path))
                            .Append("\", \"file\": \"").Append(System.Web.HttpUtility.JavaScriptStringEncode(file))
                            .Append("\", \"canRead\": \"").Append(fileResource.CanRead)
                            .Append("\", \"canWrite\": \"").Append(fileResource.CanWrite)
                            .Append("\", \"source\": \"").Append(System.Web.HttpUtility.JavaScriptStringEncode(source))
                            .Append("\" }");
                    }
                }
            }

            builder.Append("]\r\n");

            return builder.ToString();
        }

        public static (string source, string path, string file) GetFileResourceParts(FileResource fileResource)
        {
            // A leading slash is added after the scheme is removed; a null resource throws through
            // GetOrThrowIfNull.
            var source = "/" + UriSchemeHelper.RemovePbmxDataSchemeUri(fileResource.GetOrThrowIfNull(nameof(fileResource)).Source);
            // For example, "img/logo.png" gives source "/img/logo.png", path "/img" once
            // backslashes from GetDirectoryName become slashes, and file "logo.png". A null
            // directory becomes an empty string.
            var path = (System.IO.Path.GetDirectoryName(source) ?? string.Empty).Replace('\\', '/');
            var file = System.IO.Path.GetFileName(source);
            return (source, path, file);
        }

        public static double GetFileResourceSizeInKb(FileResource fileResource)
        {
            var localFilePath = UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolder(fileResource.Source, RuntimePage.Current.ViewerEngine.ObdenixID);
            var fileInfo = new System.IO.FileInfo(localFilePath);
            // The byte count is divided by 1024, so 1536 bytes give 1.5. This needs a current
            // RuntimePage with a viewer engine.
            return fileInfo.Length / 1024.0D;
        }

        public static async System.Threading.Tasks.Task ReplaceResourceWithAsync(FileResource fileResource, System.IO.Stream stream)
        {
            (var oldSource, _, _) = GetFileResourceParts(fileResource);

            // The new content is saved under the resource's current source path, including the
            // leading slash added by GetFileResourceParts.
            await FileHelper.SaveFileToResourceFolderAsync(oldSource, stream);
        }
    }
}
