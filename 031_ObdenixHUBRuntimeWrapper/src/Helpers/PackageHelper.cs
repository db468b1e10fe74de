/*
 * Manages per-package working folders under the application data folder, and reads package
 * metadata from XML manifests, configuration files and connection JSON. The create path reads the
 * ID from Manifest.xml inside Debug.zip, uses it to name a Flows subfolder that is emptied first,
 * then unpacks the whole archive there. The XML getters look elements up in the root's default
 * namespace, so manifests with or without an xmlns on the root both resolve. Connection files go
 * through JsonHelper's shared settings.
 */
using Obdenix.Common;
using Obdenix.Runtime.ConnectionManager;
using Serilog;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    internal static class PackageHelper
    {
        /// <summary>
        /// Recomputed on every access from the application data folder.
        /// </summary>
        public static string TempFolderPath => Path.Combine(RuntimeHelper.GetApplicationDataFolderPath(), "Obdenixs");



        #region create

        /// <summary>
        /// A non-empty obdenixId names the folder; otherwise a new GUID does, and either value is
        /// returned through id. For example, an empty obdenixId gives TempFolderPath\Flows\&lt;new
        /// guid&gt;.
        /// </summary>
        private static string CreateTempFolderPath(out string id, string obdenixId = "")
        {
            id = !string.IsNullOrEmpty(obdenixId) ? obdenixId : (id = Guid.NewGuid().ToString());

            return Path.Combine(TempFolderPath, "Flows", id);
        }

        private static string CreateTempFolder(out string id, string obdenixId = "")
        {
            var tempFolderPath = CreateTempFolderPath(out id, obdenixId);

            // Any earlier folder with the same id is deleted recursively, because
            // ZipFile.ExtractToDirectory without an overwrite flag throws when a target file
            // already exists.
            if (Directory.Exists(tempFolderPath))
                Directory.Delete(tempFolderPath, true);

            var tempFolderInfo = Directory.CreateDirectory(tempFolderPath);

            return tempFolderInfo.FullName;
        }

        private static void ExtractZipArchiveTo(string packageZipFilePath, string targetFolderPath)
        {
            ZipFile.ExtractToDirectory(packageZipFilePath, targetFolderPath);
        }

        /// <summary>
        /// Returns true with the id and folder on success, and false with both set to null when
        /// Debug.zip is absent or extraction fails. Only extraction errors are caught and logged;
        /// errors while reading or parsing Manifest.xml propagate to the caller.
        /// </summary>
        public static bool TryExtractDebugZipArchiveToTempFolder(out string id, out string tempFolderPath)
        {
            var applicationFolder = RuntimeHelper.GetApplicationDataFolderPath();
            var debugZipFilePath = Path.Combine(applicationFolder, "Debug.zip");
            if (File.Exists(debugZipFilePath))
            {
                var zipArchive = ZipFile.OpenRead(debugZipFilePath);
                // The manifest is read straight from the archive because its ID must be known
                // before the target folder can be chosen.
                var entry = zipArchive.GetEntry("Manifest.xml");

                using (var stream = entry.Open())
                using (var reader = new StreamReader(stream))
                {
                    var content = reader.ReadToEnd();

                    var manifestXml = XElement.Parse(content);

                    var defaultObdenixID = GetObdenixIDFromManifestXml(manifestXml);
                    tempFolderPath = CreateTempFolder(out id, defaultObdenixID);

                    if (Directory.Exists(tempFolderPath))
                    {
                        try
                        {
                            ExtractZipArchiveTo(debugZipFilePath, tempFolderPath);

                            return true;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Extract .pbfx zip archive failed.");
                        }
                    }
                }
            }

            id = null;
            tempFolderPath = null;

            return false;
        }

        #endregion create

        #region remove

        /// <summary>
        /// Deletes TempFolderPath\&lt;id&gt; recursively and does nothing when that folder is
        /// absent; any failure, including a null id rejected by Path.Combine, is logged instead of
        /// thrown.
        /// </summary>
        public static void RemovePackage(string id)
        {
            try
            {
                string packageFolderPath = Path.Combine(TempFolderPath, id);

                if (Directory.Exists(packageFolderPath))
                    Directory.Delete(packageFolderPath, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Remove package failed.");
            }
        }

        #endregion remove

        #region get

        /// <summary>
        /// Load default obdenix id from a configuration file.
        /// </summary>
        /// <param name="configPath">Configuration file path.</param>
        /// <returns>Obdenix id.</returns>
        public static string GetDefaultObdenixID(string configPath)
        {
            string xml = File.ReadAllText(configPath);

            // Throws if Properties is missing or any Property has no Name attribute. Null is
            // returned only when no DefaultObdenix property exists.
            foreach (var propertyElem in XElement.Parse(xml).Element("Properties").Elements("Property"))
            {
                if (propertyElem.Attribute("Name").Value == "DefaultObdenix")
                    return propertyElem.Value;
            }

            return null;
        }

        /// <summary>
        /// Load obdenix id from file.
        /// </summary>
        /// <param name="manifestXmlPath">Manifest.xml file path.</param>
        /// <returns>Obdenix id.</returns>
        public static string GetObdenixIDFromManifestXml(string manifestXmlPath)
        {
            string xml = File.ReadAllText(manifestXmlPath);

            return GetObdenixIDFromManifestXml(XElement.Parse(xml));
        }

        /// <summary>
        /// Element returns null when no ID child exists, so .Value then throws a
        /// NullReferenceException; the Title lookup below behaves the same way.
        /// </summary>
        private static string GetObdenixIDFromManifestXml(XElement manifestXml)
        {
            XNamespace _namespace = manifestXml.GetDefaultNamespace();
            return manifestXml.Element(_namespace + "ID").Value;
        }

        /// <summary>
        /// Load obdenix title from file.
        /// </summary>
        /// <param name="manifestXmlPath">Manifest.xml file path.</param>
        /// <returns>Obdenix title.</returns>
        public static string GetObdenixTitleFromManifestXml(string manifestXmlPath)
        {
            string xml = File.ReadAllText(manifestXmlPath);

            return GetObdenixTitleFromManifestXml(XElement.Parse(xml));
        }

        private static string GetObdenixTitleFromManifestXml(XElement manifestXml)
        {
            XNamespace _namespace = manifestXml.GetDefaultNamespace();
            return manifestXml.Element(_namespace + "Title").Value;
        }

        /// <summary>
        /// Unlike the ID and Title readers, this and the following XML getters return null when the
        /// element is absent instead of throwing.
        /// </summary>
        public static XElement GetObdenixDataXml(XElement obdenixXml)
        {
            XNamespace _namespace = obdenixXml.GetDefaultNamespace();
            return obdenixXml.Element(_namespace + "Data");
        }

        public static XElement GetObdenixFlowsXml(XElement obdenixXml)
        {
            XNamespace _namespace = obdenixXml.GetDefaultNamespace();
            return obdenixXml.Element(_namespace + "Flows");
        }

        public static XElement GetObdenixHubInfo(XElement obdenixXml)
        {
            XNamespace _namespace = obdenixXml.GetDefaultNamespace();
            return obdenixXml.Element(_namespace + "ObdenixHubInfo");
        }

        public static XElement GetObdenixResourcesXml(XElement obdenixXml)
        {
            var _namespace = obdenixXml.GetDefaultNamespace();
            return obdenixXml.Element(_namespace + "Resources");
        }

        /// <summary>
        /// The whole file is read as JSON and deserialized into a ConnectionCollection with the
        /// settings from JsonHelper.CreateSettings.
        /// </summary>
        public static ConnectionCollection GetObdenixConnectionCollection(string connectionsPbcxPath)
        {
            string json = File.ReadAllText(connectionsPbcxPath);
            return JsonHelper.DeserializeConnections(json);
        }

        #endregion get
    }
}
