/*
 * Unpacks a project package from a ZIP stream into a folder named after an id, then reads its
 * optional Manifest.xml and the XML definition it names into this object's properties.
 * ExtractAsync writes the entries and hands the folder to LoadAsync, which can also be called
 * directly on a folder that is already unpacked. Both the ZIP entry paths and the definition path
 * are checked to stay inside the package folder. After loading, ResolvePackageFile maps resource
 * files through the parsed definition. The state-folder members work out where saved variables
 * live next to the package folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Liest eine .pbmx-Projektdatei (ZIP mit Manifest.xml + Obdenix.xml + Bildern).
    /// </summary>
    public sealed class PbmxPackage
    {
        public string Id { get; private set; } = string.Empty;

        public string Title { get; private set; } = string.Empty;

        /// <summary>
        /// Width and Height keep 1920 by 1080 unless the manifest has a Resolution that parses as
        /// two integers.
        /// </summary>
        public int Width { get; private set; } = 1920;

        public int Height { get; private set; } = 1080;

        /// <summary>
        /// The folder the package was unpacked into or loaded from; every state path and resolved
        /// resource path is derived from it.
        /// </summary>
        public string FolderPath { get; private set; } = string.Empty;

        /// <summary>Im Manifest gesetzte Projekt-ID – sonst leer</summary>
        public string ProjectId { get; private set; } = string.Empty;

        /// <summary>Pfad des Sicherungsordners, bevorzugt nach Projekt-ID, sonst nach Paket-ID.</summary>
        public string StateFolderPath => StateFolderFor(string.IsNullOrEmpty(ProjectId) ? Id : ProjectId);

        /// <summary>Aeltere Sicherungsorte: Ordner nach Paket-ID und der Paketordner selbst.</summary>
        public IEnumerable<string> LegacyStateFolderPaths
        {
            get
            {
                // This differs from StateFolderPath only when ProjectId is set, since both are
                // otherwise built from Id; the equality check keeps the current location from
                // being yielded twice.
                string byId = StateFolderFor(Id);
                if (!string.IsNullOrEmpty(byId) &&
                    !byId.Equals(StateFolderPath, StringComparison.OrdinalIgnoreCase))
                    yield return byId;

                // The package folder itself is yielded whenever it is set, whether or not a saved
                // file exists there.
                if (!string.IsNullOrEmpty(FolderPath))
                    yield return FolderPath;
            }
        }

        /// <summary>
        /// Liefert die Dateien des Sicherungsordners, danach vorhandene
        /// Sicherungsdateien an den Legacy-Orten.
        /// </summary>
        public IEnumerable<string> EnumerateSavedStateFiles()
        {
            // Every file in the current state folder is returned, whatever its name, while the
            // legacy locations below contribute only a file named SavedStateFileName;
            // current-location files come first.
            if (!string.IsNullOrWhiteSpace(StateFolderPath) && Directory.Exists(StateFolderPath))
                foreach (var file in Directory.EnumerateFiles(StateFolderPath))
                    yield return file;

            foreach (var folder in LegacyStateFolderPaths)
            {
                string file = Path.Combine(folder, SavedStateFileName);
                if (File.Exists(file))
                    yield return file;
            }
        }

        public const string StateFolderName = "_state";
        public const string SavedStateFileName = "SavedVariables.json";

        /// <summary>
        /// State folders sit beside the package folder, not inside it: with FolderPath
        /// "/data/pkgs/abc" and key "k" the result is "/data/pkgs/_state/k". An empty key, or a
        /// FolderPath without a parent, yields an empty string, which the members above skip.
        /// </summary>
        private string StateFolderFor(string key)
        {
            string parent = Path.GetDirectoryName(FolderPath);
            return !string.IsNullOrEmpty(parent) && !string.IsNullOrEmpty(key)
                ? Path.Combine(parent, StateFolderName, key)
                : string.Empty;
        }

        /// <summary>Geparste Projektdefinition.</summary>
        public XElement Definition { get; private set; } = new XElement("Obdenix");

        /// <summary>
        /// Keys are matched case-insensitively; this class never fills the map itself.
        /// </summary>
        public Dictionary<string, string> CloudResourceMap { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Designer-Manifest Version.</summary>
        public string ManifestVersion { get; private set; } = string.Empty;

        /// <summary>
        /// Set only when CreatedDesignerVersion parses; otherwise it keeps its default value.
        /// </summary>
        public Obdenix.Common.Core.Versioning.ProductVersion Version { get; private set; }

        /// <summary>Version des Designers, mit dem das Projekt erstellt wurde.</summary>
        public string CreatedDesignerVersion { get; private set; } = string.Empty;

        /// <summary>Minimale benoetigte Runtime (Feld RequiredRuntimeVersion im Manifest).</summary>
        public string RequiredRuntimeVersion { get; private set; } = string.Empty;

        public string Description { get; private set; } = string.Empty;

        /// <summary>
        /// Lizenz-Stufe aus dem entschluesselten Lizenz-Schluessel in Manifest.xml.
        /// Der Key-Text ist "ID:Level".
        /// </summary>
        public License ProjectLicense { get; private set; }

        /// <summary>Singleton-Verhalten des Projekts (aus der Manifest-ViewerMode-Option)</summary>
        public SingleViewerPolicy SingleViewer { get; private set; }

        /// <summary>
        /// Entpackt einen Paket-Stream in einen Zielordner und liest Manifest/Obdenix.xml.
        /// </summary>
        public static async Task<PbmxPackage> ExtractAsync(Stream packageStream, string targetBaseFolder, string id = null)
        {
            // A missing id gets a fresh 32-digit hex GUID, so each extraction without an id lands
            // in a new folder.
            id ??= Guid.NewGuid().ToString("N");
            string targetFolder = Path.Combine(targetBaseFolder, id);

            // The trailing separator makes the prefix test below reject sibling folders, such as
            // "abc2" when the target is "abc".
            string targetFolderFull = Path.GetFullPath(targetFolder) + Path.DirectorySeparatorChar;

            // The folder is made once the stream has been read as a zip, so a refused file leaves none.
            using (var archive =
                   new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true))
            {
                Directory.CreateDirectory(targetFolder);
                foreach (var entry in archive.Entries)
                {
                    // Backslashes are normalized first so both separator styles work; empty names
                    // and names ending in a slash are directory entries and produce no file.
                    string relative = entry.FullName.Replace('\\', '/');
                    if (string.IsNullOrWhiteSpace(relative) || relative.EndsWith('/'))
                        continue;

                    // An entry such as "../x.xml" resolves outside the target folder and aborts
                    // the extraction with InvalidDataException.
                    string outPath = Path.GetFullPath(
                        Path.Combine(targetFolder,
                            relative.Replace('/', Path.DirectorySeparatorChar)));
                    if (!outPath.StartsWith(targetFolderFull, StringComparison.Ordinal))
                        throw new InvalidDataException("Unsafe zip entry path: " + entry.FullName);

                    // Nested entries need their parent directories created here, because directory
                    // entries are skipped rather than created.
                    Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                    await using var inStream = entry.Open();
                    await using var outStream = File.Create(outPath);
                    await inStream.CopyToAsync(outStream);
                }
            }

            // The archive is disposed before loading, but the stream stays open for the caller
            // because of leaveOpen.
            return await LoadAsync(targetFolder, id);
        }

        public static async Task<PbmxPackage> LoadAsync(string folderPath, string id)
        {
            // Without Manifest.xml every manifest-derived field keeps its default and Obdenix.xml
            // is read as the definition.
            var pkg = new PbmxPackage { Id = id, FolderPath = folderPath };

            string manifestPath = Path.Combine(folderPath, "Manifest.xml");
            // The definition defaults to Obdenix.xml, and the manifest's Definition element can
            // replace it.
            string definitionFile = "Obdenix.xml";
            if (File.Exists(manifestPath))
            {
                string manifestXml = await File.ReadAllTextAsync(manifestPath);
                XElement manifest = XElement.Parse(manifestXml);

                // ElementValue returns null for blank or missing elements, so each ?? here
                // supplies the fallback; only Title falls back to the id.
                pkg.Title = ElementValue(manifest, "Title") ?? id;
                definitionFile = ElementValue(manifest, "Definition") ?? definitionFile;
                pkg.ManifestVersion = ElementValue(manifest, "Version") ?? string.Empty;
                pkg.CreatedDesignerVersion = ElementValue(manifest, "CreatedDesignerVersion") ?? string.Empty;
                pkg.RequiredRuntimeVersion = ElementValue(manifest, "RequiredRuntimeVersion") ?? string.Empty;
                pkg.Description = ElementValue(manifest, "Description") ?? string.Empty;
                // The license check compares against the raw ID text, before the GUID
                // normalization below, so the key must name the ID exactly as it is written in the
                // manifest.
                pkg.ProjectLicense = ReadLicense(ElementValue(manifest, "LicenseKey"), ElementValue(manifest, "ID"));
                // Braced or hyphenated spellings of the same GUID become one lowercase 32-digit
                // name; a non-GUID ID leaves ProjectId empty, so the state folder falls back to
                // Id.
                pkg.ProjectId = Guid.TryParse(ElementValue(manifest, "ID"), out var projectId)
                    ? projectId.ToString("N")
                    : string.Empty;
                if (Obdenix.Common.Core.Versioning.ProductVersion.TryParse(
                        ElementValue(manifest, "CreatedDesignerVersion"), out var version))
                    pkg.Version = version;

                // "1280x720" gives 1280 by 720; an uppercase X, a third part or a non-number
                // leaves the defaults.
                string resolution = ElementValue(manifest, "Resolution");
                if (resolution != null)
                {
                    string[] parts = resolution.Split('x');
                    if (parts.Length == 2 &&
                        int.TryParse(parts[0], out int w) &&
                        int.TryParse(parts[1], out int h))
                    {
                        pkg.Width = w;
                        pkg.Height = h;
                    }
                }

                // Matching ignores case and surrounding spaces; any other value, or a missing
                // element, maps to SingleViewerPolicy.None.
                pkg.SingleViewer = (ElementValue(manifest, "ViewerMode")?.Trim().ToLowerInvariant()) switch
                {
                    "singleviewerreject"   => SingleViewerPolicy.Reject,
                    "singleviewertakeover" => SingleViewerPolicy.Takeover,
                    _                      => SingleViewerPolicy.None
                };
            }

            // This runs whether or not a manifest was present, so a Definition such as
            // "../other.xml", or an absolute path elsewhere, throws before anything is read.
            if (!IsInsideFolder(folderPath, definitionFile))
                throw new InvalidDataException("Definition path outside package folder: " + definitionFile);

            string definitionPath = Path.Combine(folderPath, definitionFile);
            // If the definition file is absent, this read throws and no package is returned.
            var xml = await File.ReadAllTextAsync(definitionPath);
            pkg.Definition = XElement.Parse(xml);

            return pkg;
        }

        /// <summary>
        /// Entschluesselt den Lizenz-Key aus Manifest.xml ueber
        /// Common.CryptoBase.DecryptText. Der Klartext ist "ID:Level" – ein Key, der
        /// nicht zur Projekt-ID passt, liefert License.None.
        /// </summary>
        private static License ReadLicense(string licenseKey, string manifestId)
        {
            // Both the key and the manifest ID must be non-blank; ElementValue has already turned
            // blank values into null.
            if (licenseKey == null || manifestId == null)
                return License.None;

            try
            {
                // Any exception from decryption or parsing is caught below, so a malformed key
                // gives License.None instead of a failed load.
                string raw = Common.CryptoBase.DecryptText(licenseKey);
                // Only the first two fields count, so "ID:3:extra" still gives level 3 when the ID
                // matches; the level number is cast to License as it stands.
                string[] pair = raw?.Split(':');
                if (pair != null && pair.Length >= 2 &&
                    pair[0].Equals(manifestId, StringComparison.Ordinal) &&
                    int.TryParse(pair[1], out int level))
                    return (License)level;
            }
            catch (Exception)
            {
            }

            return License.None;
        }

        /// <summary>
        /// Only direct children are searched, comparing local names so that a namespace on the
        /// manifest does not matter; the first match wins, and whitespace-only text counts as
        /// absent.
        /// </summary>
        private static string ElementValue(XElement parent, string localName)
        {
            string value = parent.Elements()
                .FirstOrDefault(x => x.Name.LocalName.Equals(localName, StringComparison.Ordinal))?.Value;
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Loest eine Resource anhand ihrer ID zu einem relativen Dateipfad
        /// im Paketordner auf.
        /// </summary>
        public string ResolvePackageFile(string resourceId, string filename)
        {
            // Returns null for blank input, an unknown resource, a Source without "://", a path
            // leaving the package folder or a file that does not exist; otherwise returns a path
            // relative to FolderPath.
            if (string.IsNullOrWhiteSpace(resourceId) || string.IsNullOrWhiteSpace(filename))
                return null;

            // Only a Resources element directly under the definition root is searched, and
            // resource IDs compare case-insensitively.
            var res = Definition.Elements()
                .FirstOrDefault(x => x.Name.LocalName.Equals("Resources", StringComparison.Ordinal));
            string source = (res?.Elements()
                ?.FirstOrDefault(x => string.Equals((string)x.Attribute("ID"), resourceId, StringComparison.OrdinalIgnoreCase))
                ?.Attribute("Source")?.Value) ?? string.Empty;

            // An unmatched resource reaches this point with an empty source and is rejected by
            // this test.
            int idx = source.IndexOf("://", StringComparison.Ordinal);
            if (idx < 0)
                return null;

            string dir = Path.GetDirectoryName(source[(idx + 3)..].Replace('\\', '/')) ?? string.Empty;
            string relative = Path.Combine(dir, Path.GetFileName(filename));
            if (!IsInsideFolder(FolderPath, relative))
                return null;
            if (!File.Exists(Path.Combine(FolderPath, relative)))
                return null;

            return relative;
        }

        /// <summary>
        /// A null or empty folder counts as the current directory, and the trailing separator keeps
        /// "/a/pkg2/x" from passing as inside "/a/pkg".
        /// </summary>
        private static bool IsInsideFolder(string folder, string relative)
        {
            string baseFull = Path.TrimEndingDirectorySeparator(
                Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseFull, relative));
            // The comparison is ordinal, so a difference in case counts as outside.
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }
    }
}
