using System.Text.Json;
using System.Text.Json.Nodes;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Sets a single nested key in a JSON document, creating the file and the parent sections it
/// needs. Counterpart of <see cref="RemoveJsonConfigEntryTask"/>. Keys are matched ignoring case,
/// as configuration reads them, so an existing key keeps its spelling.
/// </summary>
public class WriteJsonConfigEntryTask : ISetupTask
{
    /// <summary>Path to the JSON file, resolved via <see cref="ITaskContext.Resolve"/>.</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>Colon separated path of the key to set.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>The string value written, resolved via <see cref="ITaskContext.Resolve"/>.</summary>
    public string Value { get; set; } = string.Empty;

    public WriteJsonConfigEntryTask() { }

    public WriteJsonConfigEntryTask(string path, string key, string value)
    {
        Path = path;
        Key = key;
        Value = value;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var target = context.Resolve(Path);
        var key = context.Resolve(Key) ?? string.Empty;
        var segments = key.Split(':');
        if (string.IsNullOrEmpty(segments[0]))
            throw new ArgumentException("Key must be non-empty.", nameof(key));

        JsonNode document;
        JsonObject root;
        if (File.Exists(target))
        {
            root = ParseJsonObject(target, out document);
        }
        else
        {
            root = new JsonObject();
            document = root;
            var folder = System.IO.Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        }

        var node = root;
        for (var i = 0; i < segments.Length - 1; i++)
        {
            var existing = FindKey(node, segments[i]);
            if (existing != null && node[existing] is JsonObject child)
            {
                node = child;
                continue;
            }
            // A missing section, or a value standing where a section is needed, becomes a section.
            var section = new JsonObject();
            node[existing ?? segments[i]] = section;
            node = section;
        }
        node[FindKey(node, segments[^1]) ?? segments[^1]] = context.Resolve(Value);

        progress?.Report(new TaskProgress { Message = $"Writing JSON setting '{key}' to {target}" });
        WriteAtomic(target, document.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return Task.CompletedTask;
    }

    /// <summary>The key of <paramref name="obj"/> that equals <paramref name="name"/> ignoring case, or null.</summary>
    public static string? FindKey(JsonObject obj, string name)
    {
        if (obj.ContainsKey(name)) return name;
        foreach (var entry in obj)
        {
            if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase)) return entry.Key;
        }
        return null;
    }

    public static JsonObject ParseJsonObject(string path, out JsonNode document) => JsonConfigFile.ParseJsonObject(path, out document);

    public static void WriteAtomic(string path, string content) => JsonConfigFile.WriteAtomic(path, content);
}
