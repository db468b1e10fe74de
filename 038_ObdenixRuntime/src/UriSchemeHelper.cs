
/*
 * Converts between the custom ts-pbmx and ts-pbmxdata schemes, the ms-appx and ms-appdata URIs
 * derived from them, and file paths or file URIs under the local state folder. Data locations
 * include a Previews or Obdenixs folder, chosen by App.Preview, followed by the Obdenix ID, while
 * ts-pbmx maps into the app's Assets folder. Methods producing file paths turn slashes into
 * backslashes, and the URI-style ones do the reverse.
 */
namespace Obdenix.Runtime
{
    internal static class UriSchemeHelper
    {
        #region Öffentliche Methoden

        public static Uri? CreatePbmxDataSchemeUri(string? relativePath)
        {
            if (relativePath.IsNotNullOrWhiteSpace())
            {
                try
                {
                    var relativeUri = new Uri("ts-pbmxdata://resources/");
                    return new Uri(relativeUri, relativePath);
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the resources prefix wherever it appears; null or blank input is returned as
        /// given.
        /// </summary>
        public static string? RemovePbmxDataSchemeUri(string? uriString)
        {
            if (uriString.IsNotNullOrWhiteSpace())
            {
                try
                {
                    return uriString.Replace("ts-pbmxdata://resources/", string.Empty);
                }
                catch
                {
                }
            }

            return uriString;
        }

        public static Uri? ConvertPmbxSchemes(Uri? uri, string obdeNixID, bool preview = false)
        {
            if (uri != null)
            {
                if (uri.Scheme == "ts-pbmx" || uri.Scheme == "ts-pbmxdata")
                {
                    if (uri.Scheme == "ts-pbmx")
                    {
                        uri = new Uri(uri.AbsoluteUri.Replace("ts-pbmx://", "ms-appx:///Assets/").TrimEnd('/'));
                    }
                    else
                    {
                        // The folder depends on the mode: Previews in preview, Obdenixs
                        // otherwise, then the ID.
                        uri = new Uri(uri.AbsoluteUri.Replace("ts-pbmxdata://", $"ms-appdata:///Local/{(preview ? "Previews" : "Obdenixs")}/{obdeNixID.GetOrThrowIfNullOrWhiteSpace(nameof(obdeNixID))}/"));
                    }
                }
            }

            return uri; 
        }

        public static string? ConvertAppDataSchemeToRelativeResourcePath(string? text)
        {
            var preview = App.Preview;
            var obdeNixID = RuntimePage.Current.ViewerEngine.ObdenixID;
            return text?
                .Replace($"ms-appdata:///Local/{(preview ? "Previews" : "Obdenixs")}/{obdeNixID}/resources/", string.Empty)
                .Replace('/', '\\');
        }

        public static string? ConvertAppDataSchemeToLocalFolder(string? text)
        {
            var localStatePath = FolderPaths.ObdenixLocalStatePath;
            return text?.Replace("ms-appdata:///Local", localStatePath).Replace('/', '\\');
        }

        public static string? ConvertPbmxDataSchemeToLocalFolder(string? text, string obdeNixID)
        {
            var preview = App.Preview;
            var localStatePath = FolderPaths.ObdenixLocalStatePath;

            string textUri = text;

            // ts-pbmxdata is checked before ms-appdata; text containing neither is returned
            // unchanged, and text must not be null because Contains is called on it.
            if (text.Contains("ts-pbmxdata"))
            {
                textUri=text
                .Replace("ts-pbmxdata://", $"{localStatePath}/{(preview ? "Previews" : "Obdenixs")}/{obdeNixID}/")
                .Replace('/', '\\');


            } else if(text.Contains("ms-appdata:///Local/"))
            {
                textUri = text
                .Replace("ms-appdata:///Local", localStatePath ?? "")
                .Replace('/', '\\');
            }

            return textUri;
            
        }

        /// <summary>
        /// Converts from the scheme used inside Obdenix (ts-pbmxdata://resources/) to a file URI inside the local state folder.
        /// Replaces backslashes to slashes.
        /// 
        /// Source: ts-pbmxdata://resources/Images/Internal/1x1.png 
        /// Target: file:///{LocalState}/Previews/{ID}/resources/Images/Internal/1x1.png
        /// 
        /// </summary>
        public static string ConvertPbmxDataSchemeToLocalFolderInUriStyle(string? text, string obdeNixID)
        {
            var preview = App.Preview;
            var localStatePath = FolderPaths.ObdenixLocalStatePath;

            var textUri = text?
                .Replace("ts-pbmxdata://", $"file:///{localStatePath}/{(preview ? "Previews" : "Obdenixs")}/{obdeNixID}/")
                .Replace('\\', '/');
            
            return textUri!;
        }

        /// <summary>
        /// Replaces the custom font scheme (~CF://) with a file URI inside the local state folder.
        /// Replaces backslashes to slashes.
        /// 
        /// Target: file:///{LocalState}/Previews/{ID}/resources/Fonts/...
        /// </summary>
        public static string GettingCustomFontUrlBasedOnSetFontFamily(string text, string obdeNixID)
        {
            var preview = App.Preview;
            var localStatePath = FolderPaths.ObdenixLocalStatePath;

            var textUri = text
                .Replace("~CF://", $"file:///{localStatePath}/{(preview ? "Previews" : "Obdenixs")}/{obdeNixID}/")
                .Replace('\\', '/');

            return textUri;
        }

        /// <summary>
        /// Splits a string into two substrings, the path and the file part.
        /// </summary>
        /// <param name="text">The text to split.</param>
        /// <returns>A tuple of the two substrings.</returns>
        public static (string?, string?) SplitIntoPathAndName(string? text)
        {
            string? path = null;
            string? name = null;

            try
            {
                if (text != null)
                {
                    // A '/' anywhere wins over any '\', so "a/b\c" splits into ("a", "/b\c").
                    var pos = text.LastIndexOf('/');
                    if (pos == -1)
                    {
                        pos = text.LastIndexOf('\\');
                    }

                    if (pos == -1)
                    {
                        name = text;
                    }
                    else
                    {
                        path = text.Substring(0, pos);
                        // The name keeps its separator: "a/b/c.png" gives ("a/b", "/c.png"), text
                        // without a separator gives (null, text), and null gives (null, null).
                        name = text.Substring(pos);
                    }
                }
            }
            catch
            {
            }

            return (path, name);
        }

        #endregion
    }
}
