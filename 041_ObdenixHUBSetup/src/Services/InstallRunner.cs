using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Obdenix.HUB.Setup.App;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Builds and runs the installation plan; all decisions are read from and written back to the
    /// shared State before ToPlan() freezes them.
    /// </summary>
    internal static class InstallRunner
    {
        /// <summary>
        /// Last progress line written to the log, kept across calls so consecutive repeats are
        /// dropped.
        /// </summary>
        private static string _lastProgressMessage;

        public static SetupBuilder BuildPipeline()
        {
            // Point ZalveLix.Tasks at the installer's embedded 7-Zip.
            SetupService.ConfigureEmbedded7z();

            // Normalized before the update checks so later path comparisons see "C:\X" and "C:\X\"
            // as the same folder.
            State.InstallPath = NormalizeInstallPath(State.InstallPath);
            State.ApiInstallPath = NormalizeInstallPath(State.ApiInstallPath);

            // Both reuse steps must run before ToPlan(); afterwards the plan no longer reflects
            // State changes.
            ReuseExistingAuthModeOnUpdate();
            ReuseExistingEndpointConfigOnUpdate();
            // Runs after the reuse steps so the ids are assigned against the final install
            // decisions.
            State.EnsureInstallIds();

            var plan = State.ToPlan();
            LogPlan(plan);
            return SetupService.CreateHubSetup(plan);
        }

        // Returns the full path with trailing separators stripped; the path is returned unchanged
        // when it cannot be resolved.
        internal static string NormalizeInstallPath(string path)
        {
            // Null, empty and whitespace-only paths pass through untouched rather than resolving
            // to the current directory.
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            // GetFullPath throws on malformed paths; the input is kept then, so validation stays
            // with the caller.
            try
            {
                return System.IO.Path.GetFullPath(path)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            }
            catch
            {
                return path;
            }
        }

        // On an update without an explicit choice, keep the installation's auth mode as it is
        // configured in its appsettings.json.
        private static void ReuseExistingAuthModeOnUpdate()
        {
            // Applies only to a Hub update whose existing folder was found; fresh installs keep
            // the page's choice.
            if (!State.InstallObdenixHub
                || !State.IsHubAlreadyInstalled
                || string.IsNullOrEmpty(State.DetectedHubInstallPath))
            {
                return;
            }

            if (State.UserAuthModeProvided)
            {
                return;
            }

            var appSettingsPath = System.IO.Path.Combine(State.DetectedHubInstallPath, "appsettings.json");
            // A null result means the setting was absent or unreadable, and the current
            // UserAuthMode is left as it is.
            var current = DatabaseService.TryReadPrincipalContextMachine(appSettingsPath);
            if (current.HasValue)
            {
                // True maps to LocalUsers, false to Windows sign-in.
                State.UserAuthMode = current.Value ? UserAuthMode.LocalUsers : UserAuthMode.AdUsers;
                LogService.Log(
                    $"Update: preserving existing user-auth mode (LocalUsers={current.Value}) from {appSettingsPath}");
            }
        }

        // On an update the installer reuses the ports and certificate configuration from
        // appsettings.json. The defaults the page provides must not leak into a running
        // installation, so the plan is seeded — per install location — from the config that is
        // actually running.
        //
        // An explicit user choice always wins. Ports and TLS are carried in separate switches:
        // HubHttpsProvided means only "the HTTPS switch was changed", not that a new certificate
        // was chosen.
        public static void ReuseExistingEndpointConfigOnUpdate()
        {
            // The Hub names its plain endpoint "Http" in appsettings.json, the API "Default"; a
            // wrong name leaves the http port unseeded.
            SeedEndpointsFromLiveConfig(
                State.DetectedHubInstallPath,
                State.IsHubAlreadyInstalled,
                httpEndpointName: "Http",
                applyHttpPort: port => State.HubHttpPort = port,
                httpPortProvided: State.HubHttpPortProvided,
                httpsProvided: State.HubHttpsProvided,
                httpsEnabled: State.HubHttpsEnabled,
                httpsPortProvided: State.HubHttpsPortProvided,
                certificateProvided: !string.IsNullOrEmpty(State.HubCertPfxPath)
                                     || !string.IsNullOrEmpty(State.HubCertSubject),
                applyHttps: (port, hasCert) =>
                {
                    State.HubHttpsEnabled = true;

                    // Only the port is taken over; the certificate binding is left as it is.
                    if (!string.IsNullOrEmpty(port))
                    {
                        State.HubHttpsPort = port;
                    }
                },
                applyKeepExistingCert: () =>
                {
                    State.HubHttpsEnabled = true;

                    // No certificate is chosen, so the per-product switch carries the
                    // "keep the existing binding" decision.
                    State.HubKeepExistingCert = true;
                },
                product: "Hub");

            SeedEndpointsFromLiveConfig(
                State.DetectedApiInstallPath,
                State.IsApiAlreadyInstalled,
                httpEndpointName: "Default",
                applyHttpPort: port => State.ApiHttpPort = port,
                httpPortProvided: State.ApiHttpPortProvided,
                httpsProvided: State.ApiHttpsProvided,
                httpsEnabled: State.ApiHttpsEnabled,
                httpsPortProvided: State.ApiHttpsPortProvided,
                certificateProvided: !string.IsNullOrEmpty(State.ApiCertPfxPath)
                                     || !string.IsNullOrEmpty(State.ApiCertSubject),
                applyHttps: (port, hasCert) =>
                {
                    State.ApiHttpsEnabled = true;

                    // Only the port is taken over; the certificate binding is left as it is.
                    if (!string.IsNullOrEmpty(port))
                    {
                        State.ApiHttpsPort = port;
                    }
                },
                applyKeepExistingCert: () =>
                {
                    State.ApiHttpsEnabled = true;

                    // No certificate is chosen, so the per-product switch carries the
                    // "keep the existing binding" decision.
                    State.ApiKeepExistingCert = true;
                },
                product: "API");
        }

        /// <summary>
        /// Replaces the selected IIS endpoints with every reusable binding of the existing site,
        /// per product, when the user chose to take them from IIS on an update.
        /// </summary>
        public static void TakeAllIisEndpointsOnUpdate()
        {
            Fill(State.HubEndpointsFromIis, State.HubEndpointSourcePath, State.IsHubAlreadyInstalled,
                 list => State.HubSelectedIisEndpoints = list, product: "Hub");
            Fill(State.ApiEndpointsFromIis, State.ApiEndpointSourcePath, State.IsApiAlreadyInstalled,
                 list => State.ApiSelectedIisEndpoints = list, product: "API");

            void Fill(bool takeFromIis, string path, bool isUpdate,
                      Action<List<IisEndpointChoice>> apply, string product)
            {
                if (!takeFromIis || !isUpdate || string.IsNullOrEmpty(path))
                {
                    return;
                }

                // A null preview means no site could be read; the selection is then left
                // unchanged.
                var preview = IisEndpointPreview.TryGet(path);
                if (preview == null)
                {
                    return;
                }

                // Only endpoints without a BlockedReason are taken over; the blocked ones are
                // logged one by one.
                var takeable = preview.Endpoints.Where(e => e.BlockedReason == null).ToList();
                // With nothing reusable the existing selection stays, and every endpoint is logged
                // with its reason.
                if (takeable.Count == 0)
                {
                    foreach (var blocked in preview.Endpoints)
                    {
                        LogService.LogWarning(
                            $"{product}: IIS endpoint {blocked.Port} cannot be reused ({blocked.BlockedReason}).");
                    }

                    return;
                }

                // Null host and certificate fields become empty strings, so later steps see no
                // null for these values.
                apply(takeable.Select(e => new IisEndpointChoice
                {
                    Https = e.IsHttps,
                    Port = e.Port.ToString(),
                    Host = e.Host ?? string.Empty,
                    CertSubject = e.CertSubject ?? string.Empty,
                    CertStore = e.CertStore ?? string.Empty
                }).ToList());
                LogService.Log(
                    $"{product}: taking {takeable.Count} endpoint(s) from IIS site '{preview.SiteName}': " +
                    string.Join(", ", takeable.Select(e => (e.IsHttps ? "https " : "http ") + e.Port)));

                foreach (var blocked in preview.Endpoints.Where(e => e.BlockedReason != null))
                {
                    LogService.LogWarning($"{product}: IIS endpoint {blocked.Port} NOT taken over ({blocked.BlockedReason}).");
                }
            }
        }

        // We persist HTTP and HTTPS endpoints in two independent knobs of the model
        // (HubHttpPort + HubHttpsEnabled), so on update the user can come back with
        // any combination: http-only, https-only, or both — keeping one while leaving
        // the other as-is. We re-read the existing appsettings.json and seed each
        // sub-config with whatever it contains *before* ToPlan() runs, so InstallService
        // preserves what's on disk and only adds/removes what the user explicitly
        // changed via the wizard.
        //
        // Tri-state per sub-config (provided? existing-state?):
        //   provided=T, enabled=T → user wants HTTPS: fall back to the existing port
        //                            when no port was provided
        //   provided=T, enabled=F → user removed HTTPS: leave the State.*Https fields
        //                            untouched, only the http port is preserved
        //   provided=F, exists=T  → user kept current HTTPS: seed from existing config
        //   provided=F, exists=F  → pure HTTP-only install, nothing to seed
        // The ports share the same tri-state via *PortProvided so the types-page defaults no
        // longer clobber an unchanged port on update: unset → the running value is kept.
        private static void SeedEndpointsFromLiveConfig(
            string detectedPath,
            bool isUpdate,
            string httpEndpointName,
            Action<string> applyHttpPort,
            bool httpPortProvided,
            bool httpsProvided,
            bool httpsEnabled,
            bool httpsPortProvided,
            bool certificateProvided,
            Action<string, bool> applyHttps,
            Action applyKeepExistingCert,
            string product)
        {
            // Fresh installs and updates without a detected folder keep the page's values.
            if (!isUpdate || string.IsNullOrEmpty(detectedPath))
            {
                return;
            }

            var appSettingsPath = System.IO.Path.Combine(detectedPath, "appsettings.json");
            var endpoints = KestrelConfigReader.TryRead(appSettingsPath, httpEndpointName);
            // A null result means appsettings.json was missing or unreadable; nothing is seeded
            // then.
            if (endpoints == null)
            {
                return;
            }

            // HTTPS switched off explicitly: returns early so the existing HTTPS settings cannot
            // re-enable it below.
            if (httpsProvided && !httpsEnabled)
            {
                if (endpoints.HasHttps)
                {
                    LogService.Log($"Update: the {product}'s existing HTTPS endpoint is removed as requested.");
                }

                // The switch is off: only the http port is preserved, nothing of HTTPS is
                // re-injected.
                if (!httpPortProvided && !string.IsNullOrEmpty(endpoints.HttpPort))
                {
                    applyHttpPort(endpoints.HttpPort);
                }

                return;
            }

            // Runs even when the user changed the HTTPS switch; without a chosen certificate the
            // existing binding must be kept rather than left empty.
            if (endpoints.HasHttps && !certificateProvided)
            {
                applyKeepExistingCert();
                LogService.Log($"Update: keeping the {product}'s existing HTTPS certificate configuration.");
            }

            // An empty configured port leaves the page's port in place instead of writing an empty
            // one.
            if (!httpPortProvided && !string.IsNullOrEmpty(endpoints.HttpPort))
            {
                applyHttpPort(endpoints.HttpPort);
                LogService.Log($"Update: preserving the {product}'s configured http port {endpoints.HttpPort}.");
            }

            // Unchanged switch: the existing HTTPS endpoint is carried over in full.
            if (!httpsProvided && endpoints.HasHttps)
            {
                applyHttps(httpsPortProvided ? null : endpoints.HttpsPort, endpoints.HttpsHasCertificate);
                LogService.Log($"Update: preserving the {product}'s existing HTTPS endpoint (port {endpoints.HttpsPort}).");
            }
            else if (httpsProvided && httpsEnabled && !httpsPortProvided && !string.IsNullOrEmpty(endpoints.HttpsPort))
            {
                applyHttps(endpoints.HttpsPort, endpoints.HttpsHasCertificate);
                LogService.Log($"Update: keeping the {product}'s configured https port {endpoints.HttpsPort}.");
            }
        }

        /// <summary>
        /// Logs every plan decision, not secrets, before execution.
        /// </summary>
        private static void LogPlan(InstallInfo p)
        {
            LogService.Log("----- Installation plan -----");
            // Dump every decision value up front so an unexpected ZalveLix step failure can be
            // correlated against what the installer thought it should do, without re-running.
            LogService.Log($"  Hub                : install={p.InstallHub} path='{p.InstallPath}'");
            LogService.Log($"  Hub service        : configure={p.ConfigureHubService} http port={p.HubHttpPort} {DescribeHttps(p.HubHttps)}");
            LogService.Log($"  API                : install={p.InstallApi} path='{p.ApiInstallPath}'");
            LogService.Log($"  API service        : configure={p.ConfigureApiService} http port={p.ApiHttpPort} {DescribeHttps(p.ApiHttps)}");
            LogService.Log($"  Firewall           : open ports={p.ConfigureFirewall} (only for configured services)");
            LogService.Log($"  .NET runtime       : ensure={p.InstallNetHostingBundle} (installed only if missing)");
            LogService.Log($"  SQL Server Express : install={p.InstallSqlExpress}");
            if (p.ConfigureDatabase && p.Database != null)
            {
                LogService.Log($"  Database           : configure=True server='{p.Database.Server}' name='{p.Database.Name}' user='{p.Database.Username}' create={p.Database.CreateDatabase}");
            }
            else
            {
                LogService.Log($"  Database           : configure={p.ConfigureDatabase}");
            }

            LogService.Log($"  Auth (local users) : {p.IsPrincipalContextTypeMachine}");
            LogService.Log($"  Hub install id     : '{p.HubInstallId}'");
            LogService.Log($"  Product            : {p.ProductName} {p.ProductVersion}");
            LogService.Log("-----------------------------");
        }

        private static string DescribeHttps(HttpsBindingInfo https)
        {
            if (https == null)
            {
                return "https=off";
            }

            // Never log certificate material: the PFX password and certificate bytes
            // would end up in the setup log.
            if (https.KeepExisting)
            {
                return $"https port={https.Port} (keeping the existing certificate configuration)";
            }

            // Only the subject or file path is logged, never the certificate password.
            return https.FromStore ? $"https port={https.Port} cert=store subject '{https.Subject}'" : $"https port={https.Port} cert=pfx file '{https.PfxPath}'";
        }

        public static void LogProgress(SetupProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            // Failed reports are skipped and the last message is not reset, so a repeat after a
            // failure is still suppressed.
            if (progress.IsFailed)
            {
                // Failures are not logged here.
                return;
            }

            // Progress is reported through TaskMessage; fall back to CurrentFile for anything
            // that still reports through it.
            var message = !string.IsNullOrWhiteSpace(progress.TaskMessage)
                ? progress.TaskMessage
                : progress.CurrentFile;
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            // Suppress consecutive duplicates so the log stays chronological and readable.
            if (message == _lastProgressMessage)
            {
                return;
            }

            _lastProgressMessage = message;
            LogService.Log(message);
        }

        /// <remarks>
        /// Rethrows any failure of the pipeline.
        /// </remarks>
        public static async Task RunFullInstallAsync(IProgress<SetupProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            // BuildPipeline changes State, so each run recomputes the plan from the current
            // choices.
            var pipeline = BuildPipeline();
            await ExecutePipelineAsync(pipeline, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <remarks>
        /// On a failure the services the installer started are settled before the exception
        /// is rethrown.
        /// </remarks>
        public static async Task ExecutePipelineAsync(
            SetupBuilder pipeline,
            IProgress<SetupProgress> progress,
            CancellationToken cancellationToken)
        {
            try
            {
                await pipeline.ExecuteAsync(progress, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                await ServiceStartGuard.SettleOwnRunAsync(message => LogService.Log(message)).ConfigureAwait(false);
                throw;
            }
        }
    }
}
