using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    ///     Class to provide functions for handling files.
    /// </summary>
    internal class FileHelper
    {
        /// <summary>
        ///     Return the <see cref="ResourceInfoTypes" /> of the given file path.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The <see cref="ResourceInfoTypes" />.</returns>
        public static ResourceInfoTypes GetResourceType(string path)
        {
            if (!path.IsNullOrWhiteSpace())
            {
                // Any failure while splitting or reading the extension falls through to Unknown
                // instead of throwing.
                try
                {
                    // Drops any query string so that a URL such as "clip.mp4?token=1" still
                    // resolves by its extension.
                    path = path.Split('?').First();

                    // The match ignores case, so ".JPG" and ".jpg" map to the same type.
                    switch (Path.GetExtension(path).ToLowerInvariant())
                    {
                        case ".jpg":
                        case ".png":
                        case ".bmp":
                        case ".gif":
                        case ".jpeg":
                            return ResourceInfoTypes.Image;

                        case ".pdf":
                            return ResourceInfoTypes.PDF;

                        case ".mp3":
                        case ".mp4":
                        case ".wmv":
                        case ".mkv":
                        case ".mov":
                        case ".mpeg":
                            return ResourceInfoTypes.Video;

                        case ".rtf":
                            return ResourceInfoTypes.RichText;

                        case ".lua":
                            return ResourceInfoTypes.Script;

                        case ".ttf":
                            return ResourceInfoTypes.Font;

                        case ".xml":
                            return ResourceInfoTypes.Xml;

                        case ".xls":
                        case ".xlsx":
                        case ".xlsm":
                            return ResourceInfoTypes.Excel;

                        case ".txt":
                            return ResourceInfoTypes.Text;

                        case ".json":
                            return ResourceInfoTypes.Json;

                        case ".csv":
                            return ResourceInfoTypes.Csv;
                    }
                }
                catch
                {
                }
            }

            // Reached for null, empty or whitespace paths, for unlisted extensions, and for paths
            // that failed to parse.
            return ResourceInfoTypes.Unknown;
        }

        /// <summary>
        ///     Checks if the file is a STEP / STP / GLB / GLTF 3D model file.
        /// </summary>
        public static bool IsStepFile(string path)
        {
            if (path.IsNullOrWhiteSpace()) return false;
            // Strips a query string before the extension check, the same way GetResourceType does.
            var ext = Path.GetExtension(path.Split('?').First()).ToLowerInvariant();
            return ext == ".step" || ext == ".stp" || ext == ".glb" || ext == ".gltf";
        }

        /// <summary>
        ///     Returns the filter string for file dialogs for selecting one or several <see cref="ResourceInfoTypes" />.
        /// </summary>
        /// <param name="types">
        ///     The <see cref="!:Types" />. This is the concatenation of the enum flags, e.g.
        ///     "ResourceInfoTypes.Image | ResourceInfoTypes.Video | ResourceInfoTypes.Unknown".
        /// </param>
        /// <param name="showAll">Shows all file types.</param>
        /// <returns>The filter string for file dialogs.</returns>
        /// <remarks>
        ///     Example filter:   "All Types (*.jpg;*.png;*.mp4)|*.jpg;*.png;*.mp4|Image Types (*.jpg;*.png)|*.jpg;*.png|Video Types
        ///     (*.mp4)|*.mp4".
        /// </remarks>
        public static string GetFileDialogFilterFromResourceTypes(ResourceInfoTypes types, bool showAll)
        {
            // always add "All Files" at the top or at the end
            const string all = "All Files (*.*)|*.*";
            // Builds one combined pattern list across every selected flag, used for the "Relevant
            // Files" entry.
            var allowedTypes = GetFileEndingsFromResourceInfoTypes(types);

            var relevantFilesFilter = "Relevant Files (" + allowedTypes + ")|" + allowedTypes;
            // With showAll set, "All Files" comes first and the dialog opens on it; otherwise the
            // relevant types come first and "All Files" goes last.
            var filter = showAll ? all + "|" + relevantFilesFilter : relevantFilesFilter + "|" + all;

            // iterate over all enums, add them, if they exist
            // forward the others
            foreach (ResourceInfoTypes resourceInfoType in Enum.GetValues(typeof(ResourceInfoTypes)))
            {
                // Each single flag is tested with HasFlag, so a combined value such as All gets
                // one entry per type it contains.
                if (!types.HasFlag(resourceInfoType))
                    continue;

                // Unknown and All have no patterns of their own, so they would only add empty or
                // duplicate entries.
                if (resourceInfoType == ResourceInfoTypes.Unknown ||
                    resourceInfoType == ResourceInfoTypes.All)
                    continue;

                var typeFileEndings = GetFileEndingsFromResourceInfoTypes(resourceInfoType);
                // Every entry is a "label|patterns" pair joined by "|", e.g. "Image
                // (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif".
                filter += "|";
                switch (resourceInfoType)
                {
                    case ResourceInfoTypes.Image:
                        filter += "Image (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.PDF:
                        filter += "Pdf (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Video:
                        filter += "Video (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Font:
                        filter += "Font (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Script:
                        filter += "Script (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.RichText:
                        filter += "Rich Text (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Xml:
                        filter += "Xml (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Excel:
                        filter += "Excel (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Csv:
                        filter += "Csv (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Json:
                        filter += "Json (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                    case ResourceInfoTypes.Text:
                        filter += "Text (" + typeFileEndings + ")|" + typeFileEndings;
                        break;
                }
            }

            return filter;
        }

        /// <summary>
        ///     Helper function to get a filter string for the dialogs for specific file endings from <see cref="ResourceInfoTypes" />.
        /// </summary>
        /// <param name="types">
        ///     The <see cref="!:Types" />. This is the concatenation of the enum flags, e.g.
        ///     "ResourceInfoTypes.Image | ResourceInfoTypes.Video | ResourceInfoTypes.Unknown".
        /// </param>
        /// <returns>The filter string for file endings.</returns>
        private static string GetFileEndingsFromResourceInfoTypes(ResourceInfoTypes types)
        {
            // Stays empty when no flag with extensions is set.
            var filter = string.Empty;
            foreach (ResourceInfoTypes resourceInfoType in Enum.GetValues(typeof(ResourceInfoTypes)))
                if (types.HasFlag(resourceInfoType))
                {
                    // Unknown and All are skipped because they add no extensions themselves.
                    if (resourceInfoType == ResourceInfoTypes.Unknown ||
                        resourceInfoType == ResourceInfoTypes.All)
                        // skip that
                        continue;

                    // Puts a ';' only between groups, so Image | PDF yields
                    // "*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.pdf" with no leading separator.
                    if (!string.IsNullOrEmpty(filter))
                        filter += ";";
                    switch (resourceInfoType)
                    {
                        case ResourceInfoTypes.Image:
                            filter += "*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                            break;
                        case ResourceInfoTypes.PDF:
                            filter += "*.pdf";
                            break;
                        case ResourceInfoTypes.Video:
                            filter += "*.wmv;*.mp3;*.mp4;*.mpeg;*.mkv";
                            break;
                        case ResourceInfoTypes.Font:
                            filter += "*.ttf";
                            break;
                        case ResourceInfoTypes.Script:
                            filter += "*.lua";
                            break;
                        case ResourceInfoTypes.RichText:
                            filter += "*.rtf";
                            break;
                        case ResourceInfoTypes.Xml:
                            filter += "*.xml";
                            break;
                        case ResourceInfoTypes.Excel:
                            filter += "*.xls;*.xlsx;*.xlsm";
                            break;
                        case ResourceInfoTypes.Csv:
                            filter += "*.csv";
                            break;
                        case ResourceInfoTypes.Json:
                            filter += "*.json";
                            break;
                        case ResourceInfoTypes.Text:
                            filter += "*.txt";
                            break;
                    }
                }

            return filter;
        }

        /// <summary>
        ///     Loads a file from a network path, which does not support web streaming.
        /// </summary>
        /// <param name="source">The source.</param>
        public static async Task<MemoryStream> LoadFileFromUncPathAsync(string source)
        {
            // Throws for a null or blank path before any file is opened.
            source.ThrowIfNullOrWhiteSpace(nameof(source));
            // The caller owns the returned stream and must dispose it.
            var memoryStream = new MemoryStream();
            // FileShare.ReadWrite lets the read succeed while another process still has the file
            // open for writing.
            using (var stream = File.Open(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var buffer = new byte[1024];
                int read;
                while ((read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length)).ConfigureAwait(false)) != 0)
                    memoryStream.Write(buffer, 0, read);
            }

            // Rewinds so the caller reads from the start rather than from the end where writing
            // stopped.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// Loads a file from a remote resource, and turns that content into a byte array content object, which can
        /// be consumed by uploading requests.
        /// </summary>
        /// <param name="fileUrl">The url to the file.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A byte array, containing the given file content.</returns>
        public static async Task<ByteArrayContent> GetFileContentAsync(string fileUrl, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, fileUrl))
            using (var response = await HttpClientSingleton.Instance.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                // Only a success status returns content; any other status becomes a
                // MessageException that carries the status code.
                if (response.IsSuccessStatusCode)
                    return new ByteArrayContent(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                throw new MessageException(
                    ResourcesHelper.GetValue("ObdeNixHelper_UnknownErrorOccurredDuringDownloadingThePackageBundle_HTTPSt", response.StatusCode));
            }
        }

        /// <summary>
        /// Resolves an icon file name for a given <see cref="ResourceInfoTypes"/> flags.
        /// </summary>
        /// <param name="resourceInfoTypes">The <see cref="ResourceInfoTypes"/>.</param>
        /// <returns>The icon file name without extension.</returns>
        public static string GetIconFromResourceInfoTypes(ResourceInfoTypes resourceInfoTypes)
        {
            // Only exact single values are matched; a combination of flags falls through to the
            // generic file icon.
            switch (resourceInfoTypes)
            {
                case ResourceInfoTypes.Unknown:
                    return "pb_icon_file";
                case ResourceInfoTypes.Image:
                    return "pb_control_image";
                case ResourceInfoTypes.PDF:
                    return "pb_control_pdf_viewer";
                case ResourceInfoTypes.Video:
                    return "pb_control_video";
                case ResourceInfoTypes.Font:
                    return "pb_icon_font";
                case ResourceInfoTypes.Script:
                    return "pb_icon_file";
                case ResourceInfoTypes.RichText:
                    return "pb_control_rich_text";
                case ResourceInfoTypes.Xml:
                    return "pb_datasource_xml";
                case ResourceInfoTypes.Excel:
                    return "pb_datasource_ms_excel";
                case ResourceInfoTypes.Csv:
                    return "pb_datasource_csv";
                case ResourceInfoTypes.Json:
                    return "pb_datasource_json";
                case ResourceInfoTypes.Text:
                    return "pb_icon_file";

                default:
                    return "pb_icon_file";
            }
        }
    }
}
