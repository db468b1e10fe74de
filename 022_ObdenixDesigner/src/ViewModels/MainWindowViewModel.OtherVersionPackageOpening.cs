/*
 * Loads a zipped designer package into the main window: extract it to a temporary folder, read its
 * manifest, resolve and, if needed, decrypt its connections, then deserialize the package JSON and
 * make it the active solution. Work that touches the disk runs off the UI thread through Task.Run
 * or TaskRunnerScope steps, while dialogs and message boxes run on the caller's thread.
 * Version-dependent rewrites of the connections and package JSON are done by
 * PackageLoadingExitPoints hooks, keyed on the designer version recorded in the manifest. Warnings
 * and notes collected in LoadingSummary.Current during loading are shown in one dialog at the end.
 * Most hard failures fall back to CreateNewPackage and return false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ExitPoints;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration;
using Obdenix.Designer.Views.Misc;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer.ViewModels
{
    internal partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Opens a package.
        /// </summary>
        /// <param name="packageZipFilePath">Path of the package to open (ZIP) and null if there is no file.</param>   
        /// <param name="isLoadedWithSplashScreen">Whether the splash screen was displayed.</param>
        /// <param name="testPackage">Package for plausibility check is opened without resources, connections and other additional elements.</param>
        /// <returns><c>true</c> if the package has been successfully loaded.</returns>
        public async Task<bool> OpenPackageAsync(string packageZipFilePath, string id, bool isLoadedWithSplashScreen = false, bool testPackage = false, string obdenixHubPath = null)
        {
            // Stays empty unless extraction succeeds; every later path is built from this folder.
            var tempPackageFolderPath = string.Empty;
            var isExtracted = false;

            if (isLoadedWithSplashScreen)
            {
                // Each splash message is only added when the caller says the splash screen is
                // showing, and the null-conditional skips it if no splash screen exists.
                App.SplashScreen?.AddMessage(ResourcesHelper.GetValue("MainWindowViewModel_ExtractingFile"));
            }

            // Extraction runs on the thread pool and any exception is swallowed, so isExtracted is
            // the only signal of success.
            await Task.Run(() =>
            {
                // Open a Obdenix package file.
                try
                {
                    tempPackageFolderPath = DesignerHelper.TempExtractPackageZipFile(packageZipFilePath);

                    isExtracted = true;
                }
                catch
                {
                    // continue..
                }
            });

            // A test package (testPackage true) gets no error dialog, but the window is still
            // reset to an empty package.
            if (!isExtracted)
            {
                if (!testPackage)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_UnableToExtractSelectedObdenixPackageFile") + "\n\n" + (packageZipFilePath ?? string.Empty));
                }

                // Create a new and empty package.
                CreateNewPackage();
                
                // Returning false tells the caller that the file was not opened.
                return false;
            }

            // Read the manifest.
            var manifestFilePath = Path.Combine(tempPackageFolderPath, "Manifest.xml");
            PackageManifest manifest = null;

            // A package without Manifest.xml is treated as invalid: an error is shown and an empty
            // package replaces it.
            if (!File.Exists(manifestFilePath))
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_ManifestFileIsNotDefinedInVisualization_0_1_", "\n\n", packageZipFilePath ?? string.Empty));
                CreateNewPackage();
                return false;
            }

            if (isLoadedWithSplashScreen)
            {
                App.SplashScreen?.AddMessage(ResourcesHelper.GetValue("MainWindowViewModel_ReadingManifest"));
            }

            try
            {
                // Any exception from reading the manifest is caught below; in that case this
                // method returns false without calling CreateNewPackage.
                await Task.Run(() => manifest = PackageManifest.Read(manifestFilePath));
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_UnableToReadAndProcessManifestFileInVisualization_0_", packageZipFilePath ?? string.Empty));
                return false;
            }

            string json = null;
            // Both files sit at the root of the extracted folder; their existence is checked only
            // where they are read.
            var packageFilePath = Path.Combine(tempPackageFolderPath, "Obdenix.json");
            var connectionsFilePath = Path.Combine(tempPackageFolderPath, "Connections.pbcx");

            // Assigned before connections and package content are read, so it keeps the new value
            // even when a later step returns false.
            ObdenixHubFilePath = obdenixHubPath;

            // An unparsable or missing version becomes null; below, null skips the newer-version
            // warning and counts as older than every migration threshold, so all migrations run.
            if (!ProductVersion.TryParse(manifest.CreatedDesignerVersion, out var manifestVersion))
            {
                manifestVersion = null;
            }

            ConnectionInfoCollection connections = null;
            var connectionsJson = string.Empty;

            if (isLoadedWithSplashScreen)
            {
                App.SplashScreen?.AddMessage(ResourcesHelper.GetValue("MainWindowViewModel_ReadingConnections"));
            }

            // Connections come first from the shared store for manifest.Key; the compressed
            // Connections.pbcx inside the package is read only when that lookup throws. If both
            // fail, connectionsJson stays the empty string.
            await Task.Run(() =>
            {
                // Read the connections from the \Shared folder (connections that are shared across multiple packages)
                // or from the package itself.

                try
                {
                    connectionsJson = ConnectionReferencedPackages.GetConnectionInfoAsJson(manifest.Key);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"Failed to getting the connections info for key {manifest.Key}", ex);

                    try
                    {
                        if (File.Exists(connectionsFilePath))
                        {
                            // The file holds compressed text, so it is decompressed before being
                            // treated as JSON.
                            connectionsJson = DesignerHelper.DecompressString(File.ReadAllText(connectionsFilePath));                           
                        }
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.Error($"Failed to decompress the connections file {connectionsFilePath}", ex2);
                        // continue..
                    }
                }
            });

            // The hook can rewrite the raw connections JSON for the manifest's version before any
            // decryption or deserialization uses it.
            connectionsJson = PackageLoadingExitPoints.BeforeDecryptingConnections(connectionsJson, manifestVersion);

            // A non-empty HashedKey marks an encrypted package, which needs the access-code dialog
            // before its connections can be used.
            if (!string.IsNullOrEmpty(manifest?.HashedKey))
            {
                // Encrypted Package: Enter the access code

                var decryptConnectionsOk = false;

                var decryptPackageDialog = new DecryptPackageDialog(manifest)
                {
                    Owner = MainWindow.Current
                };

                // The dialog gets the still-encrypted connections and, when confirmed, exposes the
                // decrypted set through the same property.
                decryptPackageDialog.Connections = JsonHelper.DeserializeConnections(connectionsJson);

                if (decryptPackageDialog.ShowDialog() != true)
                {
                    decryptConnectionsOk = false;
                }
                else
                {
                    connections = decryptPackageDialog.Connections;
                    decryptConnectionsOk = true;
                }

                // Cancelling the dialog returns false straight away; no empty package is created
                // and no loading summary exists yet.
                if (!decryptConnectionsOk)
                {
                    return false;
                }
            }
            else
            {
                // Without connection JSON, connections stays null; the null case is handled when
                // parsedJsonConnections is built.
                if (!string.IsNullOrEmpty(connectionsJson))
                {
                    // Extract the connections.
                    connections = JsonHelper.DeserializeConnections(connectionsJson);
                }
            }

            // Set before the try so the finally block below always finds it, shows any collected
            // messages and clears it.
            LoadingSummary.Current = new LoadingSummary();

            try
            {
                // Warns only when the package is strictly newer than the running designer; equal
                // or older versions, and a null version, pass silently.
                if (manifestVersion != null &&
                    Core.Versioning.CurrentVersion.Version < manifestVersion)
                {
                    LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("MainWindowViewModel_TheVisualizationWasCreatedInANewerDesignerVersionPleaseUpdateToVersion_0_OrGreater", manifestVersion.ToString()));
                }

                // The scope is disposed when the try block ends, before the finally block opens
                // the loading summary dialog.
                await using var taskRunnerScope = await TaskRunnerScope.CreateAsync(MainWindow.Current, isLoadedWithSplashScreen, ResourcesHelper.GetValue("_General_OpeningVisualization_"));

                // Runs after decryption, so the hook sees the plain connections together with the
                // package key and extracted folder.
                PackageLoadingExitPoints.AfterDecryptingConnections(connections, manifest.Key, tempPackageFolderPath, manifestVersion);

                // If Obdenix.json does not exist, json stays null here; the missing file is only
                // reported after the connection processing below.
                var taskRunnerResult = await taskRunnerScope.RunStepAsync(
                    ResourcesHelper.GetValue("MainWindowViewModel_DecryptingAndValidating"), async () =>
                    {
                        // Read the package definition.
                        if (File.Exists(packageFilePath))
                        {
                            json = await File.ReadAllTextAsync(packageFilePath);
                        }
                    });

                // The boolean from Handle is ignored for this step; the later steps use it.
                taskRunnerResult.Handle();

                try
                {
                    // A null connection set becomes an empty JObject so the hooks below always get
                    // an object they can work on.
                    JObject parsedJsonConnections = connections != null 
                        ? JObject.Parse(JsonHelper.SerializeConnections(connections))
                        : new JObject();

                    json = PackageLoadingExitPoints.BeforeDeserializingPackageJson(json, manifestVersion, parsedJsonConnections);

                    // Hooks get both the package JSON and parsedJsonConnections; the returned
                    // string replaces json for the later steps.
                    json = PackageLoadingExitPoints.ExtractConnectionsFromVisualizationData(json, parsedJsonConnections, tempPackageFolderPath, manifestVersion);

                    // Worked case: a manifest version of 2.9 is below 2.10 and below 2.16, so both
                    // migrations run; 2.12 runs only the S7 one; 2.16 or later runs neither.
                    if (manifestVersion == null || manifestVersion < new ProductVersion(2,10,0,0,0))
                    {
                        // Packages older than 2.10 need their OPC UA certificate folder updated.
                        PackageLoadingExitPoints.UpdateOpcUaCertificateFolder(tempPackageFolderPath);
                    }

                    if (manifestVersion == null || manifestVersion < new ProductVersion(2, 16, 0, 0, 0))
                    {
                        // Packages older than 2.16 need their Siemens S7 connections extracted.
                        json = PackageLoadingExitPoints.ExtractSiemensS7Connection(json, parsedJsonConnections);
                    }

                    // Re-reading parsedJsonConnections carries any changes the hooks above made to
                    // it into the connections used for the package.
                    connections = JsonHelper.DeserializeConnections(parsedJsonConnections.ToString());

                    // Warn about connection types that are no longer supported.
                    var connectionObjects = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(connectionsJson) ?? new Dictionary<string, JObject>();
                    // Fully qualified type names as stored in each connection's ElementTypeName;
                    // HashSet gives an exact, case-sensitive match.
                    var obsoleteConnectionTypes = new HashSet<string>
                    {
                        "Obdenix.Designer.ConnectionManager.SharePointResourceConnectionInfo",
                        "Obdenix.Designer.ConnectionManager.OneDriveResourceConnectionInfo",
                        "Obdenix.Designer.ConnectionManager.MicrosoftCalendarConnectionInfo"
                    };
                    var obsoleteConnectionNames = new List<string>();

                    foreach (var connectionObject in connectionObjects)
                    {
                        // A connection is listed only if it has both an ElementTypeName in the set
                        // and a Name; entries missing either are skipped silently.
                        if (connectionObject.Value != null
                            && connectionObject.Value.TryGetValue("ElementTypeName", out var typeToken)
                            && obsoleteConnectionTypes.Contains(typeToken.ToString())
                            && connectionObject.Value.TryGetValue("Name", out var nameToken))
                        {
                            obsoleteConnectionNames.Add(nameToken.ToString());
                        }
                    }

                    // All obsolete connections are joined into one warning, one name per line,
                    // between the two localized sentences.
                    if (obsoleteConnectionNames.Any())
                    {
                        var warning = new StringBuilder();
                        warning.AppendLine(ResourcesHelper.GetValue("MainWindowViewModel_TheProjectIsUsingTheseObsoleteConnections"));
                        warning.AppendLine();
                        warning.AppendLine(string.Join(Environment.NewLine, obsoleteConnectionNames));
                        warning.AppendLine();
                        warning.AppendLine(ResourcesHelper.GetValue("MainWindowViewModel_PleaseMigrateToTheNewOffice365Connection"));
                        LoadingSummary.Current.AddWarning(warning.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the connection processing or the obsolete check is shown, but
                    // loading continues with whatever connections were set.
                    MessageBoxHelper.ShowError(MainWindow.Current, ex);
                }

                // PackageFolderPath holds the ZIP path, not a folder; it is set again in the final
                // step.
                PackageFolderPath = packageZipFilePath;
                // Called while TempPackageFolderPath still has its earlier value, since the
                // property only takes this load's folder further down.
                DeleteCurrentTempPackageFolder();

                // The package JSON is required, unlike the function-script collection and the
                // definition file below, so its absence aborts to an empty package.
                if (!File.Exists(packageFilePath))
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_VisualizationHasNotBeenCreatedWithTheObdenixDesigner_0_1_", "\n\n", packageZipFilePath ?? string.Empty));
                    CreateNewPackage();
                    return false;
                }

                var functionScriptInfoCollectionFilePath = Path.Combine(tempPackageFolderPath, "Resources", "ScriptFunctionCollection.json");
                FunctionScriptInfoCollection functionScriptInfoCollection = null;

                // Load the JSON collection of the function scripts
                if (File.Exists(functionScriptInfoCollectionFilePath))
                {
                    // The script-function collection is optional; when the file is missing an
                    // empty collection is used instead.
                    functionScriptInfoCollection = JsonHelper.DeserializeObject<FunctionScriptInfoCollection>(File.ReadAllText(functionScriptInfoCollectionFilePath));
                }

                functionScriptInfoCollection ??= new FunctionScriptInfoCollection();

                var packageLoadedAndDeserialized = false;

                // Read the JSON package.
                SolutionDefinition package = null;

                try
                {
                    // The inner handlers only report JSON and unsupported-element failures; after
                    // them package is still null, so the assignment that follows throws and the
                    // outer handler reports it, leaving packageLoadedAndDeserialized false.
                    try
                    {
                        package = JsonHelper.DeserializePackage(json);
                    }
                    catch (JsonException ex)
                    {
                        // Pulls the CreatedDesignerVersion value straight out of the raw text,
                        // because the JSON could not be deserialized into an object.
                        var versionAttributeRegex = Regex.Match(json, @"""CreatedDesignerVersion"": ""(.*?)"",");

                        // Groups[1] yields an empty value when nothing matched, so the version
                        // message is shown only when a version was found, parses, and differs from
                        // the running designer's version.
                        if (versionAttributeRegex.Groups[1]?.Value is { } manifestVersionInpackage
                            && !string.IsNullOrEmpty(manifestVersionInpackage)
                            && ProductVersion.TryParse(manifestVersionInpackage, out var parsedDesignerVersion)
                            && !parsedDesignerVersion.Equals(Core.Versioning.CurrentVersion.Version))
                        {
                            MessageBoxHelper.ShowError(MainWindow.Current,
                                string.Format(CultureInfo.InvariantCulture,
                                ResourcesHelper.GetValue("MainWindowViewModel_TheFileWasCreatedWithANewerVersionOfTheObdenixDesigner_1_A",
                                    Core.Versioning.CurrentVersion.Version, parsedDesignerVersion)), ex);
                        }
                        else
                        {
                            var errorMessage = ResourcesHelper.GetValue("MainWindowViewModel_Couldn_tOpenThePackage_");

                            // JsonSerializationException.Path names the JSON location that failed,
                            // which is added to the message together with any inner exception
                            // text.
                            if (ex is JsonSerializationException jsonEx && !string.IsNullOrEmpty(jsonEx.Path))
                            {
                                errorMessage += $"\n\nJSON Path: {jsonEx.Path}";
                            }

                            if (ex.InnerException != null)
                            {
                                errorMessage += $"\n\nDetails: {ex.InnerException.Message}";
                            }

                            LogHelper.Error("Package deserialization failed", ex);
                            MessageBoxHelper.ShowError(MainWindow.Current, errorMessage, ex);
                        }

                        // Try to continue..
                    }
                    catch (DataElementNotSupportedException ex)
                    {
                        LogHelper.Error("Unsupported data element during package loading", ex);
                        MessageBoxHelper.ShowError(MainWindow.Current, ex.Message);
                    }

                    package.Manifest = manifest;
                    package.Connections = connections;
                    // CleanConnections gets the package only after Manifest and Connections are
                    // set on it.
                    PackageLoadingExitPoints.CleanConnections(package, tempPackageFolderPath);
                    package.FunctionScripts = functionScriptInfoCollection;

                    packageLoadedAndDeserialized = true;

                    // Entries collected in PackageLoadingExitPoints.Changes are reported once as
                    // an info line, then cleared so the next load starts with an empty list.
                    if (PackageLoadingExitPoints.Changes.Count > 0)
                    {
                        LoadingSummary.Current.AddInfo(
                            ResourcesHelper.GetValue("MainWindowViewModel_ItemsThatAreNoLongerSupportedHaveBeenDeleted_TheFollowingIte",
                                string.Join(", ", PackageLoadingExitPoints.Changes)));

                        PackageLoadingExitPoints.Changes.Clear();
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_UnableToReadAndProcessPackageModelFileInVisualization_0_", packageZipFilePath ?? string.Empty), ex);
                }

                // The flag turns true only after the package, its manifest, connections and
                // scripts are all set, so any failure above ends here.
                if (!packageLoadedAndDeserialized)
                {
                    // The loading process was not possible, create a new package.
                    CreateNewPackage();
                    return false;
                }

                // A missing definition file named by the manifest is only a warning; loading goes
                // on.
                if (!File.Exists(Path.Combine(tempPackageFolderPath, manifest.Definition)))
                {
                    LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("MainWindowViewModel_DefinitionFileIsNotDefinedInVisualization_0_1_", "\n\n", packageZipFilePath ?? string.Empty));
                }

                var tempPackageResourcesFolderPath = Path.Combine(tempPackageFolderPath, "Resources");

                taskRunnerResult = await taskRunnerScope.RunStepAsync(
                    ResourcesHelper.GetValue("MainWindowViewModel_UpdateScriptFunctions"), () =>
                    {
                        // Update script function collection.
                        PackageFunctionHelper.Update(package);
                    });

                // As with the first step, the boolean from Handle is ignored here.
                taskRunnerResult.Handle();

                // Filled inside the step below and read after it, so resources gathered before a
                // failure in the step are still reported.
                List<ResourceInfo> resourcesToRemove = new();

                taskRunnerResult = await taskRunnerScope.RunStepAsync(ResourcesHelper.GetValue("MainWindowViewModel_LoadingResources"), () =>
                {
                    // Get all resource files.
                    var resourcesToLoad = DesignerHelper.GetResourceFiles(package, tempPackageResourcesFolderPath);
                
                    // A null result from GetResourceFiles is treated as no resources.
                    foreach (var res in resourcesToLoad ?? Enumerable.Empty<ResourceInfo>())
                    {
                        // clean all resources that are not loaded.
                        if (!res.Exists)
                        {
                            resourcesToRemove.Add(res);
                        }
                    }
                });

                // A failed resource step shows an error but does not stop loading; the
                // missing-file warnings below still run.
                if (!taskRunnerResult.Handle())
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_UnableToReadResourcesInObdenixPackage") + "\n\n" + (packageZipFilePath ?? string.Empty));
                }

                foreach (var resPath in resourcesToRemove)
                {
                    // Each resource whose file was not found gets its own warning showing its
                    // Path.
                    LoadingSummary.Current.AddWarning(string.Format(ResourcesHelper.GetValue("MainWindowViewModel_ResourcesFileNotFoundInVisualization_"), resPath.Path));
                }

                // From here on the view model points at the new temporary folder and its Resources
                // subfolder.
                TempPackageFolderPath = tempPackageFolderPath;
                TempPackageResourcesFolderPath = tempPackageResourcesFolderPath;

                taskRunnerResult = await taskRunnerScope.RunStepAsync(ResourcesHelper.GetValue("_General_OpeningVisualization_"), () =>
                {
                    // load package properties.
                    PackageFolderPath = packageZipFilePath;
                    // Loads the debug context, refreshes all functions and publishes the package
                    // as the current solution before default values are initialised from it.
                    appDebugContext.Load(package);
                    AppFunctionContext.GetContext().UpdateAllFunctions();
                    AppFunctionContext.GetContext().Solution = package;
                    SceneElementDefaultValueHelper.Init(package);

                    // Set old cultures, but only once per session
                    if (OldCultureDefault == null)
                    {
                        OldCultureDefault = CultureInfo.DefaultThreadCurrentCulture;
                        OldCultureUI = CultureInfo.DefaultThreadCurrentUICulture;
                    }

                    // A package without a CultureName uses en-US; both defaults apply to threads
                    // that have no culture set explicitly.
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture(package.CultureName ?? "en-US");
                    CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture(package.CultureName ?? "en-US");
                });

                // Runs whatever the last step's result was, before that result decides the return
                // value.
                await VerifyPackageExtensionsAsync(package, packageZipFilePath);

                // The method's result for a loaded package is the success of this final step.
                return taskRunnerResult.Handle();
            }
            finally
            {
                // Pattern matching takes a local copy before Current is cleared, so the dialog
                // still gets the collected messages.
                if (LoadingSummary.Current is { } loadingSummary)
                {
                    LoadingSummary.Current = null;

                    if (loadingSummary.HasMessages)
                    {
                        // The splash screen is signalled complete before the modal summary dialog
                        // is opened.
                        App.SplashScreen?.LoadComplete();

                        new LoadingSummaryDialog(loadingSummary)
                        {
                            Owner = MainWindow.Current
                        }.ShowDialog();
                    }
                }
            }
        }
    }
}
