using System.Text.Json;
using System.Text.Json.Nodes;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Removes a single nested key from a JSON document. Counterpart of
/// <see cref="WriteJsonConfigEntryTask"/>.
///
/// Idempotent by design: a missing file or an already-absent key is a successful
/// no-op, so replaying an uninstall manifest does not fail on a file that was never there.
/// Only malformed JSON or an unwritable file is a real error.
/// </summary>
public class RemoveJsonConfigEntryTask : ISetupTask
{
    /// <summary>Path to the JSON file, resolved via <see cref="ITaskContext.Resolve"/>.</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// Colon separated path of the key to remove.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    public RemoveJsonConfigEntryTask() { }

    public RemoveJsonConfigEntryTask(string path, string key)
    {
        Path = path;
        Key = key;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var target = context.Resolve(Path);
        var key = context.Resolve(Key);

        // Nothing to clean up, and that is not an error.
        if (!File.Exists(target)) return Task.CompletedTask;

        // Parsing happens only after the file is known to exist; malformed JSON throws here and is
        // a real error.
        var root = WriteJsonConfigEntryTask.ParseJsonObject(target, out var document);
        // A null key becomes empty, which the check below rejects. For "Logging:LogLevel:Default"
        // the walk visits Logging, then LogLevel, and removes Default.
        var segments = (key ?? string.Empty).Split(':');
        if (segments.Length == 0 || string.IsNullOrEmpty(segments[0]))
            throw new ArgumentException("Key must be non-empty.", nameof(key));

        var node = root;
        // A missing or non-object parent means the key cannot exist, which counts as already
        // removed.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (node[segments[i]] is not JsonObject child)
                return Task.CompletedTask;
            node = child;
        }

        // Nothing removed means nothing written, so the file and its timestamp stay untouched.
        if (!node.Remove(segments[^1])) return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Removing JSON setting '{key}' from {target}" });

        // Written indented so the file stays readable after the rewrite.
        var options = new JsonSerializerOptions { WriteIndented = true };
        // The whole document is serialised, not just the edited subtree, so sibling settings are
        // kept.
        WriteJsonConfigEntryTask.WriteAtomic(target, document.ToJsonString(options));
        return Task.CompletedTask;
    }
}
