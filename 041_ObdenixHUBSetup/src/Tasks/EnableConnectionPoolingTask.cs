using System;
using System.Data.Common;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Switches the Hub's own SQL Server connection string to pooled mode.
    ///
    /// Idempotent: a connection string that already enables pooling is not
    /// touched. A <c>Pooling=False</c> token in a non-pooled connection
    /// string is removed.
    /// </summary>
    public class EnableConnectionPoolingTask : ISetupTask
    {
        /// <summary>
        /// Path to the appsettings.json to update.
        /// Supports variable substitution: {INSTALLFOLDER}Backend\appsettings.json
        /// </summary>
        public string AppSettingsPath { get; set; } = string.Empty;

        /// <summary>
        /// <c>Max Pool Size</c> applied when the connection string does not
        /// configure its own capacity (ADO.NET default: 100).
        /// </summary>
        internal const int DefaultMaxPoolSize = 100;

        /// <summary>
        /// <c>Pooling=…</c> as a standalone connection-string token, so
        /// keys such as <c>WarmupPooling=…</c> are not matched.
        /// </summary>
        private static readonly Regex PoolingToken = new(
            @"(?<=^|;)\s*Pooling\s*=[^;]*(;\s*|$)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public EnableConnectionPoolingTask()
        {
        }

        public EnableConnectionPoolingTask(string appSettingsPath)
        {
            AppSettingsPath = appSettingsPath;
        }

        public Task ExecuteAsync(ITaskContext context,
                                 IProgress<TaskProgress>? progress = null,
                                 CancellationToken cancellationToken = default)
        {
            var path = context.Resolve(AppSettingsPath);
            // A missing or unresolved path is a silent no-op, not a warning.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return Task.CompletedTask;

            try
            {
                var root = JsonConfigFile.ParseJsonObject(path, out var content);

                var csKey = WriteJsonConfigEntryTask.FindKey(root, "ConnectionStrings");
                // Missing sections or a non-string value leave the file unwritten; only a real
                // change reaches WriteAtomic.
                if (csKey == null || root[csKey] is not JsonObject csObj)
                    return Task.CompletedTask;

                var cs = WriteJsonConfigEntryTask.FindKey(csObj, "ObdenixConnection");
                if (cs == null || csObj[cs] is not JsonValue cstrVal
                    || !cstrVal.TryGetValue<string>(out var connectionString)
                    || !TryEnablePooling(connectionString, out var pooled))
                    return Task.CompletedTask;

                // The change is made in the parsed tree, and the whole document is then written
                // back through content.
                csObj[cs] = pooled;

                JsonConfigFile.WriteAtomic(path, content.ToJsonString(
                    new JsonSerializerOptions { WriteIndented = true }));

                LogService.Log($"Enabled database connection pooling in {path} (removed the legacy Pooling=False).");
                progress?.Report(new TaskProgress { Message = $"Enabling database connection pooling in {Path.GetFileName(path)}" });
            }
            catch (Exception ex)
            {
                // Non-fatal: the Hub still runs with pooling disabled — setup
                // must not fail over an optimization.
                LogService.LogWarning($"Could not enable database connection pooling in {path}: {ex.Message}. " +
                                      "The Hub still runs without it; remove 'Pooling=False' from ConnectionStrings:ObdenixConnection manually.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns <paramref name="connectionString"/> with pooling enabled.
        /// When nothing changes, <paramref name="pooled"/> is the input
        /// unchanged and the method returns false.
        ///
        /// <para>
        /// The keys unrelated to pooling are kept as written and only the
        /// pooling tokens are changed. The result is verified against
        /// <c>SqlConnectionStringBuilder</c>; if it differs, the builder's
        /// own serialization is used instead.
        /// </para>
        /// </summary>
        internal static bool TryEnablePooling(string? connectionString, out string pooled)
        {
            // Pooled starts as the input so every false return hands back the original string
            // unchanged.
            pooled = connectionString!;
            if (string.IsNullOrWhiteSpace(connectionString))
                return false;

            SqlConnectionStringBuilder original;
            try
            {
                // A string the builder rejects is left as is rather than rewritten.
                original = new SqlConnectionStringBuilder(connectionString);
            }
            catch (ArgumentException)
            {
                return false;
            }

            // Already pooled (Pooling defaults to true) → leave the file untouched.
            if (original.Pooling)
                return false;

            // ShouldSerialize reports whether the key was written explicitly, so a spelled-out
            // "Max Pool Size=100" still counts as configured.
            var hadMaxPoolSize = original.ShouldSerialize("Max Pool Size");

            var expected = new SqlConnectionStringBuilder(connectionString) { Pooling = true };
            if (!hadMaxPoolSize)
                expected.MaxPoolSize = DefaultMaxPoolSize; // make the injected capacity explicit

            // When Max Pool Size was already configured it stays authoritative:
            // only the Pooling token is removed.
            var candidate = PoolingToken.Replace(connectionString, string.Empty).TrimEnd();
            if (!hadMaxPoolSize)
            {
                // Adds a separator only when needed, e.g. "Server=x;Pooling=False" becomes
                // "Server=x;Max Pool Size=100".
                candidate = (candidate.Length == 0 || candidate.EndsWith(";") ? candidate : candidate + ";")
                            + $"Max Pool Size={DefaultMaxPoolSize}";
            }

            bool verified;
            try
            {
                // A candidate the regex edit made unparsable or different falls back to the
                // builder's normalized string, which may reorder and rename keys.
                verified = HaveSameEffectiveSettings(new SqlConnectionStringBuilder(candidate), expected);
            }
            catch (ArgumentException)
            {
                verified = false;
            }

            pooled = verified ? candidate : expected.ConnectionString;
            return true;
        }

        /// <summary>
        /// True when both builders hold the same value for every key of
        /// <paramref name="a"/> — defaults included, so keys the original
        /// string left implicit do not register as differences.
        /// </summary>
        private static bool HaveSameEffectiveSettings(SqlConnectionStringBuilder a, SqlConnectionStringBuilder b)
        {
            // Only keys present in a are compared; the builder's indexer returns defaults for
            // unset keys, so an implicit value on one side still matches.
            foreach (string key in ((DbConnectionStringBuilder)a).Keys)
            {
                if (!Equals(((DbConnectionStringBuilder)a)[key], ((DbConnectionStringBuilder)b)[key]))
                    return false;
            }
            return true;
        }
    }
}
