/*
 * Resolves the application data folder: RuntimeApplicationData.FlowFolder when set, otherwise
 * Obdenix\LocalState under the user's local application data. It creates the directory if missing
 * and returns its path.
 */
using Obdenix.HUB.RuntimeWrapper.Core;
using System;
using System.IO;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    internal static class RuntimeHelper
    {
        public static string GetApplicationDataFolderPath()
        {
            var path = string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix\\LocalState")
                : RuntimeApplicationData.FlowFolder;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
