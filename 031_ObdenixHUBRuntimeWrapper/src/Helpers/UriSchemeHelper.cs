/*
 * Rewrites app-data URI prefixes inside a text into file-system paths for one project. With no
 * flow folder configured, ts-pbmxdata URIs resolve under the local state path's Obdenixs subfolder
 * for the given ID; otherwise they resolve directly under the flow folder. ms-appdata Local URIs
 * map to the local state path or the flow folder root.
 */
using Obdenix.HUB.RuntimeWrapper.Core;
using System;
using System.Linq;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    /// <summary>
    /// Maps app-data URIs to local paths (with the system's separator: a backslash on Windows). Text matching neither
    /// scheme is returned unchanged.
    /// </summary>
    static class UriSchemeHelper
    {
        public static string ConvertPbmxDataSchemeToLocalFolder(string text, string obdeNixID)
        {
            if (string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder))
            {
                var localStatePath = FolderPaths.ObdenixLocalStatePath;

                var converted = text;
                
                if (text.Contains("ts-pbmxdata"))
                {
                    converted = text.Replace("ts-pbmxdata://", localStatePath + "/Obdenixs/" + obdeNixID + "/").Replace('/', Path.DirectorySeparatorChar);
                }
                else if (text.Contains("ms-appdata:///Local/"))
                {
                    converted = text.Replace("ms-appdata:///Local", localStatePath ?? "").Replace('/', Path.DirectorySeparatorChar);
                }

                return converted;
            }
            else
            {
                var projectFolderPath = RuntimeApplicationData.FlowFolder;

                var converted = text;
                if (text.Contains("ts-pbmxdata"))
                {
                    converted = text.Replace("ts-pbmxdata://", projectFolderPath + "/").Replace('/', Path.DirectorySeparatorChar);
                }
                else if (text.Contains("ms-appdata:///Local/"))
                {
                    converted = text.Replace("ms-appdata:///Local", projectFolderPath ?? "").Replace('/', Path.DirectorySeparatorChar);
                }

                return converted;
            }
        }
    }
}
