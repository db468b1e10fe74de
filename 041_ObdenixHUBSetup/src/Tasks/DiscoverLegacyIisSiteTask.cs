/*
 * Finds the IIS site that serves a resolved folder and publishes what setup can reuse from it as
 * flow variables: the site name, its app pool, and, each behind its own gate, its http port and
 * its https port and certificate. ExecuteAsync finds the site and reads its bindings and the ports
 * other sites hold, then hands them to CarryOverHttpPort and DiscoverHttpsCertificate. Both steps
 * skip a port that a surviving site already binds, and both edit the same '|'-separated firewall
 * port list. The http step runs first, so an https port is appended after any http replacement.
 * Failures inside the discovery are logged as warnings and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Locates a pre-existing Hub IIS site that serves
    /// <see cref="PhysicalPath"/> before setup replaces it with the Windows
    /// service. A match publishes the site, its app pool and any https binding
    /// as flow variables.
    /// </summary>
    public class DiscoverLegacyIisSiteTask : ISetupTask
    {
        /// <summary>
        /// The folder the legacy IIS site is expected to serve.
        /// </summary>
        public string PhysicalPath { get; set; } = string.Empty;

        /// <summary>
        /// Receives "True" as soon as a matching site is found, even if later steps stop early.
        /// </summary>
        public string SiteFoundVariable { get; set; } = string.Empty;

        public string SiteVariable { get; set; } = string.Empty;

        public string AppPoolVariable { get; set; } = string.Empty;

        public string HttpsFoundVariable { get; set; } = string.Empty;

        /// <summary>
        /// Receives the chosen https binding's port as a decimal string; written only when the
        /// whole https carry-over succeeds.
        /// </summary>
        public string HttpsPortVariable { get; set; } = string.Empty;

        public string CertSubjectVariable { get; set; } = string.Empty;

        public string CertStoreVariable { get; set; } = string.Empty;

        /// <summary>
        /// Read as the currently planned http port and overwritten with the discovered one; an
        /// empty name disables the http carry-over.
        /// </summary>
        public string HttpPortTargetVariable { get; set; } = string.Empty;

        /// <summary>
        /// When this resolves to "True" (any case), the user picked the http port and the
        /// discovered port is ignored.
        /// </summary>
        public string HttpPortExplicitVariable { get; set; } = string.Empty;

        /// <summary>
        /// Holds the firewall ports as a '|'-separated list; an empty name makes both firewall
        /// helpers do nothing.
        /// </summary>
        public string FirewallPortsVariable { get; set; } = string.Empty;

        /// <summary>
        /// When this resolves to "True" (any case), https is already planned and https discovery is
        /// skipped.
        /// </summary>
        public string PlanHttpsActiveVariable { get; set; } = string.Empty;

        /// <summary>
        /// Gate for the http carry-over; only a value of "False" (any case) closes it.
        /// </summary>
        public string CarryHttpGateVariable { get; set; } = string.Empty;

        public string CarryHttpsGateVariable { get; set; } = string.Empty;

        public async Task ExecuteAsync(ITaskContext context,
                                       IProgress<TaskProgress>? progress = null,
                                       CancellationToken cancellationToken = default)
        {
            // Resolved outside the try block, so an exception from Resolve is not caught by the
            // handler below.
            var physicalPath = context.Resolve(PhysicalPath);
            try
            {
                // Returns every site whose physical path matches; the count decides between
                // nothing to do, one match, or an ambiguous match.
                var sites = await AppCmdService.GetSitesInstalledAtAsync(physicalPath, cancellationToken)
                                               .ConfigureAwait(false);
                // No variable is set in this case, so the flow's variables keep their earlier
                // values.
                if (sites.Count == 0)
                {
                    LogService.Log($"No legacy IIS site serves '{physicalPath}' — nothing to migrate.");
                    return;
                }
                // Several matches are not an error; the first in the order the service returned is
                // used.
                if (sites.Count > 1)
                {
                    LogService.LogWarning(
                        $"{sites.Count} IIS sites point at '{physicalPath}': {string.Join(", ", sites)}. " +
                        $"Migrating the first ('{sites[0]}') — verify this is the intended site.");
                }

                var site = sites[0];
                context.SetVariable(SiteVariable, site);
                // Published before the pool and binding lookups, so it remains set even when those
                // steps return early or throw.
                context.SetVariable(SiteFoundVariable, "True");
                progress?.Report(new TaskProgress { Message = $"Found legacy IIS site '{site}' — migrating its configuration." });

                var poolName = await AppCmdService.GetAppPoolNameOfSiteAsync(site, cancellationToken)
                                                  .ConfigureAwait(false);
                // A blank pool name leaves AppPoolVariable untouched rather than writing an empty
                // value.
                if (!string.IsNullOrWhiteSpace(poolName))
                {
                    context.SetVariable(AppPoolVariable, poolName);
                }

                var bindings = IisConfigReader.GetSiteBindings(site, out var readable);
                // The site and pool are already published at this point; only the port and
                // certificate carry-over is abandoned.
                if (!readable)
                {
                    LogService.LogWarning(
                        $"applicationHost.config could not be read — the site '{site}' will be removed, " +
                        "but its port/certificate configuration cannot be migrated.");
                    return;
                }

                // Ports bound by sites that are NOT being removed (e.g. "Default Web Site"):
                // inheriting one of these would collide with it at service startup.
                var foreignPorts = IisConfigReader.GetPortsBoundByOtherSites(site, out _);

                // GateRef turns the variable name into a {name} reference. An empty name yields
                // "", which GateOpen treats as open. "false" closes the gate, while "True", "" or
                // an unresolved "{X}" keep it open.
                if (GateOpen(context.Resolve(GateRef(CarryHttpGateVariable))))
                {
                    CarryOverHttpPort(context, site, bindings, foreignPorts);
                }
                else
                {
                    LogService.Log($"IIS http port of site '{site}' not reused — declined in setup; the configured port applies.");
                }

                // Evaluated independently of the http gate, so either carry-over can run without
                // the other.
                if (GateOpen(context.Resolve(GateRef(CarryHttpsGateVariable))))
                {
                    DiscoverHttpsCertificate(context, site, bindings, foreignPorts);
                }
                else
                {
                    LogService.Log($"IIS https binding of site '{site}' not reused — declined in setup; only the configured endpoints apply.");
                }
            }
            catch (Exception ex)
            {
                // Never fail the setup over the discovery.
                LogService.LogWarning($"Legacy IIS discovery failed for '{physicalPath}': {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the {name} reference that context.Resolve substitutes; an empty name stays empty
        /// instead of becoming "{}".
        /// </summary>
        private static string GateRef(string variableName) =>
            string.IsNullOrEmpty(variableName) ? string.Empty : "{" + variableName + "}";

        /// <summary>
        /// An unresolved <c>{…}</c> gate reference keeps the carry-over.
        /// </summary>
        internal static bool GateOpen(string resolvedValue) =>
            !string.Equals(resolvedValue, "False", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Adopts the legacy site's http binding port as target and firewall
        /// port. An explicit user value wins over the discovered one.
        /// </summary>
        private void CarryOverHttpPort(ITaskContext context,
                                       string site,
                                       IReadOnlyList<IisSiteBinding> bindings,
                                       IReadOnlyDictionary<int, string>? foreignPorts)
        {
            // Only the first http binding in the reader's order is considered; other http bindings
            // are ignored.
            var firstHttp = bindings.FirstOrDefault(b => b.IsHttp);
            if (firstHttp == null || string.IsNullOrEmpty(HttpPortTargetVariable))
                return;

            // Without an explicit-choice variable this stays false, and the discovered port may
            // override the target.
            var userChose = !string.IsNullOrEmpty(HttpPortExplicitVariable) &&
                            string.Equals(context.Resolve("{" + HttpPortExplicitVariable + "}"), "True",
                                          StringComparison.OrdinalIgnoreCase);
            var currentTarget = context.Resolve("{" + HttpPortTargetVariable + "}");
            var discovered = firstHttp.Port.ToString();
            // Example: a target of "5000" and a discovered port of 80 proceed; a discovered port
            // of 5000 leaves everything as it is.
            if (userChose || discovered == currentTarget)
                return;

            // The current target is passed only so the warning can name the port the Hub keeps.
            if (IsSharedWithAnotherSite(firstHttp.Port, site, foreignPorts, currentTarget))
                return;

            context.SetVariable(HttpPortTargetVariable, discovered);
            // Swaps the old target for the discovered port in the firewall list so the rules
            // follow the new port.
            ReplaceFirstFirewallPort(context, currentTarget, discovered);
            LogService.Log($"Legacy IIS site '{site}' listens on http port {discovered} — keeping that port for the Windows service (was going to use {currentTarget}).");
        }

        /// <summary>
        /// A Windows service cannot share a port with IIS (<c>http.sys</c>):
        /// when another site that is NOT being removed binds it, inheriting the
        /// port would collide with that site at startup. The configured port is
        /// kept instead and <paramref name="fallbackPort"/> announced.
        /// </summary>
        private static bool IsSharedWithAnotherSite(int port,
                                                    string site,
                                                    IReadOnlyDictionary<int, string>? foreignPorts,
                                                    string? fallbackPort)
        {
            // A null map means no conflicts are known, so the port counts as free.
            if (foreignPorts is null || !foreignPorts.TryGetValue(port, out var owner))
                return false;

            LogService.LogWarning($"IIS site '{site}' listens on port {port}, but so does the site '{owner}', which stays installed. " +
                                  $"A Windows service cannot share a port with IIS, so the Hub keeps port {fallbackPort}. " +
                                  $"Reach it on that port, or move '{owner}' off port {port} and re-run setup.");
            return true;
        }

        /// <summary>
        /// Pre-arms the https step of the setup flow with the legacy binding's
        /// port + certificate, unless the flow has already planned https
        /// (<see cref="PlanHttpsActiveVariable"/>).
        /// </summary>
        private void DiscoverHttpsCertificate(ITaskContext context,
                                              string site,
                                              IReadOnlyList<IisSiteBinding> bindings,
                                              IReadOnlyDictionary<int, string>? foreignPorts)
        {
            // Leaves an https configuration already planned by the flow untouched, before any
            // binding is inspected.
            if (!string.IsNullOrEmpty(PlanHttpsActiveVariable) &&
                string.Equals(context.Resolve("{" + PlanHttpsActiveVariable + "}"), "True", StringComparison.OrdinalIgnoreCase))
            {
                return; // https already armed
            }

            var httpsBindings = bindings.Where(b => b.IsHttps).ToList();
            if (httpsBindings.Count == 0)
                return; // plain http site — nothing to reuse

            // Null here means every https binding relies on the Central Certificate Store, since
            // the list is non-empty.
            var winner = SelectHttpsBinding(httpsBindings);
            if (winner == null)
            {
                LogService.LogWarning($"The https binding(s) of site '{site}' use the IIS Central Certificate Store, which cannot be reused for the Windows service. " +
                                      "The Hub will serve HTTP only; configure HTTPS in appsettings.json afterwards.");
                return;
            }

            // A Windows service cannot share a port with IIS (http.sys): reusing
            // a port that a surviving site binds would collide at startup.
            if (foreignPorts != null && foreignPorts.TryGetValue(winner.Port, out var ownerSite))
            {
                LogService.LogWarning($"The https binding of site '{site}' uses port {winner.Port}, which the site '{ownerSite}' also binds " +
                                      $"and which stays installed. A Windows service cannot share a port with IIS, so the Hub will serve HTTP only. " +
                                      $"Configure HTTPS on a free port in appsettings.json afterwards.");
                return;
            }

            // The service listens on all interfaces, so an IP scope or an SNI
            // host name has no equivalent to carry over.
            if (!string.IsNullOrEmpty(winner.IpAddress) && winner.IpAddress != "*" && winner.IpAddress != "0.0.0.0")
                LogService.Log($"The https binding of site '{site}' is scoped to IP {winner.IpAddress}; the Windows service will listen on all interfaces instead.");
            // Like the IP scope above, this only logs; the binding is still migrated.
            if (winner.IsSni && !string.IsNullOrEmpty(winner.Host))
                LogService.Log($"The https binding of site '{site}' is an SNI binding for host '{winner.Host}'; the Windows service will listen on all interfaces instead.");

            // Looks up the thumbprint and store registered for the binding; on failure no https
            // variable is set.
            if (!SslBindingRegistry.TryRead(winner, out var thumbprint, out var storeName))
            {
                LogService.LogWarning($"Could not determine the certificate behind the https binding {winner.IpAddress}:{winner.Port} of site '{site}'. " +
                                      "The Hub will serve HTTP only. (Diagnose with: netsh http show sslcert)");
                return;
            }

            // Maps the thumbprint to a subject and counts how many certificates in that store
            // share it.
            if (!CertificateSubjectResolver.TryResolve(thumbprint, storeName,
                                                       out var subject, out var numberOfCerts))
            {
                LogService.LogWarning($"The https certificate {thumbprint} of site '{site}' was not found in the machine's '{storeName}' store. " +
                                      "The Hub will serve HTTP only. (Diagnose with: netsh http show sslcert)");
                return;
            }
            // Only the subject and store are published, not the thumbprint, so several matching
            // certificates are ambiguous later; this is warned about but does not block reuse.
            if (numberOfCerts > 1)
            {
                LogService.LogWarning($"{numberOfCerts} certificates in the '{storeName}' store match the subject '{subject}'. " +
                                      "Kestrel uses the one expiring last — verify that is the intended certificate.");
            }

            // All four https variables are written together, only after every check above has
            // passed.
            context.SetVariable(HttpsFoundVariable, "True");
            context.SetVariable(HttpsPortVariable, winner.Port.ToString());
            context.SetVariable(CertSubjectVariable, subject);
            context.SetVariable(CertStoreVariable, storeName);
            // Appended rather than replacing, so the http port already in the list stays open.
            AppendFirewallPort(context, winner.Port.ToString());
            LogService.Log($"Reusing the https configuration of IIS site '{site}': port {winner.Port}, " +
                           $"certificate '{subject}' (store {storeName}, {thumbprint}).");
        }

        /// <summary>
        /// Picks the binding to migrate from — the <i>live</i> port, not the
        /// Hub's documented https port. Bindings using the Central Certificate
        /// Store are skipped; non-SNI bindings are preferred, then the lowest port.
        /// </summary>
        internal static IisSiteBinding? SelectHttpsBinding(IReadOnlyList<IisSiteBinding> httpsBindings) =>
            httpsBindings.Where(b => b.IsHttps && !b.UsesCentralStore)
                         .OrderBy(b => b.IsSni ? 1 : 0)
                         .ThenBy(b => b.Port)
                         .FirstOrDefault();

        /// <summary>
        /// Example: "5000|5001" with old 5000 and new 80 gives "80|5001". "5001" with an absent old
        /// port gives "80|5001". "5000|80" gives "80|80", which Distinct reduces to "80".
        /// </summary>
        private void ReplaceFirstFirewallPort(ITaskContext context, string? oldPort, string newPort)
        {
            if (string.IsNullOrEmpty(FirewallPortsVariable))
                return;
            // A null resolution counts as an empty list, and RemoveEmptyEntries drops blank
            // segments such as those in "80||443".
            var ports = (context.Resolve("{" + FirewallPortsVariable + "}") ?? string.Empty)
                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            // A null old port finds no match, so the new port is inserted at the front when it is
            // missing.
            var idx = ports.IndexOf(oldPort);
            if (idx >= 0)
                ports[idx] = newPort;
            else if (!ports.Contains(newPort))
                ports.Insert(0, newPort);
            // Distinct keeps the first occurrence of each port, preserving the list order.
            context.SetVariable(FirewallPortsVariable, string.Join("|", ports.Distinct()));
        }

        /// <summary>
        /// Adds a port at the end of the firewall list; unlike the replace path it does not remove
        /// duplicates already present.
        /// </summary>
        private void AppendFirewallPort(ITaskContext context, string port)
        {
            if (string.IsNullOrEmpty(FirewallPortsVariable))
                return;
            var ports = (context.Resolve("{" + FirewallPortsVariable + "}") ?? string.Empty)
                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            // Example: "80|5001" plus "443" gives "80|5001|443", and a port already listed leaves
            // the list unchanged.
            if (!ports.Contains(port))
                ports.Add(port);
            context.SetVariable(FirewallPortsVariable, string.Join("|", ports));
        }
    }
}
