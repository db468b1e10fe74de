using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Runs SQL against a server: one of the scripts this installer embeds (the names
/// <see cref="DatabaseService"/> gives them) or the given text, batch by batch, split at its
/// <c>GO</c> lines as the Hub's own update runner splits its scripts. Every batch gets the same
/// named values as parameters.
/// </summary>
public class ExecuteSqlScriptTask : ISetupTask
{
    public string ConnectionString { get; set; } = string.Empty;

    /// <summary>Manifest resource name of an embedded script; when empty, <see cref="Sql"/> runs.</summary>
    public string ScriptResource { get; set; } = string.Empty;

    public string Sql { get; set; } = string.Empty;

    public Dictionary<string, string> Parameters { get; set; } = new();

    /// <summary>What the progress line says this step does.</summary>
    public string Description { get; set; } = string.Empty;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new TaskProgress { Message = Description });
        string script = string.IsNullOrEmpty(ScriptResource) ? Sql : ReadScript(ScriptResource);

        await using var connection = new SqlConnection(ConnectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
        {
            if (batch.Trim().Length == 0)
                continue;
            // Creating the schema of a whole database may take longer than a query.
            await using var command = new SqlCommand(batch, connection) { CommandTimeout = 300 };
            foreach (var (name, value) in Parameters)
                command.Parameters.AddWithValue(name, value);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        LogService.Log(Description + " — done.");
    }

    /// <summary>The text of a script embedded in this installer.</summary>
    private static string ReadScript(string resourceName)
    {
        using Stream stream = typeof(ExecuteSqlScriptTask).Assembly.GetManifestResourceStream(resourceName)
            ?? throw new InvalidOperationException($"The SQL script '{resourceName}' is not part of this installer.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
