using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Adds configuration entries that are present in the shipped configuration file but missing
/// from the installed one, without touching anything else:
/// - Section with the same name as an existing one: recurse, add only the missing keys.
/// - Key that does not exist in the target: add it with the shipped value.
/// - Key that exists (with any type or value): leave it alone.
/// - The excluded top-level keys (by default ConnectionStrings and Kestrel) are never merged.
/// </summary>
public class MergeMissingJsonEntriesTask : ISetupTask
{
    /// <summary>
    /// Configuration file shipped with the package.
    /// </summary>
    public string SourcePath { get; set; } = string.Empty;

    /// <summary>
    /// Installed configuration file.
    /// </summary>
    public string TargetPath { get; set; } = string.Empty;

    /// <summary>
    /// Semicolon-separated top-level property names that are never merged.
    /// </summary>
    public string ExcludedTopLevelKeys { get; set; } = "ConnectionStrings;Kestrel";

    public MergeMissingJsonEntriesTask()
    {
    }

    public MergeMissingJsonEntriesTask(string sourcePath, string targetPath)
    {
        SourcePath = sourcePath;
        TargetPath = targetPath;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string sourcePath = context.Resolve(SourcePath);
        string targetPath = context.Resolve(TargetPath);

        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            LogService.Log("No shipped configuration to merge new entries from: " + sourcePath);

            return Task.CompletedTask;
        }

        if (string.IsNullOrWhiteSpace(targetPath) || !File.Exists(targetPath))
        {
            LogService.Log("No installed configuration to merge new entries into: " + targetPath);

            return Task.CompletedTask;
        }

        // Parse both files node-wise; only the added keys are written, the rest of the
        // installed file's nodes stay as they are.
        JsonObject shipped = JsonConfigFile.ParseJsonObject(sourcePath, out _);
        // The root node is kept, because the merge mutates the installed object in place and the
        // whole document is written back from that root.
        JsonObject installed = JsonConfigFile.ParseJsonObject(targetPath, out JsonNode? installedRoot);

        // Exclusions match case-insensitively and blank entries are dropped, so "Kestrel; ;"
        // excludes just Kestrel.
        var excluded = new HashSet<string>(
            (ExcludedTopLevelKeys ?? string.Empty).Split(';', StringSplitOptions.None)
                .Select(key => key.Trim())
                .Where(key => key.Length > 0),
            StringComparer.OrdinalIgnoreCase);

        var added = new List<string>();
        MergeInto(shipped, installed, string.Empty, excluded, added);

        // The file is never rewritten when nothing was added, so an already complete configuration
        // keeps its formatting byte for byte.
        if (added.Count == 0)
        {
            LogService.Log("Configuration is complete — no new entries to add to " + targetPath);

            return Task.CompletedTask;
        }

        var writeOptions = new JsonSerializerOptions { WriteIndented = true };
        // The installed file is rewritten indented, so its original formatting is not kept once
        // any key is added.
        JsonConfigFile.WriteAtomic(targetPath, installedRoot!.ToJsonString(writeOptions));

        LogService.Log($"Added {added.Count} new setting(s) to {targetPath}: {string.Join(", ", added)}");
        progress?.Report(new TaskProgress { Message = "Added new settings to " + Path.GetFileName(targetPath) + ": " + string.Join(", ", added) });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies every source key the target is missing, including values stored as JSON null.
    /// Existing keys are found by <see cref="WriteJsonConfigEntryTask.FindKey"/>; sections that
    /// exist on both sides are merged recursively.
    /// </summary>
    internal static void MergeInto(
        JsonObject source,
        JsonObject target,
        string prefix,
        ISet<string> excludedTopLevel,
        ICollection<string> added)
    {
        // Iterates over a snapshot taken with ToList, so the source object is not modified while
        // enumerating it.
        foreach (KeyValuePair<string, JsonNode?> entry in source.ToList())
        {
            // Exclusion applies only at the top level; a nested key named "Kestrel" is still
            // merged.
            if (prefix.Length == 0 && excludedTopLevel.Contains(entry.Key))
            {
                continue;
            }

            // Added entries are reported as colon-separated paths, e.g.
            // "Logging:LogLevel:Default".
            string path = prefix.Length == 0 ? entry.Key : prefix + ":" + entry.Key;
            // FindKey returns the target's spelling of the key, which may differ from the source's
            // in case, and that spelling is used to index into the target below.
            string? targetKey = WriteJsonConfigEntryTask.FindKey(target, entry.Key);

            if (targetKey is null)
            {
                // Missing entirely: copy the shipped value. The clone detaches the node from
                // the shipped file's document.
                target[entry.Key] = entry.Value?.DeepClone();
                added.Add(path);

                continue;
            }

            // Present (any value or type): leave it, except to descend into a section the
            // target already has so its missing entries get merged.
            if (entry.Value is JsonObject sourceSection && target[targetKey] is JsonObject targetSection)
            {
                MergeInto(sourceSection, targetSection, path, excludedTopLevel, added);
            }
        }
    }
}
