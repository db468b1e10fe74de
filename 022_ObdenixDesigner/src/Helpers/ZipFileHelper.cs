/*
 * Packs every file under a directory, subfolders included, into a new zip, overwriting any
 * existing file at the destination.
 */
using System.IO;
using System.IO.Compression;

namespace Obdenix.Designer.Helpers
{
    public static class ZipFileHelper
    {
        public static void CreateFromDirectory(
            string sourceDirectory,
            string destinationZipFile,
            CompressionLevel compressionLevel = CompressionLevel.Optimal)
        {
            using (var zipFile = new FileStream(destinationZipFile, FileMode.Create))
            using (var archive = new ZipArchive(zipFile, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories))
                {
                    // Entry names are paths relative to the source, so C:\src\a\b.txt under C:\src
                    // becomes a\b.txt; empty folders produce no entry.
                    var relativeFileName = file.Substring(sourceDirectory.Length + 1);
                    archive.CreateEntryFromFile(file, relativeFileName, compressionLevel);
                }
            }
        }

    }
}
