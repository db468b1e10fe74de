/*
 * Encodes a tightly packed BGRA pixel buffer as an 8-bit RGBA PNG with one IHDR, one IDAT and one
 * IEND chunk, using no row filtering and the fastest zlib level. WriteChunk frames each chunk with
 * a big-endian length and a CRC-32 taken from a table built once at type initialization.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Obdenix.Runtime.Web.Core;

internal static class PngEncoder
{
    public static byte[] EncodeBgra(byte[] bgra, int width, int height)
    {
        using var output = new MemoryStream();
        // This writes the fixed eight-byte PNG file signature.
        output.Write([137, 80, 78, 71, 13, 10, 26, 10]);

        byte[] ihdr;
        using (var headerStream = new MemoryStream())
        {
            WriteInt32BigEndian(headerStream, width);
            WriteInt32BigEndian(headerStream, height);
            // After width and height come bit depth 8 and color type 6 (truecolor with alpha),
            // followed by compression, filter and interlace methods, all 0.
            headerStream.WriteByte(8);
            headerStream.WriteByte(6);
            headerStream.WriteByte(0);
            headerStream.WriteByte(0);
            headerStream.WriteByte(0);
            ihdr = headerStream.ToArray();
        }
        WriteChunk(output, "IHDR", ihdr);

        byte[] compressed;
        using (var raw = new MemoryStream())
        {
            // Input rows must be exactly width * 4 bytes with no padding; for width 800, row y
            // starts at y * 3200 and adds 3201 bytes to raw, including its filter byte.
            int stride = width * 4;
            for (int y = 0; y < height; y++)
            {
                // Each scanline must start with a filter-type byte; 0 means no filtering.
                raw.WriteByte(0);
                int row = y * stride;
                for (int x = 0; x < width; x++)
                {
                    int p = row + x * 4;
                    // Blue and red are swapped, so input B,G,R,A is written as R,G,B,A.
                    raw.WriteByte(bgra[p + 2]);
                    raw.WriteByte(bgra[p + 1]);
                    raw.WriteByte(bgra[p]);
                    raw.WriteByte(bgra[p + 3]);
                }
            }

            using var compressedStream = new MemoryStream();
            // ZLibStream adds the zlib header and Adler-32 trailer that PNG requires; disposing it
            // before ToArray flushes the final block.
            using (var zlib = new ZLibStream(compressedStream, CompressionLevel.Fastest, leaveOpen: true))
                raw.WriteTo(zlib);
            compressed = compressedStream.ToArray();
        }
        WriteChunk(output, "IDAT", compressed);
        WriteChunk(output, "IEND", Array.Empty<byte>());
        return output.ToArray();
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        // The length counts only the data bytes, not the type or the CRC.
        WriteInt32BigEndian(output, data.Length);
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        output.Write(typeBytes);
        output.Write(data);
        WriteUInt32BigEndian(output, Crc(typeBytes, data));
    }

    private static readonly uint[] CrcTable = CreateCrcTable();

    /// <summary>
    /// The CRC covers the type bytes and then the data, but not the length, with the standard
    /// initial and final inversion.
    /// </summary>
    private static uint Crc(byte[] type, byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in type)
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        foreach (byte b in data)
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc ^ 0xFFFFFFFF;
    }

    /// <summary>
    /// Builds the standard reflected CRC-32 table, one entry per byte value.
    /// </summary>
    private static uint[] CreateCrcTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < table.Length; i++)
        {
            uint c = i;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            table[i] = c;
        }
        return table;
    }

    private static void WriteInt32BigEndian(Stream stream, int value)
        => WriteUInt32BigEndian(stream, unchecked((uint)value));

    private static void WriteUInt32BigEndian(Stream stream, uint value)
    {
        stream.WriteByte((byte)(value >> 24));
        stream.WriteByte((byte)(value >> 16));
        stream.WriteByte((byte)(value >> 8));
        stream.WriteByte((byte)value);
    }
}
