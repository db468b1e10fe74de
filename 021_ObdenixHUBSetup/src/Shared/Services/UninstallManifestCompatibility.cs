using System.Text.Json;
using System.Text.Json.Nodes;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Reads an uninstall manifest without refusing it wholesale when a cleanup step is
/// unknown - a manifest written for an installation whose steps are not compiled
/// into this uninstaller.
/// </summary>
public static class UninstallManifestCompatibility
{
    /// <summary>
    /// Must match the text of the deserializer's error message; if that message changes, the
    /// unknown-type recovery stops working and every such manifest fails to load.
    /// </summary>
    private const string UnknownTaskTypePrefix = "Unknown task type: ";
    /// <summary>
    /// Bounds the strip-and-retry loop, so a manifest with many unknown types, or a type that keeps
    /// coming back, still ends with an error.
    /// </summary>
    private const int MaxStripRounds = 32;

    /// <summary>
    /// Loads the manifest without a known uninstaller version.
    /// </summary>
    public static Result Load(string manifestPath) => Load(manifestPath, string.Empty);

    /// <summary>
    /// <paramref name="thisUninstallerVersion"/> is stamped on the result rather than defaulted:
    /// the uninstaller is the thing that knows its own version and hands it in.
    /// The manifest identity (<c>version</c> and <c>appVersion</c>) is carried on the result
    /// even when not every task type could be resolved.
    /// </summary>
    public static Result Load(string manifestPath, string thisUninstallerVersion)
    {
        if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath))
            return new Result { Error = $"Uninstall manifest not found: {manifestPath}" };

        // Read before the real load, so the version details are still available when that load
        // fails.
        ReadIdentity(manifestPath, out var schema, out var writtenBy);

        // Every result, success or error, carries the same identity fields and the caller's
        // version.
        Result Wrap(Result r) => new()
        {
            Manifest = r.Manifest,
            Error = r.Error,
            SkippedTaskTypes = r.SkippedTaskTypes,
            ManifestSchema = schema,
            WrittenBySetupVersion = writtenBy,
            ThisUninstallerVersion = thisUninstallerVersion ?? string.Empty,
        };

        try
        {
            return Wrap(new Result { Manifest = TaskSerializer.LoadFromFile(manifestPath) });
        }
        catch (Exception ex)
        {
            var unknownType = UnknownTaskType(ex);
            if (unknownType is null)
                return Wrap(new Result { Error = Describe(manifestPath, ex) });

            // Only an unknown task type triggers a retry; any other failure is reported straight
            // away.
            return Wrap(LoadWithoutUnknownTasks(manifestPath, unknownType, ex));
        }
    }

    /// <summary>
    /// Reads the top-level <c>version</c> (manifest schema) and <c>appVersion</c> (the Setup that
    /// wrote it) before the tasks are parsed, so both survive an unknown task type. Returns the
    /// defaults for an unversioned manifest.
    /// </summary>
    private static void ReadIdentity(string manifestPath, out int schema, out string writtenBySetupVersion)
    {
        schema = UninstallManifestSchema.Unversioned;
        writtenBySetupVersion = string.Empty;
        try
        {
            // A root that is not an object (an array, a scalar or null) leaves the defaults in
            // place.
            if (JsonNode.Parse(File.ReadAllText(manifestPath)) is not JsonObject root)
                return;

            // Both values sit at the document root.
            if (root.TryGetPropertyValue("version", out var schemaNode)
                && schemaNode is JsonValue schemaValue
                && schemaValue.TryGetValue(out int parsedSchema)
                && parsedSchema > 0)
            {
                schema = parsedSchema;
            }

            if (root.TryGetPropertyValue("appVersion", out var versionNode)
                && versionNode is JsonValue versionValue
                && versionValue.TryGetValue(out string? version))
            {
                writtenBySetupVersion = version ?? string.Empty;
            }
        }
        catch
        {
            // A malformed manifest is reported once through the regular load path.
        }
    }

    /// <summary>
    /// Retries the load several rounds deep: strips the unknown type, then a second one if a
    /// newer installer stacked several unknown steps in one manifest.
    /// </summary>
    private static Result LoadWithoutUnknownTasks(string manifestPath, string firstUnknownType, Exception firstError)
    {
        string json;
        try
        {
            json = File.ReadAllText(manifestPath);
        }
        catch (Exception readEx)
        {
            return new Result { Error = Describe(manifestPath, readEx) };
        }

        var skipped = new List<string>();
        string? unknownType = firstUnknownType;
        Exception lastError = firstError;

        for (int round = 0; round < MaxStripRounds; round++)
        {
            // A type that is already in the list is not added twice, so the message names each
            // skipped type once.
            if (!skipped.Contains(unknownType!, StringComparer.Ordinal))
                skipped.Add(unknownType!);

            var stripped = StripTaskType(json, unknownType!);
            // The reported type matches no $type node, so stripping cannot help; the previous
            // error is returned.
            if (stripped is null)
                return new Result { Error = Describe(manifestPath, lastError) };

            json = stripped;
            // The serializer only reads from a file, so each stripped version is written to a
            // fresh temp file with a unique name.
            var tempFile = Path.Combine(Path.GetTempPath(), "pb_uninstall_" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // UTF-8 without a byte-order mark.
                File.WriteAllText(tempFile, json, new System.Text.UTF8Encoding(false));
                var manifest = TaskSerializer.LoadFromFile(tempFile);
                return new Result { Manifest = manifest, SkippedTaskTypes = skipped };
            }
            catch (Exception retryEx)
            {
                lastError = retryEx;
                unknownType = UnknownTaskType(retryEx);
                if (unknownType is null)
                    return new Result { Error = Describe(manifestPath, retryEx) };
            }
            finally
            {
                // Runs on success and on failure, so no temp file outlives its round.
                TryDelete(tempFile);
            }
        }

        // Reached only when all rounds have been used up.
        return new Result { Error = Describe(manifestPath, lastError) };
    }

    /// <summary>
    /// Extracts the task type name from a deserializer error, searching the inner chain.
    /// </summary>
    internal static string? UnknownTaskType(Exception error)
    {
        for (Exception? current = error; current is not null; current = current.InnerException)
        {
            var message = current.Message ?? string.Empty;
            int index = message.IndexOf(UnknownTaskTypePrefix, StringComparison.Ordinal);
            if (index < 0) continue;

            // Example: "Unknown task type: FooTask." gives "FooTask"; text after the prefix is
            // assumed to be just the name.
            var typeName = message[(index + UnknownTaskTypePrefix.Length)..].Trim().TrimEnd('.');
            if (typeName.Length > 0)
                return typeName;
        }

        return null;
    }

    /// <summary>
    /// Removes every node that declares the given task type, at any nesting depth.
    /// Returns the rewritten JSON, or <see langword="null"/> when nothing matched.
    /// </summary>
    internal static string? StripTaskType(string json, string taskType)
    {
        JsonNode? root;
        try
        {
            root = JsonNode.Parse(json);
        }
        catch
        {
            return null;
        }

        if (root is null)
            return null;

        // Null when nothing matched, so the caller stops instead of retrying with identical JSON.
        if (Strip(root, taskType) == 0)
            return null;

        return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    private static int Strip(JsonNode node, string taskType)
    {
        int removed = 0;
        switch (node)
        {
            case JsonArray array:
                // Iterate backwards so RemoveAt leaves the remaining indexes intact.
                for (int i = array.Count - 1; i >= 0; i--)
                {
                    var child = array[i];
                    if (IsTaskOfType(child, taskType))
                    {
                        array.RemoveAt(i);
                        removed++;
                        continue;
                    }

                    if (child is not null)
                        removed += Strip(child, taskType);
                }
                break;

            case JsonObject obj:
                // A snapshot is taken so the properties are walked over a fixed copy rather than
                // the live object.
                foreach (var property in obj.ToList())
                    if (property.Value is not null)
                        removed += Strip(property.Value, taskType);
                break;
        }

        return removed;
    }

    private static bool IsTaskOfType(JsonNode? node, string taskType)
    {
        if (node is JsonObject obj
            && obj.TryGetPropertyValue("$type", out var typeNode)
            && typeNode is JsonValue typeValue
            && typeValue.TryGetValue(out string? value))
        {
            // Ordinal and case-sensitive, the same comparison used for the names in the skipped
            // list.
            return string.Equals(value, taskType, StringComparison.Ordinal);
        }

        return false;
    }

    private static string Describe(string manifestPath, Exception ex)
        => $"Uninstall manifest '{manifestPath}' could not be read: {ex.Message}";

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // temp file cleanup must never break an uninstall
        }
    }

    /// <summary>Outcome of loading an uninstall manifest.</summary>
    public sealed class Result
    {
        /// <summary>
        /// The parsed manifest, or <see langword="null"/> when it genuinely could not be read.
        /// </summary>
        public UninstallManifest? Manifest { get; init; }

        /// <summary>
        /// Why the manifest could not be loaded at all. The uninstaller must refuse to run in
        /// that case rather than guess what to remove.
        /// </summary>
        public string? Error { get; init; }

        /// <summary>
        /// Task types this uninstaller does not understand and that were therefore skipped.
        /// A non-empty list means the uninstall is running in degraded mode.
        /// </summary>
        public IReadOnlyList<string> SkippedTaskTypes { get; init; } = Array.Empty<string>();

        /// <summary>Whether any task type had to be skipped.</summary>
        public bool IsDegraded => SkippedTaskTypes.Count > 0;

        /// <summary>
        /// The manifest schema as it stands on disk — <see cref="UninstallManifestSchema.Unversioned"/>
        /// for a manifest written before the field was introduced.
        /// </summary>
        public int ManifestSchema { get; init; } = UninstallManifestSchema.Unversioned;

        /// <summary>
        /// The Setup product version that wrote this installation (the manifest's <c>appVersion</c>),
        /// carried even when the manifest cannot be fully understood. Empty when unstamped.
        /// </summary>
        public string WrittenBySetupVersion { get; init; } = string.Empty;

        /// <summary>
        /// The version of the uninstaller that parsed this manifest, handed in by the caller.
        /// </summary>
        public string ThisUninstallerVersion { get; init; } = string.Empty;

        /// <summary>True when the manifest declares a schema newer than this uninstaller understands.</summary>
        public bool SchemaIsNewerThanThisBuild => UninstallManifestSchema.IsNewerThanThisBuild(ManifestSchema);

        /// <summary>
        /// The schema-mismatch explanation naming both versions, or an empty string when the
        /// manifest is not from a newer Setup.
        /// </summary>
        public string SchemaMessage
            => UninstallManifestSchema.DescribeMismatch(ManifestSchema, WrittenBySetupVersion, ThisUninstallerVersion);

        /// <summary>
        /// Human-readable explanation naming every skipped step, so the user knows exactly
        /// which cleanup could not run before the uninstall is confirmed.
        /// </summary>
        public string DegradationMessage
        {
            get
            {
                // A result without skipped types has no degradation message, whatever its schema.
                if (!IsDegraded)
                    return string.Empty;

                var skippedNote = "These cleanup steps are unknown to this uninstaller and will be skipped: "
                    + string.Join(", ", SkippedTaskTypes) + ".";

                var schemaMessage = SchemaMessage;
                // Without a schema mismatch, a skipped step is still put down to a newer setup.
                return schemaMessage.Length > 0
                    ? schemaMessage + " " + skippedNote
                    : "This installation was written by a newer setup than this uninstaller. " + skippedNote;
            }
        }
    }
}
