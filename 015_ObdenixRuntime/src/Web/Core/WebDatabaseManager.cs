/*
 * Keeps variable values as one JSON object of name-to-string pairs in a file under the project's
 * state folder. ReadVariableValue and SaveVariableValueToDatabaseAsync both run Load under one
 * lock, so every read rereads the file and every save rewrites it whole. The first Load copies a
 * store from a legacy state folder when the current folder has none. The projectID and access
 * arguments are not used.
 */
using Obdenix.Common.Logging;
using Obdenix.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// JSON-file-backed variable persistence for the web runtime.
    /// Edge-device management is unsupported in the web runtime and returns empty results.
    /// </summary>
    internal sealed class WebDatabaseManager : IDatabaseManager
    {
        private const string StoreFileName = "SavedVariables.json";
        private PbmxPackage _project;
        private readonly object _syncLock;
        /// <summary>
        /// Set before any check, so the legacy rescue runs at most once per instance even when the
        /// copy fails.
        /// </summary>
        private bool _legacyStoreChecked;

        public WebDatabaseManager(PbmxPackage package)
        {
            _project = package;
            _syncLock = new object();
        }

        /// <summary>
        /// A blank StateFolderPath falls back to the project folder.
        /// </summary>
        private string StateFolder
            => !string.IsNullOrWhiteSpace(_project.StateFolderPath) ? _project.StateFolderPath : _project.FolderPath;

        private string StoreFilePath => Path.Combine(this.StateFolder, StoreFileName);

        /// <summary>
        /// The first existing store file in one of the project's legacy state folders; state written there is rescued on first load.
        /// </summary>
        private string LegacyStoreFilePath => _project.LegacyStateFolderPaths
            .Select(folder => Path.Combine(folder, StoreFileName))
            .FirstOrDefault(path => !path.Equals(this.StoreFilePath, StringComparison.OrdinalIgnoreCase) && File.Exists(path));

        /// <summary>
        /// For example (false, true) gives Write alone and (false, false) gives None.
        /// </summary>
        public DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
        {
            var value = canRead ? DatabaseAccessibility.Read : DatabaseAccessibility.None;
            if (canWrite) value |= DatabaseAccessibility.Write;
            return value;
        }

        public Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string projectID, string datasourceName = null, List<string> titles = null, bool exportCredentials = false)
        {
            // Completes at once with a new empty dictionary.
            return Task.FromResult(new Dictionary<string, ObdenixEdgeMappingObjectCollection>());
        }

        public string ReadVariableValue(string projectID, string name, bool directExternalAccess = false)
        {
            lock (_syncLock)
            {
                var vars = Load();
                // A name never saved yields null, while one saved with a null value reads back as
                // an empty string.
                return vars.TryGetValue(name, out var value) ? value : null;
            }
        }

        public Task<bool> SaveVariableValueToDatabaseAsync(string projectID, string name, object value, DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
        {
            lock (_syncLock)
            {
                var vars = Load();
                // Values are stored as text, so saving 42 later reads back as "42".
                vars[name] = value?.ToString() ?? string.Empty;
                Directory.CreateDirectory(this.StateFolder);
                // Always writes the current store path, never a legacy one.
                File.WriteAllText(this.StoreFilePath, System.Text.Json.JsonSerializer.Serialize(vars));
            }
            return Task.FromResult(true);
        }

        private Dictionary<string, string> Load()
        {
            this.RescueLegacyStore();
            // When the rescue copy did not create the current store, the legacy file is read in
            // place.
            var path = File.Exists(this.StoreFilePath) ? this.StoreFilePath : this.LegacyStoreFilePath;
            if (path == null) return new Dictionary<string, string>();

            var json = File.ReadAllText(path);
            // A file holding JSON null gives an empty map.
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies state out of the legacy folder into the new state folder the first time it is read, so variables saved
        /// there are not lost.
        /// </summary>
        private void RescueLegacyStore()
        {
            if (this._legacyStoreChecked) return;
            this._legacyStoreChecked = true;

            var legacyPath = this.LegacyStoreFilePath;
            if (File.Exists(this.StoreFilePath) || legacyPath == null) return;

            try
            {
                Directory.CreateDirectory(this.StateFolder);
                File.Copy(legacyPath, this.StoreFilePath);
            }
            catch (Exception ex)
            {
                // A failed copy is only logged, and Load then reads the legacy file directly.
                Log.Error(ex);
            }
        }
    }
}
