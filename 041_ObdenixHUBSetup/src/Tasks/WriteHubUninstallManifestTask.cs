/*
 * Builds and saves the uninstall manifest as a list of uninstall components, each a set of cleanup
 * tasks, plus a few path variables. ExecuteAsync resolves the configured templates through the
 * task context and assembles this run's components: the required Hub component, Hub data, the
 * database user, and optionally the API, SQL Express, Hosting Bundle and Desktop Runtime. It then
 * merges in components from the manifest already at ManifestPath and drops an inherited "hubiis"
 * component once IIS no longer serves the install path. It fills missing variables from that same
 * previous manifest. Every read of the old file happens before TaskSerializer.SaveToFile
 * overwrites it, so that order must be kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.FileOperations;
using ZalveLix.Tasks.Tasks.Shortcuts;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Builds the uninstall manifest that backs this installer's own uninstall mode
    /// (the option that shows when the Hub is already installed).
    /// </summary>
    public class WriteHubUninstallManifestTask : ISetupTask
    {
        /// <summary>
        /// The manifest variable that records the Migrator's source location.
        /// </summary>
        internal const string MigratedFromVariable = "MigratedFrom";

        /// <summary>
        /// Path of the manifest to write; the manifest already there is read for merging and
        /// fallbacks, and its directory is where the prerequisite marker files are looked up.
        /// </summary>
        public string ManifestPath { get; set; } = string.Empty;
        public string InstallPath { get; set; } = string.Empty;
        public string AppName { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
        public string DataPath { get; set; } = string.Empty;
        public string PendingOldFolder { get; set; } = string.Empty;
        public string MigratedFrom { get; set; } = string.Empty;

        /// <summary>
        /// Passed to ComponentTaskFactory.ServiceAppCleanup for the Hub component, after being
        /// resolved through the context.
        /// </summary>
        public string HubServiceName { get; set; } = string.Empty;
        public string HubUninstallRegistryKey { get; set; } = string.Empty;
        public string HubProductRegistryKey { get; set; } = string.Empty;

        /// <summary>
        /// Used only when IncludeApi is set, to build the "api" component.
        /// </summary>
        public string ApiInstallPath { get; set; } = string.Empty;
        public string ApiServiceName { get; set; } = string.Empty;
        public string ApiUninstallRegistryKey { get; set; } = string.Empty;
        public string ApiProductRegistryKey { get; set; } = string.Empty;

        /// <summary>
        /// Resolved once for each of the two tasks that receive it: RemoveHubDataTask and
        /// RemoveDatabaseLoginTask.
        /// </summary>
        public string AppSettingsPath { get; set; } = string.Empty;

        /// <summary>
        /// IncludeApi and IncludeSqlExpress each add their component directly; IncludeHostingBundle
        /// also needs an installed flag or marker before its component is listed.
        /// </summary>
        public bool IncludeApi { get; set; }
        public bool IncludeSqlExpress { get; set; }
        public bool IncludeHostingBundle { get; set; }

        /// <summary>Flag telling whether the setup created the SQL Server login.</summary>
        public string DatabaseLoginCreatedFlag { get; set; } = string.Empty;

        /// <summary>Username holds the name of the database login.</summary>
        public string DatabaseUsername { get; set; } = string.Empty;

        /// <summary>Registry root the Hub writes its configuration under; default Software\Obdenix\Hub.</summary>
        public string HubRegRoot { get; set; } = @"Software\Obdenix\Hub";

        /// <summary>
        /// Resolved and handed to RemoveCertificatesOnLastHubTask together with the intermediate
        /// certificate path.
        /// </summary>
        public string RootCertPath { get; set; } = string.Empty;

        /// <summary>IntermediateCertPath stores the path of the intermediate certificate file.</summary>
        public string IntermediateCertPath { get; set; } = string.Empty;

        /// <summary>HostingBundleInstalledFlag holds the flag recording whether .NET Hosting Bundle is completely installed, so uninstall can offer to remove it.</summary>
        public string HostingBundleInstalledFlag { get; set; } = string.Empty;

        /// <summary>DesktopRuntimeInstalledFlag flags whether the .NET Desktop Runtime install completed.</summary>
        public string DesktopRuntimeInstalledFlag { get; set; } = string.Empty;

        /// <summary>
        /// All work runs synchronously, and the method returns an already completed task.
        /// </summary>
        public Task ExecuteAsync(
            ITaskContext context,
            IProgress<TaskProgress>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Each property is a template that context.Resolve turns into a concrete value before
            // use.
            var manifestPath = context.Resolve(ManifestPath);
            var installPath = context.Resolve(InstallPath);
            var appName = context.Resolve(AppName);
            var hubServiceName = context.Resolve(HubServiceName);

            // Firewall rule names come from this run's HubFirewallRuleNames variable. When that is
            // empty, they come from the previous manifest's "hub" component, with "hubiis" as the
            // legacy id to read instead.
            var hubComponentTasks = ComponentTaskFactory.ServiceAppCleanup(
                hubServiceName, [
                    "Obdenix.HUB",
                    "Obdenix.HUB.RuntimeService",
                    "configurator"
                ],
                installPath,
                context.Resolve(HubUninstallRegistryKey),
                context.Resolve(HubProductRegistryKey),
                FirewallRuleNames(context, manifestPath, "HubFirewallRuleNames", "hub", "hubiis"));

            // HubRegRoot is passed as stored, without going through context.Resolve like the other
            // values.
            hubComponentTasks.Add(new RemoveCertificatesOnLastHubTask
            {
                HubRegRoot = HubRegRoot,
                RootCertPath = context.Resolve(RootCertPath),
                IntermediateCertPath = context.Resolve(IntermediateCertPath)
            });

            // The shortcut path keeps its {CommonStartMenuProgramsDir} placeholder; it is not
            // resolved here.
            hubComponentTasks.Add(new DeleteShortcutTask
            {
                ShortcutPath = @"{CommonStartMenuProgramsDir}\Obdenix\Obdenix Hub Configurator.lnk"
            });

            // Empty when ManifestPath has no directory part; marker lookups then use an empty
            // directory.
            var markerDir = Path.GetDirectoryName(manifestPath) ?? string.Empty;
            var dbLoginUsername = context.Resolve(DatabaseUsername);
            var recordedLogin = Services.PrerequisiteMarkers.ReadDatabaseLogin(markerDir);
            // True when the flag parses true, or when a login name was recorded beside the
            // manifest and either no username is configured or the names match case-insensitively.
            // Example: recorded "hubuser" with configured "HUBUSER" gives true; recorded "hubuser"
            // with configured "sa" gives false unless the flag is set.
            var createdDbLogin = ParseFlag(context.Resolve(DatabaseLoginCreatedFlag))
                || (!string.IsNullOrEmpty(recordedLogin) && (string.IsNullOrEmpty(dbLoginUsername)
                    || string.Equals(recordedLogin, dbLoginUsername, StringComparison.OrdinalIgnoreCase)));

            // Only "hub" is Required. Data removal is off by default, and the database user is
            // preselected only when this setup created the login.
            var components = new List<UninstallComponent>
            {
                new()
                {
                    Id = "hub", Title = appName, Required = true, DefaultSelected = true,
                    Description = "Removes the Hub program files, its Windows service, firewall rules and this Hub's registry entry.",
                    Tasks = hubComponentTasks
                },
                new()
                {
                    Id = "hub-data", Title = "Hub data (database, files, flows)", Required = false, DefaultSelected = false,
                    Description = "Drops this Hub's database and deletes its flows and uploaded files. The database user is a separate choice below.",
                    Warning = "Permanently deletes this Hub's database, flows and uploaded files. This cannot be undone.",
                    Tasks = [new RemoveHubDataTask { AppSettingsPath = context.Resolve(AppSettingsPath) }]
                },
                new()
                {
                    Id = "hub-db-user",
                    Title = string.IsNullOrEmpty(dbLoginUsername) ? "Database user" : $"Database user ({dbLoginUsername})",
                    Required = false,
                    DefaultSelected = createdDbLogin,
                    Description = createdDbLogin
                        ? "Removes the SQL Server login this setup created for the Hub."
                        : "Removes the SQL Server login the Hub connects with. This login already existed before the installation — the setup only used it.",
                    Warning = createdDbLogin
                        ? null
                        : "This login was not created by the setup. Removing it takes access away from anything else that authenticates with it.",
                    Tasks = [new RemoveDatabaseLoginTask
                    {
                        // ExpectedLogin falls back to the recorded marker login when no username
                        // is configured.
                        AppSettingsPath = context.Resolve(AppSettingsPath),
                        ExpectedLogin = string.IsNullOrEmpty(dbLoginUsername) ? recordedLogin : dbLoginUsername
                    }]
                }
            };

            // The API gets the same service cleanup as the Hub, under its own service name,
            // registry keys and firewall variable "ApiFirewallRuleNames".
            if (IncludeApi)
            {
                var apiInstallPath = context.Resolve(ApiInstallPath);
                var apiComponentTasks = ComponentTaskFactory.ServiceAppCleanup(
                    context.Resolve(ApiServiceName),
                    ["Obdenix.HUB.Public.Api"],
                    apiInstallPath,
                    context.Resolve(ApiUninstallRegistryKey),
                    context.Resolve(ApiProductRegistryKey),
                    FirewallRuleNames(context, manifestPath, "ApiFirewallRuleNames", "api"));

                // Directory deletion is added only when the resolved API path is non-empty.
                if (!string.IsNullOrEmpty(apiInstallPath))
                {
                    apiComponentTasks.Add(new DeleteDirectoryTask(apiInstallPath));
                }

                components.Add(new UninstallComponent
                {
                    Id = "api",
                    Title = "Obdenix Hub API",
                    Required = false,
                    DefaultSelected = true,
                    Description = "Removes the Public API's Windows service, files, firewall rule and registry entry.",
                    Tasks = apiComponentTasks
                });
            }

            // Listed whenever IncludeSqlExpress is set; the uninstall entry is matched by display
            // name pattern with QuietOnly set.
            if (IncludeSqlExpress)
            {
                components.Add(new UninstallComponent
                {
                    Id = "sqlexpress",
                    Title = "SQL Server Express",
                    Required = false,
                    DefaultSelected = false,
                    Description = "Uninstalls the SQL Server Express instance the installer added.",
                    Warning = "Other databases may run on this SQL Express instance and would be removed too.",
                    Tasks = [new RunArpUninstallTask { DisplayNamePattern = "Microsoft SQL Server*", QuietOnly = true }]
                });
            }

            // Either the resolved flag ("True" or "1") or a ".hostingbundle-installed" marker file
            // beside the manifest counts as proof that this installer installed the bundle.
            var hostingBundleFlagged =
                ParseFlag(context.Resolve(HostingBundleInstalledFlag))
                || Services.PrerequisiteMarkers.Exists(markerDir, ".hostingbundle-installed");

            // Both conditions are needed: with IncludeHostingBundle false, a marker alone does not
            // list the component.
            if (IncludeHostingBundle && hostingBundleFlagged)
            {
                components.Add(new UninstallComponent
                {
                    Id = "hostingbundle",
                    Title = ".NET Hosting Bundle",
                    Required = false,
                    DefaultSelected = false,
                    Description = "Uninstalls the ASP.NET Core Hosting Bundle this installer added.",
                    Warning = "Other .NET applications on this machine may stop working.",
                    Tasks = [new RunArpUninstallTask { DisplayNamePattern = "Microsoft ASP.NET Core*Hosting Bundle*" }]
                });
            }

            var desktopRuntimeFlagged =
                ParseFlag(context.Resolve(DesktopRuntimeInstalledFlag))
                || Services.PrerequisiteMarkers.Exists(markerDir, ".desktopruntime-installed");

            // Unlike the Hosting Bundle, no Include property gates this; the flag or the
            // ".desktopruntime-installed" marker is enough.
            if (desktopRuntimeFlagged)
            {
                components.Add(new UninstallComponent
                {
                    Id = "desktopruntime",
                    Title = ".NET Desktop Runtime 3.1",
                    Required = false,
                    DefaultSelected = false,
                    Description = "Uninstalls the .NET Desktop Runtime 3.1 this installer added.",
                    Warning = "Other .NET applications on this machine may stop working.",
                    Tasks = [new RunArpUninstallTask { DisplayNamePattern = "Microsoft Windows Desktop Runtime - 3.1.8*" }]
                });
            }

            // Must run after this run's list is complete, so that its components win over same-id
            // entries from the previous manifest.
            components = MergeWithPreviousInstall(manifestPath, components);

            // Runs after the merge, because "hubiis" is never built by this run and can only
            // arrive from the previous manifest.
            DropStaleIisComponent(components, installPath);

            var dataPath = context.Resolve(DataPath);
            // A value still containing '{' is treated as an unresolved placeholder, and the
            // previous manifest's DataPath is used instead.
            if (string.IsNullOrWhiteSpace(dataPath) || dataPath.Contains('{'))
            {
                dataPath = PreviousManifestVariable.For(manifestPath, "DataPath");
            }

            var pendingOldFolder = context.Resolve(PendingOldFolder);
            if (string.IsNullOrWhiteSpace(pendingOldFolder) || pendingOldFolder.Contains('{'))
            {
                // The previous manifest's PendingOldFolder is used when this run has no resolved
                // value.
                pendingOldFolder = PreviousManifestVariable.For(manifestPath, "PendingOldFolder");
            }

            // A folder that no longer exists is cleared, so the variable is left out below.
            if (!string.IsNullOrWhiteSpace(pendingOldFolder) && !Directory.Exists(pendingOldFolder))
            {
                pendingOldFolder = string.Empty;
            }

            // InstallPath is always written, even when empty; the other variables appear only when
            // non-blank.
            var variables = new Dictionary<string, string>
            {
                ["InstallPath"] = installPath
            };

            if (!string.IsNullOrWhiteSpace(dataPath))
            {
                variables["DataPath"] = dataPath;
            }

            if (!string.IsNullOrWhiteSpace(pendingOldFolder))
            {
                variables["PendingOldFolder"] = pendingOldFolder;
            }

            var migratedFrom = context.Resolve(MigratedFrom);
            if (!string.IsNullOrWhiteSpace(migratedFrom) && !migratedFrom.Contains('{'))
            {
                // Left out entirely (no empty entry) when unknown.
                variables[MigratedFromVariable] = migratedFrom;
            }

            // Version is fixed at 2 here.
            var manifest = new UninstallManifest
            {
                Version = 2,
                AppName = appName,
                AppVersion = context.Resolve(AppVersion),
                InstallPath = installPath,
                Components = components,
                Variables = variables
            };

            // Creates the manifest's directory so the save below does not fail on a missing
            // folder.
            var markerDirForLog = Path.GetDirectoryName(manifestPath);
            if (!string.IsNullOrEmpty(markerDirForLog))
            {
                Directory.CreateDirectory(markerDirForLog);
            }

            // Replaces the previous manifest, which the merge and fallback steps above have
            // already read.
            TaskSerializer.SaveToFile(manifest, manifestPath);

            LogService.Log($"Wrote Hub uninstall manifest ({components.Count} component(s)): {manifestPath}");

            progress?.Report(new TaskProgress { Message = "Saved Hub uninstall manifest" });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Whether <paramref name="installPath"/> is still served by any IIS site, read fresh from
        /// the machine's IIS configuration on every call. When the configuration cannot be parsed
        /// or read, the path is assumed to still be served. Replaceable so tests don't depend on
        /// the machine's state.
        /// </summary>
        internal Func<string, bool> IisSiteServesPath { get; set; } = path =>
        {
            // Answers true both when the configuration could not be parsed and when reading
            // throws. The "hubiis" component is therefore dropped only when the configuration
            // parses and shows no site at the path.
            try
            {
                var sites = Shared.Services.IisConfigReader.GetSiteNamesAt(path, out var parsed);
                return !parsed || sites.Count > 0;
            }
            catch
            {
                return true;
            }
        };

        /// <summary>
        /// Drops a "hubiis" component inherited from the previous uninstall manifest when no IIS
        /// site serves <paramref name="installPath"/> anymore.
        /// </summary>
        internal void DropStaleIisComponent(List<UninstallComponent> components, string installPath)
        {
            // Nothing to do when no "hubiis" component is present, which also avoids an IIS
            // configuration read.
            if (!components.Any(c => string.Equals(c?.Id, "hubiis", StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            if (IisSiteServesPath(installPath))
            {
                return;
            }

            // Removes every component with that id, compared case-insensitively.
            components.RemoveAll(c => string.Equals(c?.Id, "hubiis", StringComparison.OrdinalIgnoreCase));
            LogService.Log($"Dropped the carried-forward 'hubiis' uninstall component: no IIS site serves \"{installPath}\" anymore.");
        }

        /// <summary>
        /// Accepts "True" in any case, or "1"; null, "0", "yes" and anything else read as false.
        /// </summary>
        private static bool ParseFlag(string? value)
            => string.Equals(value, "True", StringComparison.OrdinalIgnoreCase) || value == "1";

        /// <summary>
        /// Components that may only be listed when this run found an ownership marker for them:
        /// the Hosting Bundle and the Desktop Runtime.
        /// </summary>
        private static bool IsMarkerOwned(string componentId)
            => string.Equals(componentId, "hostingbundle", StringComparison.OrdinalIgnoreCase)
                || string.Equals(componentId, "desktopruntime", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The firewall rule names this run recorded in <paramref name="variableName"/>; when
        /// there are none, the names the previous manifest holds for the component.
        /// </summary>
        private static string FirewallRuleNames(
            ITaskContext context,
            string manifestPath,
            string variableName,
            string componentId,
            string? legacyComponentId = null)
        {
            // The triple braces build "{Name}" for the context to resolve; a result that still
            // contains '{' counts as unresolved and falls back to the previous manifest.
            var fromSetup = context.Resolve($"{{{variableName}}}");
            return !string.IsNullOrWhiteSpace(fromSetup) && !fromSetup.Contains('{')
                ? fromSetup
                : PreviousManifestFirewallRules.For(manifestPath, componentId, legacyComponentId);
        }

        /// <summary>
        /// Adds the components of the previous manifest that this run does not list itself.
        /// The Hosting Bundle and Desktop Runtime components are only carried forward when
        /// this run already found their markers; otherwise they are dropped.
        /// </summary>
        private static List<UninstallComponent> MergeWithPreviousInstall(string manifestPath, List<UninstallComponent> current)
        {
            // A missing or unset manifest path means a first install, so there is nothing to
            // merge.
            if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath))
            {
                return current;
            }

            UninstallManifest? previous;
            try
            {
                previous = TaskSerializer.LoadFromFile(manifestPath);
            }
            catch (Exception ex)
            {
                // On an unreadable manifest only this run's components are kept; the caller goes
                // on to overwrite the file.
                LogService.LogWarning($"Could not read the existing uninstall manifest to merge previous components; it will be overwritten with this run's components only: {ex.Message}");
                return current;
            }

            if (previous?.Components == null || previous.Components.Count == 0)
            {
                return current;
            }

            // Ids compare case-insensitively, and a null id in the current list counts as the
            // empty string.
            var existingIds = new HashSet<string>(current.Select(c => c.Id ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            var merged = new List<UninstallComponent>(current);

            foreach (var component in previous.Components)
            {
                // Previous components with a null id, or an id this run already lists, are
                // skipped; this run's version wins.
                if (component?.Id is null || existingIds.Contains(component.Id))
                {
                    continue;
                }

                // A previous "hostingbundle" or "desktopruntime" entry is never copied. Such a
                // component survives only when this run built it itself from its flag or marker.
                if (IsMarkerOwned(component.Id))
                {
                    LogService.Log($"Dropped uninstall component '{component.Id}' from the previous manifest: this installation has no ownership marker for it, so it did not install it.");
                    continue;
                }

                merged.Add(component);
                LogService.Log($"Preserved uninstall component from a previous install: {component.Id}");
            }

            return merged;
        }
    }
}
