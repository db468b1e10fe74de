using Obdenix.Designer.Core;

namespace Obdenix.Designer.Helpers;

internal static class UriSchemeHelper
{
    /// <summary>
    /// Turns package data links into file URIs under the temp package folder, then turns every
    /// backslash into a forward slash, including any backslash in the rest of the text.
    /// </summary>
    public static string ConvertPbmxDataSchemeToLocalFolderInUriStyle(string text) => text.Replace("ts-pbmxdata://", "file:///" + ObdenixProject.TempPackageFolderPath + "/").Replace('\\', '/');
}
