using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using Obdenix.Common.Logging;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Runtime.ExitPoints;
using System.IO.Compression;
using System.Linq;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Owns the runtime config file: global properties, installed boards and the default board ID.
    /// Most changes are persisted at once through SaveXmlAsync.
    /// </summary>
    internal class RuntimeConfiguration
    {
        public const string AdminPasswordKey = "AdminPassword";
        public const string MaxLogCountKey = "MaxLogCount";
        public const int MaxLogCountDefault = 100;
        public const string MinimumLogLevelKey = "MinimumLogLevel";
        public const LogLevel MinimumLogLevelDefaultValue = LogLevel.Warning;
        public const string IoTHubDeviceKey = "IoTHubDeviceKey"; 
        public const string LoggingPanelWidthKey = "LoggingPanelWidth";
        public const double LoggingPanelWidthDefaultValue = -1;
        public const string DataDebuggerPanelWidthKey = "DataDebuggerPanelWidth";
        public const double DataDebuggerPanelWidthDefaultValue = -1;
        public const string DefaultObdenixKey = "DefaultObdenix";
        public const string EnvironmentIdKey = "EnvironmentId";
        public const string ManifestFileName = "Manifest.xml";
        public const string RuntimeConfigFileName = "ObdenixRuntime.config";

        public const string LastAccessedVersionKey = "LastAccessedVersion";

        private AsyncLock _configFileLock;

        public string DefaultObdenix { get; private set; }
        public ObdenixDescriptionCollection Obdenixs { get; private set; }
        public PropertyCollection Properties { get; private set; }


        public int MaxLogCount
        {
            get
            {
                return Properties.GetInteger(MaxLogCountKey, MaxLogCountDefault);
            }
        }

        public LogLevel MinimumLogLevel
        {
            get
            {
                return Properties.GetEnum<LogLevel>(MinimumLogLevelKey, MinimumLogLevelDefaultValue);
            }
        }

        public double LoggingPanelWidth
        {
            get { return Properties.GetDouble(LoggingPanelWidthKey, LoggingPanelWidthDefaultValue); }
            // Negative widths are stored as the default -1. The value is formatted invariantly, so
            // GetDouble can read it back on any culture.
            set { Properties.AddOrUpdate(LoggingPanelWidthKey, (value < 0 ? LoggingPanelWidthDefaultValue : value).ToString(CultureInfo.InvariantCulture)); }
        }

        public double DataDebuggerPanelWidth
        {
            get { return Properties.GetDouble(DataDebuggerPanelWidthKey, DataDebuggerPanelWidthDefaultValue); }
            set { Properties.AddOrUpdate(DataDebuggerPanelWidthKey, (value < 0 ? DataDebuggerPanelWidthDefaultValue : value).ToString(CultureInfo.InvariantCulture)); }
        }

        public string EnvironmentId
        {
            get { return Properties.Get(EnvironmentIdKey, string.Empty); }

            private set { Properties.AddOrUpdate(EnvironmentIdKey, value); }
        }

        public RuntimeConfiguration()
        {
            DefaultObdenix = Constants.DefaultVisualizationId;
            Obdenixs = new ObdenixDescriptionCollection();
            Properties = new PropertyCollection();
            _configFileLock = new AsyncLock();
        }

        /// <summary>
        /// The order matters. Properties load first so UpdateLastAccessedVersion sees the old
        /// version, the default board is resolved before folders are scanned, and the file is saved
        /// last.
        /// </summary>
        public async Task CreateOrLoadAsync()
        {
            // Load the configuration file.
            var configurationData = await LoadXmlAsync();

            // Try loading the properties if they are not yet stored.
            var properties = configurationData.Element("Properties");
            if (properties == null)
                properties = new XElement("Properties");
            Properties = PropertyCollection.FromXml(properties);

            // Set good defaults for properties in case they don't exist.
            Properties.AddOrIgnore(MaxLogCountKey, MaxLogCountDefault.ToString(CultureInfo.InvariantCulture));
            Properties.AddOrIgnore(MinimumLogLevelKey, MinimumLogLevelDefaultValue.ToString());
            Properties.AddOrIgnore(LoggingPanelWidthKey, LoggingPanelWidthDefaultValue.ToString(CultureInfo.InvariantCulture));
            Properties.AddOrIgnore(DataDebuggerPanelWidthKey, DataDebuggerPanelWidthDefaultValue.ToString(CultureInfo.InvariantCulture));
            Properties.AddOrIgnore(EnvironmentIdKey, String.Empty);

            //  Update the last access version
            UpdateLastAccessedVersion();

            // Load the installed visualizations into our configuration.
            var obdeNixCollectionElement = configurationData.Element("Obdenixs") ?? new XElement("Obdenixs");
            // The Default attribute is only seeded into Properties when the key is absent. After
            // that the stored DefaultObdenix property wins over the attribute.
            DefaultObdenix = obdeNixCollectionElement.Attribute("Default")?.Value ?? Constants.DefaultVisualizationId;

            // Set good defaults for visualization IDs in case they don't exist.
            Properties.AddOrIgnore(DefaultObdenixKey, DefaultObdenix);
            DefaultObdenix = Properties[DefaultObdenixKey]?.Value;

            // Load all valid visualizations in the folder ObdeNixs.
            if (await Task.Run(() =>
            {
                var folderItems = FolderHelper.GetObdenixsFolderItems();

                foreach (var folder in folderItems)
                {
                    try
                    {
                        var manifestFile = new FileInfo(Path.Combine(folder.FullName, ManifestFileName));
                        using (var manifestStream = manifestFile.Open(FileMode.Open, FileAccess.Read))
                        {
                            var manifestElement = XElement.Load(manifestStream);
                            manifestStream.Close();
                            var description = ObdenixDescription.FromManifest(manifestElement);
                            description.ReadConfigInfo(obdeNixCollectionElement);
                            Obdenixs.Add(description);
                        }
                    }
                    catch
                    {
                        // delete defect obdenix visualization
                        try
                        {
                            // The defective board was never added to the collection, so its
                            // folder and package file are removed directly.
                            FolderHelper.DeleteObdenixFolder(folder.Name);
                            FolderHelper.DeleteObdenixPackageFile(folder.Name);
                            Log.Error($"Could not load visualization with ID: {folder.FullName}. It was deleted.");
                        }
                        catch
                        {
                            Log.Error($"Could not load or delete visualization with ID: {folder.FullName}.");
                        }
                    }
                }

                // If no board folder is named after the default ID, this returns true, and the
                // default falls back to the built-in visualization ID.
                return folderItems.Any(f => f.Name.Equals(DefaultObdenix, StringComparison.InvariantCulture)) == false;
            }))
            {
                DefaultObdenix = Constants.DefaultVisualizationId;
            }

            if (DefaultObdenix.Equals(Constants.DefaultVisualizationIdLegacy, StringComparison.InvariantCulture))
            {
                await DeleteObdenixAsync(Constants.DefaultVisualizationIdLegacy);
            }

            // add default obdenix pbmx if no obdenixs available
            if (App.Preview == false)
            {
                // Installs the bundled default package when no user board is active. Preview mode
                // never installs it.
                if (string.IsNullOrEmpty(DefaultObdenix) || DefaultObdenix.Equals(Constants.DefaultVisualizationId, StringComparison.InvariantCulture))
                {
                    await CreateDefaultPackageAsync();
                }
            }

            // Save the data back into the file.
            await SaveXmlAsync();
        }

        private void UpdateLastAccessedVersion()
        {
            // A missing or unparsable stored version leaves oldVersion at its default. The exit
            // points run with that value before the current version is recorded.
            ProductVersion.TryParse(Properties.Get(LastAccessedVersionKey, null), out ProductVersion oldVersion);

            ExitPoints.UpdateExitPoints.AfterInstallingUpdateExitPoints(oldVersion);

            //  Update property value with new version
            Properties.AddOrUpdate(LastAccessedVersionKey, VersionHelper.GetCurrentVersion().ToString());
        }

        /// <summary>
        /// Installs the bundled package when its folder is missing. It also reinstalls when the
        /// bundled file and the installed package file differ in length, which is the only change
        /// check.
        /// </summary>
        private async Task CreateDefaultPackageAsync()
        {
            var folderItems = FolderHelper.GetObdenixsFolderItems();

            string defaultPackagePath = AppDomain.CurrentDomain.BaseDirectory + "Initial-Obdenix-Box-Screen.pbmx";
            var defaultPackage = new FileInfo(defaultPackagePath);
            var runtimePackageFilePath = new FileInfo(Path.Combine(FolderHelper.GetObdenixFolder(null).FullName , Constants.DefaultVisualizationId + ".pbmx"));

            if (!folderItems.Any(p => { return p.Name.Equals(Constants.DefaultVisualizationId, StringComparison.InvariantCulture); }) ||  
                defaultPackage.Exists && runtimePackageFilePath.Exists && defaultPackage.Length != runtimePackageFilePath.Length)
            {
                if (defaultPackage.Exists)
                {
                    using (var inputStream = File.OpenRead(defaultPackagePath))
                    {
                        inputStream.Position = 0;
                        await AddObdenixExtendedAsync(inputStream);
                    }
                }
            }
        }

        public async Task<bool> LoadDebugBoardAsync()
        {
            var directory = new DirectoryInfo(FolderPaths.ObdenixLocalStatePath);
            bool debugFound = false;
            foreach (var file in directory.GetFiles())
            {
                // Takes the first matching debug file only, but deletes every matching file,
                // including ones that failed to load.
                if (file.Name.Equals("Debug.pbmx", StringComparison.InvariantCultureIgnoreCase) ||
                    file.Name.Equals("Debug.pbmxpackage", StringComparison.InvariantCultureIgnoreCase) ||
                    file.Name.Equals("Debug.zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!debugFound)
                    {
                        try
                        {
                            ObdenixDescription description = null;
                            using (var stream = file.OpenRead())
                            {
                                description = await AddObdenixAsync(stream);
                            }
                            await ActivateObdenixAsync(description.ID);
                            debugFound = true;
                            Log.Verbose("Loaded and activated debug package ({0})", file.Name);
                        }
                        catch (Exception dnfex)
                        {
                            Log.Error(dnfex);
                        }
                    }
                    file.Delete();
                }
            }
            return debugFound;
        }

        /// <summary>
        /// Loads the configuration information stored in the configuration file.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<XElement> LoadXmlAsync()
        {
            // A missing file or unparsable XML yields an empty Configuration element. Other read
            // failures are logged and rethrown.
            var workspaceFile = new FileInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, RuntimeConfigFileName));

            // If the configuration file does not exist, return an empty collection.
            if (!workspaceFile.Exists)
                return new XElement("Configuration");

            try
            {
                UpdateConfigurationFile(workspaceFile);

                return await Task.Run(() =>
                {
                    using (var stream = workspaceFile.OpenRead())
                    {
                        var result = XElement.Load(stream);
                        stream.Close();
                        return result;
                    }
                });
            }
            catch (System.Xml.XmlException error)
            {
                Log.Error(error);
            }
            catch (Exception error)
            {
                Log.Error(error);
                throw;
            }

            return new XElement("Configuration");
        }


        /// <summary>
        /// Migrates old ObdeNixs/ObdeNix element names to Obdenixs/Obdenix in place. Unparsable
        /// XML is left for LoadXmlAsync to report.
        /// </summary>
        private static void UpdateConfigurationFile(FileInfo configurationFile)
        {
            if (configurationFile == null)
                return;

            XElement configElement;
            using (var fs = configurationFile.OpenRead())
            {
                try
                {
                    configElement = XElement.Load(fs);
                }
                catch (System.Xml.XmlException)
                {
                    return;
                }
            }

            if (configElement.Element("ObdeNixs") != null)
            {
                foreach (XElement obdenixElement in configElement.Element("ObdeNixs").Elements("ObdeNix"))
                {

                    obdenixElement.Name = "Obdenix";

                }
                configElement.Element("ObdeNixs").Name = "Obdenixs";
                // OpenWrite does not truncate the file. A shorter rewrite can leave old bytes at
                // the end.
                using (var fs = configurationFile.OpenWrite())
                {
                    configElement.Save(fs);
                }
            }

        }

        /// <summary>
        /// Stores all of the collection's entries into the provided file.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task SaveXmlAsync()
        {
            // Create the container element in which we can store all
            // other child elements.
            var configurationData = new XElement("Configuration");

            // Change the start up visualization ID in case it is null.
            Properties.AddOrUpdate(DefaultObdenixKey, DefaultObdenix ?? Constants.DefaultVisualizationId);

            // Add the global obdenix properties to the output.
            if (Properties.Count > 0)
            {
                var propertyCollection = new XElement("Properties");
                foreach (var property in Properties)
                    propertyCollection.Add(property.ToXml());

                configurationData.Add(propertyCollection);
            }

            // Add the obdenixs to the output.
            if (Obdenixs.Count > 0)
            {
                var obdenixCollectionElement = new XElement("Obdenixs");
                foreach (var obdenix in Obdenixs)
                    obdenixCollectionElement.Add(obdenix.ToXml());

                configurationData.Add(obdenixCollectionElement);
            }

            // Save the contents to the file system.
            using (await _configFileLock.LockAsync().ConfigureAwait(false))
            {
                await Task.Run(() =>
                {
                    var configFile = new FileInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, RuntimeConfigFileName));
                    // FileMode.Create truncates the file, so every save fully replaces its
                    // contents.
                    using (var writeStream = configFile.Open(FileMode.Create, FileAccess.ReadWrite))
                        configurationData.Save(writeStream);
                });
            }
        }

        /// <summary>
        /// Synchronizes the folder that stores all downloaded files with this collection.
        /// </summary>
        public void SynchronizeFolder()
        {
            try
            {
                // delete previous created temporary folder in case resigning crashed before
                FolderHelper.DeleteTemporaryFolder();
                var folderItems = FolderHelper.GetObdenixsFolderItems();

                foreach (var folder in folderItems)
                {
                    // ValidateObdenixID throws on names that are not GUIDs. The outer catch then
                    // ends the whole scan at the first such folder.
                    if (!ValidateObdenixID(folder.Name))
                    {
                        try
                        {
                            FolderHelper.DeleteObdenixFolder(folder.Name);
                            FolderHelper.DeleteObdenixPackageFile(folder.Name);
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds a new obdenix zip archive to the configuration store.
        /// </summary>
        /// <param name="stream">The stream that holds the obdenix's contents.</param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="stream"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidManifestException">
        /// The obdenix cannot be added because the manifest is invalid.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The obdenix cannot be added because the obdenix already exists or is invalid.
        /// </exception>
        /// <exception cref="InvalidObdenixException">
        /// The obdenix cannot be added because the zip archive is not a valid or has an invalid
        /// obdenix structure.
        /// </exception>
        public async Task<ObdenixDescription> AddObdenixAsync(Stream stream)
        {
            var result = await AddObdenixExtendedAsync(stream);
            return result.Item1;
        }

        /// <summary>
        /// Adds a new obdenix zip archive to the configuration store.
        /// </summary>
        /// <param name="stream">The stream that holds the obdenix's contents.</param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="stream"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidManifestException">
        /// The obdenix cannot be added because the manifest is invalid.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The obdenix cannot be added because the obdenix already exists or is invalid.
        /// </exception>
        /// <exception cref="InvalidObdenixException">
        /// The obdenix cannot be added because the zip archive is not a valid or has an invalid
        /// obdenix structure.
        /// </exception>
        public async Task<Tuple<ObdenixDescription, bool>> AddObdenixExtendedAsync(Stream stream, Dictionary<string, string> uploadDefinedVariables = null, Dictionary<string, ObdenixEdgeMappingObjectCollection> uploadDefinedEdgeMapping = null, bool deleteDatabase = false)
        {
            string folderName = null;
            string obdeNixID = null;
            try
            {
                // Extract the downloaded archive into a temporary folder. The temporary folder can
                // then afterwards be used to read the manifest file to determine whether we should
                // replace the existing installation or not.
                string tempFolderName;
                tempFolderName = await FolderHelper.ExtractObdenixZipArchiveAsync(stream);
                // The extracted archive becomes the folder name of the downloaded obdenix for now.
                folderName = tempFolderName;

                var manifestContent = await FolderHelper.ReadObdenixManifestAsync(folderName);
                var manifest = Manifest.FromXml(manifestContent);

                // Read the manifest so that we can read the obdenix ID embedded in the manifest
                // and thus decide whether we are updating or installing a new obdenix.
                bool activate = false;

                obdeNixID = manifest.ID;
                // An existing board with this ID is replaced. Its database files are copied into
                // the new folder first unless deleteDatabase is set. The board is stopped and
                // deleted so its files can be overwritten.
                if (ValidateObdenixID(obdeNixID))
                {
                    if (!deleteDatabase)
                    {
                        // copy all database files in the obdenix folder
                        foreach (var dbFile in DatabaseHelper.GetDatabaseFiles(obdeNixID).Where((FileInfo f) => { return f.Exists; }))
                        {
                            dbFile.CopyTo(Path.Combine(FolderHelper.GetObdenixFolder(null).FullName, folderName, dbFile.Name));
                        }
                    }
                    // stop active obdenix to exclusively use program files of obdenix
                    if (await RuntimePage.Current.StopObdenixAsync(obdeNixID))
                    {
                        // A replaced board that was running is reactivated after install.
                        activate = true;
                    }
                    await DeleteObdenixAsync(obdeNixID);
                }

                // rename program files folder of the downloaded obdenix to its id
                await Task.Run(() =>
                {
                    FolderHelper.RenameObdenixFolder(folderName, obdeNixID);
                    FolderHelper.RenameObdenixPackageFile(folderName, obdeNixID);
                });

                // Create a new obdenix description from the downloaded archive and add it to the collection.
                var obdenixDescription = ObdenixDescription.FromManifest(manifest);
                obdenixDescription.UploadTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                Obdenixs.Add(obdenixDescription);

                // Change the active visualization to the one just installed in case the user hasn't
                // activated a obdenix yet (= is still using the predefined default visualization).
                if (Obdenixs.Count == 1 || String.IsNullOrEmpty(DefaultObdenix) || DefaultObdenix.Equals(Constants.DefaultVisualizationId, StringComparison.InvariantCulture))
                    activate = true;

                // add variables with set values to database before obdenix was activated
                if (uploadDefinedVariables != null && uploadDefinedVariables.Any())
                {
                    foreach (var variable in uploadDefinedVariables)
                    {
                        //  Value can have at least three different access modes. For the child-obdenixs two modes are no problem
                        //  ( Write by Child and Init SetValue)...this is the normal case. Actually it is the access used in the edges 
                        //  at designer side. If the value comes from Hub, or from another writen obdenix (not using an edge), than
                        //  there the access mode is written as two-way but there is no derivation of a child obdenix.
                        await DatabaseHelper.SaveVariableValueToDatabaseAsync(obdeNixID, variable.Key, variable.Value, DatabaseAccessibility.Read | DatabaseAccessibility.Write, false).ConfigureAwait(false);
                    }
                }

                if (uploadDefinedEdgeMapping != null && uploadDefinedEdgeMapping.Any())
                {
                    await DatabaseHelper.AddOrUpdateEdgeMappingAsync(obdeNixID, uploadDefinedEdgeMapping).ConfigureAwait(false);
                }

                // setting often used hubinfo properties to be able to compare old and new hub,connect peak
                // dont wanna always get them from hubinfo element in obdenixdescription that needs downcasting
                DatabaseHelper.WriteVisualizationProperty(obdeNixID, "HubUrl", string.Empty);
                DatabaseHelper.WriteVisualizationProperty(obdeNixID, "HubUserGroupKey", string.Empty);

                // Activate the obdenix now and start it only if it was the only visualization that was installed.
                if (activate)
                {
                    await ActivateObdenixAsync(obdeNixID);
                    await RuntimePage.Current.StartObdenixAsync(obdenixDescription);

                    // start unlicsend watchdog
                    RuntimePage.Current.StartUnlicensedCheck(obdenixDescription.License, false);
                }
                else await SaveXmlAsync();

                return new Tuple < ObdenixDescription, bool>(obdenixDescription, activate);
            }
            catch (Exception e)
            {
                Log.Error(e);
                try
                {
                    if (!string.IsNullOrWhiteSpace(folderName))
                    {
                        FolderHelper.DeleteObdenixFolder(folderName);
                        FolderHelper.DeleteObdenixPackageFile(folderName);
                    }
                }
                catch { }

                try
                {
                    if (!string.IsNullOrEmpty(obdeNixID))
                    {
                        FolderHelper.DeleteObdenixFolder(obdeNixID);
                    }
                }
                catch { }
                try
                {
                    if (!string.IsNullOrEmpty(obdeNixID))
                    {
                        FolderHelper.DeleteObdenixPackageFile(obdeNixID);
                    }
                }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Deletes the obdenix with the given obdenix unique ID from the configuration store as well as from the
        /// file system.
        /// </summary>
        /// <param name="obdeNixID">The obdenix unique ID that should be removed.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task DeleteObdenixAsync(string obdeNixID)
        {
            // Check whether the obdenix was installed on the device.
            ObdenixDescription obdeNixDescription;

            // Deactivating first resets the default to the built-in ID if this board was active,
            // before its files are deleted.
            if (ValidateObdenixID(obdeNixID, out obdeNixDescription))
            {
                await DeactivateObdenixAsync(obdeNixDescription.ID);
                FolderHelper.DeleteObdenixFolder(obdeNixID);
                FolderHelper.DeleteObdenixPackageFile(obdeNixID);
                Obdenixs.Remove(obdeNixDescription);
                await SaveXmlAsync();
            }
        }

        /// <summary>
        /// Validates the obdenix's ID and checks whether the obdenix is present on this device or not.
        /// </summary>
        /// <param name="obdeNixID">The obdenix unique ID that should be checked.</param>
        /// <returns><see langword="true"/> if the obdenix is present; <see langword="false"/> otherwise.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="obdeNixID"/> is <see langword="null" />, <see cref="string.Empty"/>, or consists only
        /// out of white space characters.
        /// </exception>
        public bool ValidateObdenixID(string obdeNixID)
        {
            ObdenixDescription dummy;
            return ValidateObdenixID(obdeNixID, out dummy);
        }

        /// <summary>
        /// Validates the obdenix's ID and checks whether the obdenix is present on this device or not.
        /// </summary>
        /// <param name="obdeNixID">The obdenix unique ID that should be checked.</param>
        /// <param name="obdeNixDescription">The obdenix description.</param>
        /// <returns><see langword="true"/> if the obdenix is present; <see langword="false"/> otherwise.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="obdeNixID"/> is <see langword="null" />, <see cref="string.Empty"/>, or consists only
        /// out of white space characters.
        /// </exception>
        public bool ValidateObdenixID(string obdeNixID, out ObdenixDescription obdeNixDescription)
        {
            Guid guid;
            // Throws for anything that is not a GUID. Presence is then checked by looking the ID
            // up in the collection.
            if (String.IsNullOrEmpty(obdeNixID) || !Guid.TryParse(obdeNixID, out guid))
                throw new InvalidOperationException("PeakBoad ID is not valid.");

            obdeNixDescription = Obdenixs[obdeNixID];
            return obdeNixDescription != null;
        }

        /// <summary>
        /// Activates the obdenix the next time a restart is triggered.
        /// </summary>
        /// <param name="obdeNixID">The obdenix unique ID that should be activated.</param>
        /// <returns>
        /// The description of the obdenix that was activated; or
        /// <see langword="null"/> if the obdenix could not be found.
        /// </returns>
        public async Task<ObdenixDescription> ActivateObdenixAsync(string obdeNixID)
        {
            // Check whether the obdenix was installed on the device.
            ObdenixDescription obdeNixDescription;
            // An unknown but valid ID leaves DefaultObdenix unchanged, yet the configuration is
            // still saved.
            if (ValidateObdenixID(obdeNixID, out obdeNixDescription))
                DefaultObdenix = obdeNixDescription.ID;

            await SaveXmlAsync();
            return obdeNixDescription; // This can be null.
        }

        /// <summary>
        /// Deactivates the obdenix the next time a restart is triggered.
        /// </summary>
        /// <param name="obdeNixID">The obdenix unique ID that should be activated.</param>
        /// <returns>
        /// The description of the obdenix that was deactivated; or
        /// <see langword="null"/> if the obdenix could not be found.
        /// </returns>
        public async Task<ObdenixDescription> DeactivateObdenixAsync(string obdeNixID)
        {
            // Check whether the obdenix was installed on the device.
            ObdenixDescription obdeNixDescription;
            // The comparison ignores case here, unlike the ordinal and invariant checks used
            // elsewhere.
            if (ValidateObdenixID(obdeNixID, out obdeNixDescription) && 
                DefaultObdenix != null && 
                DefaultObdenix.Equals(obdeNixDescription.ID, StringComparison.OrdinalIgnoreCase))
                DefaultObdenix = Constants.DefaultVisualizationId;

            await SaveXmlAsync();
            return obdeNixDescription; // This can be null.
        }

        /// <summary>
        /// Changes the value of the environment ID inside the configuration and save it persistently in the config file.
        /// </summary>
        /// <param name="id">The new environment ID value that should be placed inside the configuration.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task SetEnvironmentId(string id)
        {
            EnvironmentId = id;
            await SaveXmlAsync().ConfigureAwait(false);
        }
    }
}
