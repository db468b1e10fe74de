using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common
{
    public static class GZipHelper
    {
        /// <summary>
        /// Expects gzip data holding UTF-16 little-endian text; UTF-8 payloads decode to garbage
        /// rather than failing. Null input throws from the MemoryStream constructor.
        /// </summary>
        public static async Task<string> DecompressBytesAsync(byte[] compressedData)
        {
            byte[] decompressedData;
            using (MemoryStream compressedStream = new MemoryStream(compressedData))
            {
                using (MemoryStream decompressedStream = new MemoryStream())
                {
                    // Create a GZipStream for decompression

                    await using (GZipStream gZipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        // Asynchronously copy decompressed data to the output stream
                        await gZipStream.CopyToAsync(decompressedStream);
                    }
                    // Get the decompressed data as a byte array
                    decompressedData = decompressedStream.ToArray();
                }
            }
            // Convert the decompressed byte array to a string using UTF-16 encoding
            string decompressedString = System.Text.Encoding.Unicode.GetString(decompressedData);

            return decompressedString;
        }
    }
}
