using System;
using System.IO;

namespace Obdenix.Common.Helpers
{
    public static class FileHelper
    {
        /// <summary>The file name with the extension ".png" (an existing other extension is kept and ".png" added).</summary>
        public static string EnsurePngExtension(string fileName) =>
            string.Equals(Path.GetExtension(fileName), ".png", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".png";
    }
}
