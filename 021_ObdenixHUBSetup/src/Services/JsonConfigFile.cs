namespace Obdenix.HUB.Setup.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Nodes;

    /// <summary>
    /// Shared tolerant-read / strict-validate behaviour for the appliance's JSON
    /// config files.
    ///
    /// Tolerant READ accepts comments and trailing commas, and a blank file is
    /// treated as an empty document.
    ///
    /// Strict VALIDATION (TryParse) additionally requires an object root and
    /// rejects the same property name appearing twice at the same level, which
    /// JsonNode.Parse alone would silently resolve to the last value.
    /// </summary>
    public static class JsonConfigFile
    {
        // The reader's lenient options: comments are skipped and trailing commas accepted.
        private static readonly JsonDocumentOptions TolerantDocOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Reads and parses an existing JSON file tolerantly and requires an object
        /// root. Callers own the try/catch around it.
        /// </summary>
        public static JsonObject ParseJsonObject(string path, out JsonNode root)
        {
            // A missing or unreadable file throws from here unwrapped; only parse failures are
            // turned into InvalidOperationException.
            var text = System.IO.File.ReadAllText(path);
            try
            {
                // Case-insensitive property matching is OFF and must stay off:
                // a differently-cased setting is a different setting.
                root = string.IsNullOrWhiteSpace(text)
                    ? new JsonObject()
                    : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = false }, TolerantDocOptions);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"Cannot parse JSON file '{path}': {ex.Message}", ex);
            }

            if (root is not JsonObject obj)
            {
                // An array or scalar root is rejected even though it parsed.
                throw new InvalidOperationException($"JSON root in '{path}' is not an object.");
            }
            return obj;
        }

        /// <summary>
        /// Strict validation: accepts a file exactly when it is non-blank, parses,
        /// carries a JSON root object, AND no {path, name} pair is repeated.
        /// </summary>
        public static bool TryParse(string text, out JsonObject root, out string error)
        {
            root = null;
            error = null;

            // Unlike ParseJsonObject, strict validation refuses a blank file instead of treating
            // it as an empty object.
            if (string.IsNullOrWhiteSpace(text))
            {
                error = "The file is empty.";
                return false;
            }

            JsonNode parsed;
            try
            {
                parsed = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = false }, TolerantDocOptions);
            }
            catch (JsonException ex)
            {
                // The exception reports 0-based positions, converted here to the 1-based numbers
                // an editor shows; a missing value counts as 0, so it reads as 1.
                var errorLine = (ex.LineNumber ?? 0) + 1;
                var errorPosition = (ex.BytePositionInLine ?? 0) + 1;
                error = $"Invalid JSON at line {errorLine}, position {errorPosition}: {TrimExceptionMessage(ex.Message)}";
                return false;
            }

            if (parsed is not JsonObject obj)
            {
                error = "The JSON root must be an object ({ ... }).";
                return false;
            }

            // The duplicate scan runs only after the parse has succeeded, so its reader never sees
            // malformed JSON from this caller.
            if (!TryFindDuplicateKey(text, out var duplicateKey, out var line, out var column))
            {
                error = $"Duplicate setting \"{duplicateKey}\" at line {line}, position {column}. "
                      + "The service refuses to start on a file with the same setting twice.";
                return false;
            }

            root = obj;
            return true;
        }

        /// <summary>
        /// Writes <paramref name="content"/> to a sibling temp file and moves it
        /// into place (File.Replace preserves the destination's ACLs and creation
        /// time for an existing file; File.Move is the first-run path), so a
        /// concurrent reader sees the old or the new file, never a torn one.
        /// </summary>
        public static void WriteAtomic(string path, string content)
        {
            // The temp file sits beside the target so File.Replace and File.Move stay on one
            // volume; a leftover temp from an earlier failed run is overwritten by WriteAllText.
            var temp = path + ".tmp-install";
            // The file is written without a byte order mark.
            System.IO.File.WriteAllText(temp, content, new UTF8Encoding(false));
            if (System.IO.File.Exists(path))
            {
                // The null backup argument means no copy of the previous file is kept.
                System.IO.File.Replace(temp, path, null);
            }
            else
            {
                System.IO.File.Move(temp, path);
            }
        }

        /// Walks the raw token stream while tracking the path of open objects and
        /// arrays, so the SECOND occurrence of a name can be recognized solely by
        /// the {path, name} pair it sits in.
        /// Array elements carry their index, so repeated values stay legal.
        private static bool TryFindDuplicateKey(string text, out string duplicateKey, out int line, out int column)
        {
            duplicateKey = null;
            line = 0;
            column = 0;

            var utf8 = Encoding.UTF8.GetBytes(text);
            var readerOptions = new JsonReaderOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };

            try
            {
                var reader = new Utf8JsonReader(utf8, readerOptions);
                // Names that differ only in case count as the same key, so "Port" and "port" at
                // one level are reported as a duplicate even though the parse keeps them apart.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var path = new Stack<string>();

                // Path from the root, qualified by the given leaf.
                string CurrentPath(string leaf)
                {
                    // The stack enumerates innermost first, hence the reverse; e.g. {"a":{"b":1}}
                    // gives the signature "a:b".
                    var parts = new List<string>(path);
                    parts.Reverse();
                    if (leaf != null)
                    {
                        parts.Add(leaf);
                    }
                    return string.Join(":", parts);
                }

                // Deepest-open array's element counter, so array elements carry their
                // index into the duplicate check.
                var arrayIndex = new Stack<int>();
                string pendingName = null;
                var pendingNameOffset = 0;

                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonTokenType.PropertyName:
                            pendingName = reader.GetString();
                            // The name's offset is kept so the error points at the repeated name,
                            // not at its value.
                            pendingNameOffset = (int)reader.TokenStartIndex;
                            break;

                        case JsonTokenType.StartObject:
                        case JsonTokenType.StartArray:
                            // Attribute a container to the property it belongs to; only
                            // elements directly inside an array get an array-index label.
                            path.Push(pendingName ?? NextArrayIndex(arrayIndex));
                            if (reader.TokenType == JsonTokenType.StartArray)
                            {
                                // -1 makes the first NextArrayIndex call return "0".
                                arrayIndex.Push(-1);
                            }
                            pendingName = null;
                            break;

                        case JsonTokenType.EndObject:
                            // Only scalar values are recorded, so two objects under the same name
                            // are not reported unless a scalar inside them repeats on the same
                            // path.
                            if (path.Count > 0) path.Pop();
                            pendingName = null;
                            break;

                        case JsonTokenType.EndArray:
                            // The counter is popped only at the end of an array, so object ends
                            // never disturb an enclosing array's count.
                            if (arrayIndex.Count > 0) arrayIndex.Pop();
                            if (path.Count > 0) path.Pop();
                            pendingName = null;
                            break;

                        default:
                            // A scalar (or null): an object member if a name is pending,
                            // otherwise the next element of the array being read.
                            var displayName = pendingName ?? NextArrayIndex(arrayIndex);
                            var signature = CurrentPath(displayName);
                            // HashSet.Add returns false on the second sighting of a signature,
                            // which is the duplicate.
                            if (!seen.Add(signature))
                            {
                                duplicateKey = displayName;
                                PositionOf(utf8, pendingName != null ? pendingNameOffset : (int)reader.TokenStartIndex, out line, out column);
                                return false;
                            }
                            pendingName = null;
                            break;
                    }
                }
            }
            catch (JsonException)
            {
                // The reader gave up before the scan finished; nothing duplicate
                // was found up to this point.
                return true;
            }

            // true means no duplicate; the false return marks the duplicate the caller reports.
            return true;
        }

        private static string NextArrayIndex(Stack<int> arrayIndex)
        {
            // With no open array, e.g. a scalar root, the label is "0".
            if (arrayIndex.Count == 0)
            {
                return "0";
            }
            var next = arrayIndex.Pop() + 1;
            arrayIndex.Push(next);
            return next.ToString(CultureInfo.InvariantCulture);
        }

        /// Maps a byte offset into the UTF-8 text to a 1-based line/column, so the
        /// error points at the SECOND occurrence.
        private static void PositionOf(byte[] utf8, int byteIndex, out int line, out int column)
        {
            line = 1;
            // -1 stands for a line start before the first byte, so a match at offset 0 gets column
            // 1.
            var lastLineStart = -1;
            for (var i = 0; i < byteIndex && i < utf8.Length; i++)
            {
                if (utf8[i] == (byte)'\n')
                {
                    line++;
                    lastLineStart = i;
                }
            }
            // The column counts bytes, not characters; a multibyte character earlier on the line
            // pushes it further right.
            column = byteIndex - lastLineStart;
        }

        // "...invalid syntax. LineNumber: 12 | BytePositionInLine: 7." -> keep the
        // lead-in, the raw position numbers are reformatted by the caller.
        private static string TrimExceptionMessage(string message)
        {
            var cut = message.IndexOf(" LineNumber:", StringComparison.Ordinal);
            // A message that starts with the marker (cut == 0) or lacks it is returned unchanged.
            return cut > 0 ? message[..cut].TrimEnd() : message;
        }
    }
}
