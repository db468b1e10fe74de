using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ExitPoints;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime;

/// <summary>
/// Gets folders and data representations of folders.
/// </summary>
internal static class FolderHelper
{
    /// <summary>The name of the logs folder.</summary>
    internal const string LogsFolderName = "Logs";
    /// <summary>The name of the Obdenixs folder.</summary>
    internal const string ObdenixsFolderName = "Obdenixs";
    /// <summary>The name of the Previews folder.</summary>
    internal const string PreviewsFolderName = "Previews";
    /// <summary>The name of the Resources folder.</summary>
    internal const string ResourcesFolderName = "Resources";
    /// <summary>The name of the Extensions folder.</summary>
    internal const string ExtensionsFolderName = "Extensions";
    /// <summary>The name of the Extension Definition File.</summary>
    internal const string ExtensionsDefinitionFileName = "Extensions.xml";
    /// <summary>The name of the Function Script Collection file.</summary>
    internal const string ScriptFunctionCollectionFileName = "ScriptFunctionCollection.json";

    /// <summary>
    /// Gets the directory where Obdenixs are stored. 
    /// </summary>
    /// <param name="obdenixId">If specified, the directory for this specific obdenix is returned, else to top level Obdenixs/Previews folder is returned.</param>
    /// <returns>The directory info.</returns>
    public static DirectoryInfo GetObdenixFolder(string obdenixId = null)
    {
        DirectoryInfo path;
        // In preview mode packages are looked up under Previews instead of Obdenixs.
        if (App.Preview)
        {
            path = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, PreviewsFolderName));
        }
        else
        {
            path = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName));
        }


        return string.IsNullOrEmpty(obdenixId) 
            ? path 
            : new DirectoryInfo(Path.Combine(path.FullName, obdenixId));
    }


    /// <summary>
    /// Extracts a Obdenix zip archive.
    /// </summary>
    /// <param name="stream">The stream with the archive.</param>
    /// <returns>The name of the saved file.</returns>
    public static Task<string> ExtractObdenixZipArchiveAsync(Stream stream)
    {
        return ExtractObdenixZipArchiveAsync(stream, Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Extract a Obdenix zip archive.
    /// </summary>
    /// <param name="stream">The stream with the archive.</param>
    /// <param name="name">The name for the Obdenix folder.</param>
    /// <returns>The name of the saved file.</returns>
    public static async Task<string> ExtractObdenixZipArchiveAsync(Stream stream, string name)
    {
        stream.ThrowIfNull("stream");
        name.ThrowIfNullOrWhiteSpace("name");


        // Extraction always targets the Obdenixs folder, even in preview mode.
        var directory = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName));

        if (!directory.Exists)
        {
            directory.Create();
        }

        var visualizationFolder = new DirectoryInfo(Path.Combine(directory.FullName, name));
        // A trailing separator is added so the prefix check below cannot accept a sibling folder
        // whose name begins with the same text.
        var visualizationFolderPath = Path.GetFullPath(visualizationFolder.FullName);
        if (!visualizationFolderPath.EndsWith(Path.DirectorySeparatorChar))
        {
            visualizationFolderPath += Path.DirectorySeparatorChar;
        }


        var manifestFile = new FileInfo(Path.Combine(directory.FullName, name + ".pbmx"));
        // Create truncates an existing file, so a new package fully replaces any old one.
        using (var fs = manifestFile.Open(FileMode.Create))
        {
            await stream.CopyToAsync(fs);
        }

        // The stream was read to its end by the copy above, so it must be rewound and be seekable
        // for the archive to be read.
        stream.Position = 0;
        using (var archive = new ZipArchive(stream))
        {
            foreach (var entry in archive.Entries)
            {
                var fixedPath = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                var fullPath = Path.GetFullPath(Path.Combine(visualizationFolder.FullName, fixedPath));

                // Entries whose resolved path lies outside the target folder, such as ones
                // containing "..", abort the whole extraction.
                if (!fullPath.StartsWith(visualizationFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException($"The archive entry '{entry.FullName}' is outside of the target folder.");
                }

                // An entry with an empty Name is a directory entry and only creates the folder.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(OpcUaHelper.MakeLongPathAware(fullPath));
                    continue;
                }

                var directoryName = Path.GetDirectoryName(fullPath);

                if (!string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(OpcUaHelper.MakeLongPathAware(directoryName));
                }

                // Existing files are overwritten, so extracting again over a folder replaces
                // matching files.
                entry.ExtractToFile(OpcUaHelper.MakeLongPathAware(fullPath), true);
            }
        }

        return name;
    }

    /// <summary>
    /// Gets all folders that contain Obdenixs.
    /// </summary>
    /// <returns>An array of directory info objects.</returns>
    public static DirectoryInfo[] GetObdenixsFolderItems()
    {
        var directory = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName));
        if (!directory.Exists)
        {
            return Array.Empty<DirectoryInfo>();
        }

        return directory.GetDirectories();
    }


    /// <summary>
    /// Deletes the container where all the Obdenix are extracted that are loaded from remote server.
    /// </summary>
    public static void DeleteTemporaryFolder()
    {
        var tempFolder = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, "Temp"));
        if (tempFolder.Exists)
        {
            // Delete with recursion removes the Temp folder together with its contents.
            tempFolder.Delete(true);
        }
    }


    /// <summary>
    /// Deletes the folder of a Obdenix.
    /// </summary>
    /// <param name="name">The name of the Obdenix.</param>
    public static void DeleteObdenixFolder(string name)
    {
        name.ThrowIfNullOrWhiteSpace("name");
        var file = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName, 
            "{0}".ReplaceWith(name)));
        try
        {
            file.Delete(true);
        }
        catch (Exception ex)
        {
            // The retry applies only to access and load errors; every other exception is rethrown,
            // as is any error from the retry itself.
            if (ex is UnauthorizedAccessException || ex is FileLoadException)
            {
                file.Delete(true);
            }
            else
            {
                throw;
            }
        }
    }


    /// <summary>
    /// Deletes the pbmx file of a Obdenix.
    /// </summary>
    /// <param name="name">The name of the Obdenix.</param>
    public static void DeleteObdenixPackageFile(string name)
    {
        name.ThrowIfNullOrWhiteSpace("name");
        // The package file sits beside the Obdenix folders, named after the Obdenix with the
        // ".pbmx" extension.
        var file = new FileInfo(Path.Combine(GetObdenixFolder().FullName, name + ".pbmx"));
        try
        {
            if (file.Exists)
            {
                file.Delete();
            }
        }
        catch (Exception ex)
        {
            if (ex is UnauthorizedAccessException || ex is FileLoadException)
            {
                file.Delete();
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Renames the folder of a Obdenix.
    /// </summary>
    /// <param name="name">The name of the Obdenix.</param>
    /// <param name="desiredName">The new name of the Obdenix.</param>
    public static void RenameObdenixFolder(string name, string desiredName)
    {
        name.ThrowIfNullOrWhiteSpace("name");
        desiredName.ThrowIfNullOrWhiteSpace("desiredName");
        var folder = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName, 
            "{0}".ReplaceWith(name)));
        var desiredFolder = Path.Combine(FolderPaths.ObdenixLocalStatePath, ObdenixsFolderName,
            "{0}".ReplaceWith(desiredName));
        // An existing target folder is deleted first so the move cannot fail because the
        // destination exists.
        if (Directory.Exists(desiredFolder))                              
        {
            Directory.Delete(desiredFolder, true);
        }

        folder.MoveTo(desiredFolder);
    }

    /// <summary>
    /// Renames the pbmx-file of a Obdenix.
    /// </summary>
    /// <param name="name">The name of the Obdenix.</param>
    /// <param name="desiredName">The new name of the Obdenix.</param>
    public static void RenameObdenixPackageFile(string name, string desiredName)
    {
        name.ThrowIfNullOrWhiteSpace("name");
        desiredName.ThrowIfNullOrWhiteSpace("desiredName");
        var folder = GetObdenixFolder();
        if (!folder.Exists)
        {
            folder.Create();
        }

        var file = new FileInfo(Path.Combine(folder.FullName, name + ".pbmx"));
        var desiredFile = Path.Combine(folder.FullName, desiredName + ".pbmx");
        // Any existing package under the new name is replaced.
        if (File.Exists(desiredFile))
        {
            File.Delete(desiredFile);
        }

        file.MoveTo(desiredFile);
    }

    /// <summary>
    /// Reads a Obdenix manifest file.
    /// </summary>
    /// <param name="name">The name of the Obdenix.</param>
    /// <returns>The manifest file content.</returns>
    public static async Task<string> ReadObdenixManifestAsync(string name)
    {
        name.ThrowIfNullOrWhiteSpace("name");
        var fullName = Path.Combine(GetObdenixFolder().FullName, name, "Manifest.xml");
        var file = new FileInfo(fullName);
        string result = null;
        if (file.Exists)
        {
            using (var fs = file.OpenRead())
            {
                using (var sr = new StreamReader(fs))
                {

                    result = await sr.ReadToEndAsync().ConfigureAwait(false);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads a Obdenix definition file.
    /// </summary>
    /// <param name="obdenixDescription">The obdenix description.</param>
    /// <returns>The Obdenix.</returns>
    public static async Task<ObdenixDef> ReadObdenixDefinitionAsync(ObdenixDescription obdenixDescription)
    {
        obdenixDescription.ThrowIfNull("obdenixDescription");
        // The parse result is ignored; when the designer version cannot be parsed, version keeps
        // whatever value TryParse leaves in it.
        _ = ProductVersion.TryParse(obdenixDescription.CreatedDesignerVersion, out var version);

        var obdenixFolder = GetObdenixFolder().FullName;
        var definitionFilePath = Path.Combine(obdenixFolder, obdenixDescription.ID, obdenixDescription.Definition);
        var connectionsPath = Path.Combine(obdenixFolder, obdenixDescription.ID, "Connections.pbcx");
        var functionScriptsPath = Path.Combine(obdenixFolder, obdenixDescription.ID, ResourcesFolderName,
            ScriptFunctionCollectionFileName);
        var file = new FileInfo(definitionFilePath);
        // A missing definition file yields null instead of throwing.
        if (!file.Exists)
        {
            return null;
        }

        using var definitionFs = file.OpenRead();
        using var definitionSr = new StreamReader(definitionFs);
        var obdenixDefinitionContent = await definitionSr.ReadToEndAsync().ConfigureAwait(true);

        Newtonsoft.Json.Linq.JObject connectionsObject;

        // A missing or unreadable connections file is logged and replaced by an empty object, so
        // loading continues without connections.
        try
        {
            using var connectionsFs = File.OpenRead(connectionsPath);
            using var connectionsSr = new StreamReader(connectionsFs);
            connectionsObject = Newtonsoft.Json.Linq.JObject.Parse(connectionsSr.ReadToEnd());
        }
        catch (FileNotFoundException ex)
        {
            Log.Error("Could not find connections file", ex);
            connectionsObject = new Newtonsoft.Json.Linq.JObject();
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Error("Could not access connection file. Insufficient permissions.", ex);
            connectionsObject = new Newtonsoft.Json.Linq.JObject();
        }
        catch (Exception ex)
        {
            Log.Error("Could not read connections file and recreated it. If this causes issues reupload the project from your Designer.", ex);
            connectionsObject = new Newtonsoft.Json.Linq.JObject();
        }


        // The exit point may rewrite the raw definition text before it is parsed, using the
        // connections and designer version.
        obdenixDefinitionContent =
            await PackageLoadingExitPoints.BeforeDeserializingObdenixAsync(obdenixDefinitionContent, connectionsObject, version)
                .ConfigureAwait(true);
        
        var obdeNix = ObdenixDef.FromXml(obdenixDefinitionContent);

        if (obdeNix is not null)
        {
            FunctionScriptCollection functionScriptCollection = null;

            // Without a script file, or with an empty one, the definition gets an empty collection
            // instead of null.
            if (File.Exists(functionScriptsPath))
            {
                using (var functionScriptFs = File.OpenRead(functionScriptsPath))
                {
                    using var functionScriptSr = new StreamReader(functionScriptFs);
                    var functionScriptCollectionContent = await functionScriptSr.ReadToEndAsync().ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(functionScriptCollectionContent))
                    {
                        functionScriptCollection = JsonHelper.DeserializeObject<FunctionScriptCollection>(functionScriptCollectionContent);
                    }
                }
            }

            functionScriptCollection ??= new FunctionScriptCollection();
            obdeNix.FunctionScriptCollection = functionScriptCollection;
        }

        // Called even when parsing returned null, so the exit point has to cope with a null
        // definition.
        return PackageLoadingExitPoints.AfterDeserializingObdenix(obdeNix, connectionsObject, version);
    }

    /// <summary>
    /// Reads a Obdenix script source files.
    /// </summary>
    /// <param name="obdenixId">The id of the Obdenix.</param>
    /// <returns>The file content as string.</returns>
    public static async Task<IEnumerable<Tuple<string, string>>> ReadObdenixScriptSourcesAsync(string obdenixId)
    {
        obdenixId.ThrowIfNullOrWhiteSpace("obdenixId");
        var resourceDir = new DirectoryInfo(Path.Combine(FolderHelper.GetObdenixFolder(obdenixId).FullName, ResourcesFolderName));
        if (!resourceDir.Exists)
        {
            return Array.Empty<Tuple<string, string>>();
        }

        var scripts = new List<Tuple<string, string>>();
        var files = new List<FileInfo>();

        // Subfolders are scanned recursively; only ".lua" files are kept, matched without regard
        // to case.
        AddFiles(resourceDir, files);

        foreach (var file in files)
        {
            if (file.Extension.Equals(".lua", StringComparison.OrdinalIgnoreCase))
            {
                using (var fs = file.OpenRead())
                {
                    using (var sr = new StreamReader(fs))
                    {
                        var content = await sr.ReadToEndAsync().ConfigureAwait(false);
                        // Only the file name is stored, so scripts with the same name in different
                        // subfolders appear as separate entries with identical names.
                        scripts.Add(new Tuple<string, string>(file.Name, content));
                    }
                }
            }
        }

        return scripts;
    }

    /// <summary>
    /// Gets the path to the extension definition file.
    /// </summary>
    /// <param name="obdenixId">The Obdenix id.</param>
    /// <returns>The path of the extension definition file (null if the file does not exist).</returns>
    public static string GetObdenixExtensionDefinitionPath(string obdenixId)
    {
        obdenixId.ThrowIfNullOrWhiteSpace("obdenixId");
        var extensionDefinition = new FileInfo(Path.Combine(GetObdenixFolder(obdenixId).FullName,
            ExtensionsFolderName,
            ExtensionsDefinitionFileName));
        if (!extensionDefinition.Exists)
        {
            return null;
        }

        // Returns the folder that holds the definition file, not the path of the file itself.
        return extensionDefinition.DirectoryName;
    }

    /// <summary>
    /// Deletes old log files so that at most the given number of logs is kept.
    /// </summary>
    public static void CleanupLogsFolder(int maxLogCount)
    {
        var directory = new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, LogsFolderName));
        if (!directory.Exists)
        {
            Log.Verbose("Logs directory could not be found under '" + directory.FullName + "'.");
            return;
        }

        // Sorted by log number, so the first entry is always the oldest log.
        var logs = new SortedDictionary<int, string>();


        foreach (var file in directory.GetFiles())
        {
            var name = file.Name;
            var tokens = name.Split('.');
            var firstToken = tokens[0];

            // The first four characters of the name are skipped, so "Log-12.log" yields 12; a name
            // whose first token is shorter than four characters throws here.
            if (int.TryParse(firstToken.Substring(4), out var number))
            {
                if (!logs.ContainsKey(number))
                {
                    logs.Add(number, file.Name);
                }
            }
            else
            {
                // Any file whose number cannot be parsed is deleted.
                file.Delete();
            }
        }

        // With 25 numbered logs and maxLogCount 20, the five lowest-numbered logs are removed.
        var excessLogCount = logs.Count - maxLogCount;
        for (var i = 0; i < excessLogCount; i++)
        {
            try
            {
                string name = logs.First().Value;
                var file = directory.GetFiles().FirstOrDefault(f => f.Name.Equals(name));
                if (file != null)
                {
                    file.Delete();
                    logs.Remove(logs.First().Key);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        // Once any number exceeds 10000 the logs are renumbered down; with maxLogCount 20, log
        // 10005 becomes Log-25.log, and logs at or below 9980 are deleted.
        if (logs.Any(l => l.Key > 10000))
        {
            foreach (var pair in logs)
            {
                var name = pair.Value;
                var file = directory.GetFiles().FirstOrDefault(f => f.Name.Equals(name));
                if (file != null)
                {
                    if (pair.Key + maxLogCount - 10000 > 0)
                    {
                        file.MoveTo(Path.Combine(directory.FullName, $"Log-{pair.Key + maxLogCount - 10000}.log"));
                    }
                    else
                    {
                        try
                        {
                            var fileToDelete = directory.GetFiles().FirstOrDefault(f => f.Name.Equals(name));
                            if (fileToDelete != null)
                            {
                                fileToDelete.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cleanup the local application cache. If firstly deletes the whole caches folder and then creates it.
    /// 
    /// IMPORTANT: Cleanup cannot be performed when the designer or the viewer are open as the folder is 
    /// shared. The runtime is an exception and is not accounted for in the detection because it is only launched 
    /// by the viewer.
    /// </summary>
    public static void CleanupLocalCacheFolder()
    {
        try
        {
            // The current process is counted too, so a total of 1 means no other runtime or
            // designer instance shares the cache.
            var processCounts = new[]{"Obdenix.Runtime.Wpf", "Obdenix.Designer"}.Sum(name => System.Diagnostics.Process.GetProcessesByName(name).Length);

            var directory = new DirectoryInfo(FolderPaths.ObdenixLocalCachePath);
            if (processCounts == 1 && directory.Exists)
            {
                // The cache is cleared only when no other instance is running; it is created in
                // every case afterwards.
                directory.Delete(true);
            }

            directory.Create();
        }
        catch (Exception e)
        {
            // Failures are logged and never propagated to the caller.
            Log.Error(e, "Unable to cleanup the local application cache.");
        }
    }

    /// <summary>
    /// Adds recursively the content of a folder to a list.
    /// </summary>
    /// <param name="folder">The folder to read.</param>
    /// <param name="files">The result list.</param>
    private static void AddFiles(DirectoryInfo folder, IList<FileInfo> files)
    {
        foreach (var file in folder.GetFiles())
        {
            files.Add(file);
        }

        foreach (var subFolder in folder.GetDirectories())
        {
            AddFiles(subFolder, files);
        }
    }
}
