using System;

namespace Obdenix.Common.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The file name ending in ".png" (any case), as the WPF runtime's FileHelper gives it: another
        /// extension is kept and ".png" added; a blank name gives null.
        /// </summary>
        public static string EnsurePngExtension(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            return fileName.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ? fileName : fileName + ".png";
        }
    }
}
