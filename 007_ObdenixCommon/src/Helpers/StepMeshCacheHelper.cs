using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obdenix.Common.Helpers
{
    /// <summary>
    /// Caches the tessellated STEP scene (<see cref="StepMeshPart"/> geometry and
    /// metadata) inside the package, keyed by the resource id, so an unchanged model
    /// can be shown without being re-parsed.
    /// <para>
    /// The cache is a strict accelerator, never a source of truth: every failure (no
    /// file, bad header, too short a file, source hash that does not match the model)
    /// is reported as a miss so the caller falls back to the regular parse path.
    /// </para>
    /// </summary>
    public static class StepMeshCacheHelper
    {
        /// <summary>
        /// Subfolder inside the package folder that holds the cache files.
        /// </summary>
        public const string FolderName = "StepCache";

        public const string FileExtension = ".pbmesh";

        /// <summary>
        /// File layout: these 10 magic bytes, a version byte, a reserved zero byte, then the
        /// 32-byte source hash. The payload starts at offset 44.
        /// </summary>
        private static readonly byte[] Magic =
            { (byte)'P', (byte)'B', (byte)'S', (byte)'T', (byte)'E', (byte)'P', (byte)'M', (byte)'E', (byte)'S', (byte)'H' };

        /// <summary>
        /// Changing this turns every existing cache file into a miss, since TryRead compares the
        /// byte right after the magic.
        /// </summary>
        private const byte Version = 2;
        private const int HashLength = 32;
        private static readonly int HeaderLength = Magic.Length + 2 /* version + reserved */ + HashLength;

        /// <summary>
        /// The payload has its own header: a 7-byte magic (trailing zero included), a version byte
        /// and a 4-byte part count, so at least 12 bytes.
        /// </summary>
        private static readonly byte[] PayloadMagic = { (byte)'P', (byte)'B', (byte)'M', (byte)'E', (byte)'S', (byte)'H', 0 };
        private const byte PayloadVersion = 2;

        /// <summary>File path for a resource id inside the package folder, or null on bad input.</summary>
        public static string GetFilePath(string packageFolderPath, string resourceId)
        {
            if (string.IsNullOrWhiteSpace(packageFolderPath) || string.IsNullOrWhiteSpace(resourceId))
            {
                return null;
            }

            foreach (var character in resourceId)
            {
                // Reject anything that could turn into a path component so a bad id
                // can never escape the cache folder.
                if (!char.IsLetterOrDigit(character))
                {
                    return null;
                }
            }

            // For example "C:\pkg" and "part7" give "C:\pkg\StepCache\part7.pbmesh".
            return Path.Combine(packageFolderPath, FolderName, resourceId + FileExtension);
        }

        /// <summary>SHA-256 over the STEP content the cache is valid for.</summary>
        public static byte[] ComputeSourceHash(byte[] stepContent)
        {
            // A null result makes TryRead skip the hash check and makes TryWrite refuse to write.
            if (stepContent == null)
            {
                return null;
            }

            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(stepContent);
            }
        }

        /// <returns>True on a validated hit, with <paramref name="payload"/> holding the raw tessellation payload.</returns>
        public static bool TryRead(string filePath, byte[] expectedSourceHash, out byte[] payload)
        {
            payload = null;

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            byte[] fileBytes;
            try
            {
                fileBytes = File.ReadAllBytes(filePath);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            // A file of exactly 44 bytes has an empty payload and counts as a miss. This matches
            // TryWrite, which refuses empty payloads.
            if (fileBytes.Length <= HeaderLength)
            {
                return false;
            }

            for (var index = 0; index < Magic.Length; index++)
            {
                if (fileBytes[index] != Magic[index])
                {
                    return false;
                }
            }

            if (fileBytes[Magic.Length] != Version)
            {
                return false;
            }

            // With no expected hash, any file with valid magic and version is a hit.
            if (expectedSourceHash != null)
            {
                if (expectedSourceHash.Length != HashLength)
                {
                    return false;
                }

                // The hash starts at offset 12, after the magic, version and reserved byte.
                var hashOffset = Magic.Length + 2;
                for (var index = 0; index < HashLength; index++)
                {
                    if (fileBytes[hashOffset + index] != expectedSourceHash[index])
                    {
                        return false;
                    }
                }
            }

            payload = new byte[fileBytes.Length - HeaderLength];
            Buffer.BlockCopy(fileBytes, HeaderLength, payload, 0, payload.Length);
            return true;
        }

        /// <summary>Writes header and payload to the cache file; returns false on any I/O failure.</summary>
        public static bool TryWrite(string filePath, byte[] sourceHash, byte[] payload)
        {
            if (string.IsNullOrEmpty(filePath) || payload == null || payload.Length == 0)
            {
                return false;
            }

            if (sourceHash == null || sourceHash.Length != HashLength)
            {
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Fields go out in the order TryRead reads them. FileMode.Create truncates any
                // older file first.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream.Write(Magic, 0, Magic.Length);
                    stream.WriteByte(Version);
                    stream.WriteByte(0);
                    stream.Write(sourceHash, 0, sourceHash.Length);
                    stream.Write(payload, 0, payload.Length);
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses a cache payload into per-part metadata (id and name), skipping
        /// transforms and geometry.
        /// </summary>
        public static bool TryReadParts(byte[] payload, out IReadOnlyList<StepMeshPart> parts)
        {
            parts = null;

            if (payload == null || payload.Length < PayloadMagic.Length + 1 + 4)
            {
                return false;
            }

            try
            {
                var offset = 0;

                for (var index = 0; index < PayloadMagic.Length; index++)
                {
                    if (payload[offset++] != PayloadMagic[index])
                    {
                        return false;
                    }
                }

                if (payload[offset++] != PayloadVersion)
                {
                    return false;
                }

                // Counts, string lengths and array lengths are all 32-bit little-endian.
                var count = ReadUInt32(payload, ref offset);

                // Every part takes at least one byte, so a count above the remaining
                // length cannot describe a valid payload.
                if (count > (uint)(payload.Length - offset))
                {
                    return false;
                }

                // The check above bounds the capacity by the payload length, so a corrupt count
                // cannot force a huge allocation.
                var result = new List<StepMeshPart>((int)count);

                for (var index = 0; index < count; index++)
                {
                    // Each part holds two length-prefixed UTF-8 strings, a transform flag with an
                    // optional block, then three arrays.
                    var id = ReadString(payload, ref offset);
                    var name = ReadString(payload, ref offset);

                    // Optional transform block.
                    if (payload[offset++] == 1)
                    {
                        // A flag byte of 1 is followed by 12 bytes. Any other flag value means no
                        // block.
                        offset += 12;
                    }

                    // Geometry is skipped, not read.
                    SkipArray(payload, ref offset);
                    // Each array is a count followed by count * 4 bytes.
                    SkipArray(payload, ref offset);
                    SkipArray(payload, ref offset);

                    // Parts are numbered from 1 in payload order.
                    result.Add(new StepMeshPart(index + 1, id, name));
                }

                parts = result;
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                // GetString throws this for a negative length or a range past the end.
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                // Indexing past the end of a truncated payload lands here.
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        private static uint ReadUInt32(byte[] buffer, ref int offset)
        {
            // Little-endian: bytes 10 00 00 00 read as 16. A set top bit makes the int negative,
            // but the cast back to uint keeps the bits.
            var value = (int)(buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24));
            offset += sizeof(uint);
            return (uint)value;
        }

        private static string ReadString(byte[] buffer, ref int offset)
        {
            // Lengths above int.MaxValue turn negative here and make GetString throw.
            var length = (int)ReadUInt32(buffer, ref offset);
            var value = Encoding.UTF8.GetString(buffer, offset, length);
            offset += length;
            return value;
        }

        private static void SkipArray(byte[] buffer, ref int offset)
        {
            var count = ReadUInt32(buffer, ref offset);
            // checked also covers the multiplication. A count of 0x40000000 throws
            // OverflowException instead of wrapping to zero.
            offset += checked((int)(count * 4u));
        }

        /// <summary>Best-effort removal — a file still in use is simply left behind.</summary>
        public static void Delete(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
