/*
 * Path helpers. GetUniqueFilename returns the template when no file exists there; otherwise it
 * appends _0, _1 and so on before the extension until it finds a free name.
 * ReplaceInvalidPathChars swaps each character listed in Path.InvalidPathChars for a replacement
 * string.
 */
using System.IO;

namespace Obdenix.HUB.Helpers
{
    public static class IOHelper
    {
        public static string GetUniqueFilename(string template)
        {
            var filename = template;
            if (File.Exists(filename))
            {
                var i = 0;
                do
                {
                    // If "report.csv" and "report_0.csv" both exist, the loop returns
                    // "report_1.csv".
                    filename = Path.Combine(Path.GetDirectoryName(template), $"{Path.GetFileNameWithoutExtension(template)}_{i}{Path.GetExtension(template)}");
                    i++;
                } while (File.Exists(filename));
            }

            return filename;
        }

        public static string ReplaceInvalidPathChars(string path, string replacementString = "")
        {
            var invalidChars = Path.InvalidPathChars;

            foreach (var c in invalidChars)
            {
                // With the default empty replacement, invalid characters are simply removed.
                path = path.Replace(c.ToString(), replacementString);
            }

            return path;
        }
    }
}
