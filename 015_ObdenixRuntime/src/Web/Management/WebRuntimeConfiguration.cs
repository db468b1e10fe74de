using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Web.Management
{
    /// <summary>
    /// Configuration of the web runtime.
    /// </summary>
    internal sealed class WebRuntimeConfiguration
    {
        public PropertyCollection Properties { get; private set; } = new PropertyCollection();

        public const string EnvironmentIdKey = "EnvironmentId";
        public const string DefaultObdenixKey = "DefaultObdenix";

        private const string RuntimeConfigFileName = "ObdenixRuntime.config";

        /// <summary>
        /// The path is fixed and absolute, so every instance in the process reads and writes the
        /// same file; off Windows it lies in the machine's common application data, as the WPF
        /// runtime's LocalState does.
        /// </summary>
        private static readonly string _configFilePath = Path.Combine(OperatingSystem.IsWindows() ? "c:\\ProgramData\\Obdenix\\LocalState"
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix", "LocalState"), RuntimeConfigFileName);
        /// <summary>
        /// Static so that all instances serialize their writes to the single shared file.
        /// </summary>
        private static readonly SemaphoreSlim _fileLock = new(1, 1);

        private XElement _root;

        public string EnvironmentId => Properties[EnvironmentIdKey]?.Value ?? string.Empty;
        public string DefaultObdenix => Properties[DefaultObdenixKey]?.Value ?? string.Empty;


        /// <summary>
        /// A missing or unparsable file yields an empty configuration rather than an exception; the
        /// next save then creates the file from scratch. An I/O error, such as a locked file, is
        /// thrown, so nothing is saved over the file.
        /// </summary>
        public static WebRuntimeConfiguration Load()
        {
            var configuration = new WebRuntimeConfiguration();

            try
            {
                if (File.Exists(_configFilePath))
                {
                    configuration._root = XElement.Load(_configFilePath);
                    var properties = configuration._root.Element("Properties");
                    if (properties != null)
                    {
                        configuration.Properties = PropertyCollection.FromXml(properties);
                    }
                }
            }
            catch (Exception ex) when (ex is not IOException)
            {
                Log.Error(ex);
            }

            return configuration;
        }

        public async Task SetEnvironmentIdAsync(string environmentId)
        {
            Properties.AddOrUpdate(EnvironmentIdKey, environmentId ?? string.Empty);
            await SaveXmlAsync().ConfigureAwait(false);
        }

        // Writes the given boards (id, upload time) into the "Obdenixs" element of the configuration file.
        public async Task SyncObdenixsAsync(System.Collections.Generic.IEnumerable<(string id, string uploadTime)> boards)
        {
            // Only the "Obdenixs" element is replaced; other children of the loaded root,
            // including "Properties", are kept.
            var root = _root ?? new XElement("Configuration");
            root.Element("Obdenixs")?.Remove();

            var obdenixs = boards?
                .Where(board => !string.IsNullOrEmpty(board.id))
                .Select(board => new XElement("Obdenix",
                    new XAttribute("ID", board.id),
                    new XElement("UploadTime", board.uploadTime ?? string.Empty))).ToList()
                ?? new System.Collections.Generic.List<XElement>();

            // An empty or null board list removes the element entirely instead of writing an empty
            // one.
            if (obdenixs.Count > 0)
            {
                root.Add(new XElement("Obdenixs", obdenixs));
            }

            _root = root;
            await SaveXmlAsync().ConfigureAwait(false);
        }

        public async Task SaveXmlAsync()
        {
            var root = _root ?? new XElement("Configuration");
            // Properties are rebuilt from the in-memory collection each save and put first, so the
            // file mirrors memory rather than earlier file contents.
            root.Element("Properties")?.Remove();
            if (Properties.Count > 0)
            {
                var properties = new XElement("Properties");
                foreach (Property property in Properties)
                {
                    properties.Add(property.ToXml());
                }
                root.AddFirst(properties);
            }

            _root = root;

            // Only the file write is guarded; the XML tree is edited before the lock is taken.
            await _fileLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var directory = Path.GetDirectoryName(_configFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The whole file is rewritten each time. Write errors are logged and not rethrown,
                // so callers cannot tell a save failed.
                await File.WriteAllTextAsync(_configFilePath, root.ToString()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _fileLock.Release();
            }
        }
    }
}
