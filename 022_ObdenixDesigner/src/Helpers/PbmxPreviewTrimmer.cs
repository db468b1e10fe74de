/*
 * Shrinks .pbmx archives by rewriting Obdenix.json so that row arrays under Data.Elements hold at
 * most maxRows entries, three by default. TrimForChat also keeps only the Obdenix.json,
 * Connections.pbcx and ScriptFunctionCollection.json entries, while Trim copies every entry. Both
 * rebuild the archive in memory and pass the JSON through TrimObdenixJson. Both fall back to the
 * input bytes on null or empty input, on any exception, or when their own no-change condition
 * holds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Obdenix.Designer.Helpers
{
    internal static class PbmxPreviewTrimmer
    {
        private const int DefaultMaxRows = 3;

        /// <summary>
        /// Erstellt eine reduzierte .pbmx, die an Assistant gesendet werden kann.
        /// Übernommen werden nur Obdenix.json, Connections.pbcx und ScriptFunctionCollection.json.
        /// In Obdenix.json werden Rows ab maxRows entfernt.
        /// </summary>
        public static byte[] TrimForChat(byte[] pbmxBytes, int maxRows = DefaultMaxRows)
        {
            // Null and empty input is returned as is, without opening a zip.
            if (pbmxBytes == null || pbmxBytes.Length == 0) return pbmxBytes;
            try
            {
                using var input = new MemoryStream(pbmxBytes, writable: false);
                using var output = new MemoryStream();
                // anyTrim is set as soon as Obdenix.json exists, even if no rows were removed.
                // The filtered archive is still returned, because the other entries have been
                // dropped.
                bool anyTrim = false;
                // leaveOpen keeps the output stream usable after the Create-mode archive is
                // disposed; disposing is what writes the central directory, so output.ToArray must
                // run after this block.
                using (var src = new ZipArchive(input, ZipArchiveMode.Read, leaveOpen: true))
                using (var dst = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var entry in src.Entries)
                    {
                        // Names compare case-insensitively. The first two must match the full
                        // entry path exactly, so only root entries qualify, while the suffix test
                        // keeps any entry whose path ends in ScriptFunctionCollection.json at any
                        // depth.
                        bool isObdenixJson = string.Equals(entry.FullName, "Obdenix.json", StringComparison.OrdinalIgnoreCase);
                        bool isNeeded = isObdenixJson
                                        || string.Equals(entry.FullName, "Connections.pbcx", StringComparison.OrdinalIgnoreCase)
                                        || entry.FullName.EndsWith("ScriptFunctionCollection.json", StringComparison.OrdinalIgnoreCase);
                        if (!isNeeded) continue; // auslassen

                        // Kept entries are recompressed rather than copied raw.
                        var newEntry = dst.CreateEntry(entry.FullName, CompressionLevel.Optimal);
                        using var srcStream = entry.Open();
                        using var dstStream = newEntry.Open();
                        if (isObdenixJson)
                        {
                            anyTrim = true;
                            // StreamReader drops a byte order mark and GetBytes writes none, so a
                            // rewritten Obdenix.json is plain UTF-8 without a BOM.
                            using var reader = new StreamReader(srcStream, Encoding.UTF8);
                            var originalJson = reader.ReadToEnd();
                            // didTrim is discarded because the filtered archive is wanted either
                            // way.
                            var trimmedJson = TrimObdenixJson(originalJson, maxRows, out _);
                            var outBytes = Encoding.UTF8.GetBytes(trimmedJson);
                            dstStream.Write(outBytes, 0, outBytes.Length);
                        }
                        else
                        {
                            srcStream.CopyTo(dstStream);
                        }
                    }
                }
                // Without Obdenix.json the original archive is returned in full, including the
                // entries the filter dropped.
                return anyTrim ? output.ToArray() : pbmxBytes;
            }
            catch
            {
                // This covers corrupt archives and JSON that fails to parse.
                return pbmxBytes; // bei Fehler Original senden
            }
        }

        /// <summary>
        /// Returns the rebuilt archive only if some row array was actually shortened; otherwise the
        /// original bytes are returned and the in-memory copy is thrown away.
        /// </summary>
        public static byte[] Trim(byte[] pbmxBytes, int maxRows = DefaultMaxRows)
        {
            if (pbmxBytes == null || pbmxBytes.Length == 0) return pbmxBytes;
            try
            {
                using var input = new MemoryStream(pbmxBytes, writable: false);
                using var output = new MemoryStream();
                bool anyTrim = false;
                using (var src = new ZipArchive(input, ZipArchiveMode.Read, leaveOpen: true))
                using (var dst = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var entry in src.Entries)
                    {
                        // Trim copies every entry and only rewrites Obdenix.json.
                        var newEntry = dst.CreateEntry(entry.FullName, CompressionLevel.Optimal);
                        using var srcStream = entry.Open();
                        using var dstStream = newEntry.Open();
                        if (entry.FullName.Equals("Obdenix.json", StringComparison.OrdinalIgnoreCase))
                        {
                            using var reader = new StreamReader(srcStream, Encoding.UTF8);
                            var originalJson = reader.ReadToEnd();
                            var trimmedJson = TrimObdenixJson(originalJson, maxRows, out var modified);
                            if (modified) anyTrim = true;
                            var outBytes = Encoding.UTF8.GetBytes(trimmedJson);
                            dstStream.Write(outBytes, 0, outBytes.Length);
                        }
                        else
                        {
                            srcStream.CopyTo(dstStream);
                        }
                    }
                }
                return anyTrim ? output.ToArray() : pbmxBytes;
            }
            catch
            {
                return pbmxBytes; // on any parse/IO failure, fall back to original
            }
        }

        /// <summary>
        /// Locates Data->Elements entries whose Value holds row objects and removes rows beyond maxRows.
        /// </summary>
        private static string TrimObdenixJson(string json, int maxRows, out bool didTrim)
        {
            didTrim = false;
            // JsonNode.Parse throws on invalid JSON, which the callers catch. A root, Data or
            // Elements of any other shape returns the text unchanged.
            if (JsonNode.Parse(json) is not JsonObject root) return json;
            if (root["Data"] is not JsonObject data) return json;
            if (data["Elements"] is not JsonArray elements) return json;

            foreach (var elem in elements)
            {
                if (elem is not JsonObject el) continue;
                // GetValue<string> throws if ElementTypeName exists but is not a JSON string,
                // which ends in the callers' fallback.
                var typeName = el["ElementTypeName"]?.GetValue<string>();
                if (typeName == "ObdenixListElementInfo") continue;
                if (!el.TryGetPropertyValue("Value", out var valueNode)) continue;
                if (valueNode is not JsonArray rows) continue;
                // Example with maxRows 3: a Value array of 5 rows loses its last two and keeps
                // indices 0 to 2, while arrays of 3 or fewer rows are untouched.
                if (rows.Count <= maxRows) continue;
                // only rows that are objects with a Value field are trimmed
                if (rows[0] is not JsonObject probe || !probe.ContainsKey("Value")) continue;

                while (rows.Count > maxRows) rows.RemoveAt(rows.Count - 1);
                // didTrim is set for each trimmed element; the first-row probe above decides for
                // the whole array.
                didTrim = true;
            }

            // Unchanged input returns the original string and keeps its formatting; ToJsonString
            // emits compact JSON without the original indentation.
            if (!didTrim) return json;
            return root.ToJsonString();
        }
    }
}
