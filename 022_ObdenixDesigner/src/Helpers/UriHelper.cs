/*
 * Checks URI strings and warns the user when one is invalid, builds a display name from a URI, and
 * splits a slash- or backslash-separated path into folder and last segment. The validation itself
 * comes from DataSourceHelper, and this code only adds the message box. Naming falls back to
 * ConvertHelper whenever the raw text is not usable as it stands.
 */
using System;
using System.IO;
using System.Windows;

namespace Obdenix.Designer.Helpers;

internal static class UriHelper
{
    #region public methods

    public static bool ValidateUri(Window window, string uriString)
    {
        return ValidateUri(window, uriString, out _);
    }

    public static bool ValidateUri(Window window, string uriString, out Uri uri)
    {
        // On failure the user is told before false is returned, and any script error that
        // DataSourceHelper reports is added to the message.
        if (!DataSourceHelper.ValidateUri(uriString, out uri, out var scriptError))
        {
            MessageBoxHelper.Show(window, "You need to define a valid URI.{0}",
                scriptError == null ? string.Empty : "\n\nScript Error:\n{0}".ReplaceWith(scriptError));
            return false;
        }

        return true;
    }

    public static string GenerateNameFromUri(string uriString)
    {
        if (Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
        {
            if (uri.Scheme == "file")
            {
                var fileInfo = new FileInfo(uri.PathAndQuery);
                if (!fileInfo.Name.Contains("%"))
                {
                    return fileInfo.Name;
                }

                return ConvertHelper.ConvertToValidName(fileInfo.Name);
            }

            if (uri.PathAndQuery.IsNotNullOrEmpty())
            {
                return ConvertHelper.ConvertToValidName(uri.PathAndQuery);
            }

            return ConvertHelper.ConvertToValidName(uri.AbsoluteUri);
        }

        // Text that is not an absolute URI is turned into a name directly.
        return ConvertHelper.ConvertToValidName(uriString);
    }

    public static (string path, string name) SplitIntoPathAndName(string text)
    {
        string path = null;
        string name = null;

        try
        {
            if (text != null)
            {
                var i = text.LastIndexOf('/');
                // A forward slash takes precedence. "a\b/c" splits at the '/' into ("a\b", "c"),
                // and the backslash is searched only when the text has no '/'.
                if (i == -1)
                {
                    i = text.LastIndexOf('\\');
                }

                // Text with no separator gives (null, text), and null input gives (null, null).
                if (i == -1)
                {
                    name = text;
                }
                else
                {
                    path = text.Substring(0, i);
                    // The separator belongs to neither part, e.g. "dir/file.txt" gives ("dir",
                    // "file.txt").
                    name = text.Substring(i + 1);
                }
            }
        }
        catch
        {
            // lets make a little silent...
        }

        return (path, name);
    }

    #endregion
}
