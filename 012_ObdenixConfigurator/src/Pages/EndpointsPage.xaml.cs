/*
 * Edits the Hub and API endpoint settings of the selected installation and reports port
 * collisions. The constructor blocks the whole page when there is no installation. Otherwise each
 * side is hidden, shown read-only with a reason, or wired so that its changes reach Recompute.
 * Recompute copies each valid editor state into the shell's pending changes, then ShowCollisions
 * looks for a port claimed twice within this installation and queues a debounced OS probe for
 * ports held by other programs. An internal collision is shown in preference to a foreign one, and
 * a generation counter drops stale probe results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.Configurator.Pages
{
    /// <summary>Structured editor for the Hub and API endpoint sections.</summary>
    public partial class EndpointsPage : Page
    {
        private readonly MainWindow _shell;
        /// <summary>
        /// Used as a debounce: every queued check restarts it, and its tick runs the OS probe.
        /// </summary>
        private readonly DispatcherTimer _foreignCheckTimer = new DispatcherTimer();
        /// <summary>
        /// Recompute does nothing until the constructor has finished setting up both sides.
        /// </summary>
        private bool _ready;
        private string _internalCollision;
        private string _foreignCollision;
        /// <summary>
        /// Bumped on every queued check; a probe result is used only if the counter has not moved
        /// since its inputs were captured.
        /// </summary>
        private int _foreignCheckGeneration;
        /// <summary>
        /// Inputs captured for the next tick. Ports is null until a check has been queued, and the
        /// tick then does nothing.
        /// </summary>
        private (List<int> Ports, List<string> OwnPaths, int Generation) _pendingForeignCheck;

        public EndpointsPage(MainWindow shell, InstallationVm installation)
        {
            InitializeComponent();
            _shell = shell;

            string block = BlockReason(installation);
            if (block != null)
            {
                BlockedText.Text = block;
                BlockedText.Visibility = Visibility.Visible;
                EditorPanel.Visibility = Visibility.Collapsed;
                return;
            }

            var certificates = _shell.StoreCertificates;
            InitSide(HubEditor, "Obdenix Hub", _shell.Snapshot.Hub, installation.Hub, true, certificates);
            InitSide(ApiEditor, "Obdenix Hub API", _shell.Snapshot.Api, installation.Api, false, certificates);

            _foreignCheckTimer.Tick += ForeignCheckTick;
            // Unhooking on unload keeps a pending tick from probing and updating the shell after
            // the page is gone.
            Unloaded += (_, __) =>
            {
                _foreignCheckTimer.Stop();
                _foreignCheckTimer.Tick -= ForeignCheckTick;
            };

            // Set only after both sides are initialised, then the initial collision state is shown
            // at once.
            _ready = true;
            ShowCollisions();
        }

        private void InitSide(EndpointEditor editor, string title, SideSnapshot side,
            InstalledSide install, bool isHub, IReadOnlyList<CertificateStoreService.StoreCertificate> certificates)
        {
            string block = BlockReasonForSide(title, side, install, isHub);
            // A missing snapshot means the side is not installed and its editor is hidden. A
            // blocked side shows its reason and never subscribes to StateChanged.
            if (side == null)
            {
                editor.Visibility = Visibility.Collapsed;
                return;
            }
            if (block != null)
            {
                editor.ShowBlocked(title, block);
                return;
            }

            editor.Initialize(title, side, _shell.Pending, isHub, certificates);
            editor.StateChanged += Recompute;
        }

        private string BlockReason(InstallationVm installation)
        {
            if (installation == null) return "No installation selected.";
            return null;
        }

        private string BlockReasonForSide(string title, SideSnapshot side,
            InstalledSide install, bool isHub)
        {
            if (side == null) return null;   // this side is not installed
            // The checks run in a fixed order, so an IIS-hosted side reports that reason even when
            // its file is also missing or broken.
            if (install?.IsIisEra == true)
            {
                // Legacy IIS hosting: its ports live in the IIS bindings, so the editor leaves such a
                // side read-only.
                return $"{title} is IIS-hosted (legacy). Its listen ports come from the IIS bindings, not from Kestrel. Run the current setup to migrate it to service hosting.";
            }
            if (!side.Exists) return $"{title}: the configuration file does not exist. Create it in the raw editor first.";
            if (!side.Parseable) return $"{title}: the configuration file cannot be read ({side.ParseError}). Repair it in the raw editor.";
            // While a raw edit of this file is pending, structured edits to the same file are
            // refused.
            if (isHub ? _shell.Pending.HasRawHubOverride : _shell.Pending.HasRawApiOverride)
                return $"{title}: a raw edit of this file is pending. Structured editing resumes once it is applied or discarded.";
            return null;
        }

        private void Recompute()
        {
            if (!_ready) return;

            // If an editor is hidden, blocked or TryGetState fails, that side's pending endpoints
            // are left as they were.
            if (HubEditor.Visibility == Visibility.Visible && !HubEditor.IsBlocked &&
                HubEditor.TryGetState(out var hp, out var hse, out var hsp, out var hc, out var hr, out _))
            {
                _shell.Pending.SetHubEndpoints(hp, hse, hsp, hc, hr);
            }

            if (ApiEditor.Visibility == Visibility.Visible && !ApiEditor.IsBlocked &&
                ApiEditor.TryGetState(out var ap, out var ase, out var asp, out var ac, out var ar, out _))
            {
                _shell.Pending.SetApiEndpoints(ap, ase, asp, ac, ar);
            }

            // Collisions are recomputed even when neither side produced a state.
            ShowCollisions();
        }

        /// <summary>
        /// Local collisions between Hub and API port uses; the HTTPS defaults apply when that side has
        /// HTTPS enabled with no Kestrel https endpoint.
        /// </summary>
        private void ShowCollisions()
        {
            // Maps each port to the first use that claimed it. Only the first conflict found is
            // kept, and Note does nothing once one is set.
            var owners = new Dictionary<int, string>();
            string collision = null;

            void Note(int? port, string owner)
            {
                if (collision != null || port == null) return;
                // For example, Hub HTTP 5000 and API HTTP 5000 give "Port 5000 is used by both the
                // Hub (HTTP) and the API (HTTP)."
                if (owners.TryGetValue(port.Value, out string existing) && existing != owner)
                {
                    collision = $"Port {port.Value} is used by both {existing} and {owner}.";
                    return;
                }
                owners[port.Value] = owner;
            }

            var sides = new[]
            {
                (_shell.Snapshot?.Hub, true, "the Hub"),
                (_shell.Snapshot?.Api, false, "the API")
            };
            foreach (var (side, isHub, label) in sides)
            {
                if (side == null || !side.Parseable) continue;
                var p = _shell.Pending;
                // A typed pending port overrides the port the file currently yields.
                Note((isHub ? p.HubHttpPort : p.ApiHttpPort) ?? side.EffectiveHttpPort, label + " (HTTP)");

                var httpsOn = isHub ? p.HubHttpsEnabled : p.ApiHttpsEnabled;
                // A pending HTTPS flag wins. Without one, HTTPS counts as on when the file has an
                // HTTPS endpoint. With no pending or file port, it falls back to 20589 for the Hub
                // or 20689 for the API.
                if (httpsOn ?? side.HttpsEndpoint != null)
                {
                    var httpsPort = isHub ? p.HubHttpsPort : p.ApiHttpsPort;
                    Note(httpsPort ?? side.HttpsEndpoint?.Port ?? (isHub ? 20589 : 20689), label + " (HTTPS)");
                }

                var removedPending = isHub ? p.HubRemovedEndpoints : p.ApiRemovedEndpoints;
                // Every other endpoint in the file is checked too, except the HTTP key, "Https",
                // and those pending removal.
                foreach (var ep in side.Endpoints.Where(e =>
                    !string.Equals(e.Key, side.HttpEndpointKey, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(e.Key, "Https", StringComparison.OrdinalIgnoreCase) &&
                    !removedPending.Contains(e.Key)))
                {
                    Note(ep.Port, label + $" endpoint '{ep.Key}'");
                }
            }

            _internalCollision = collision;
            ShowCollisionText();
            QueueForeignPortCheck();
        }

        private void ShowCollisionText()
        {
            // An internal collision hides any foreign one until it is resolved.
            var text = _internalCollision ?? _foreignCollision;
            CollisionText.Text = text;
            CollisionText.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The cross-tool check. It probes the OS and may claim the port-conflict notice, so it is
        /// debounced: this method only arms the timer, and the probe runs off the UI thread and is
        /// discarded when a newer value superseded it. Internal collisions ignore all of this.
        /// </summary>
        private void QueueForeignPortCheck()
        {
            // Each call captures the current ports and paths under a new generation. Stopping and
            // restarting the timer resets the 450 ms wait, so rapid typing yields one probe.
            var ports = TypedPorts().ToList();
            var ownPaths = OwnInstallPaths().ToList();
            _foreignCheckGeneration++;
            _pendingForeignCheck = (ports, ownPaths, _foreignCheckGeneration);
            _foreignCheckTimer.Stop();
            _foreignCheckTimer.Interval = TimeSpan.FromMilliseconds(450);
            _foreignCheckTimer.Start();
        }

        private async void ForeignCheckTick(object sender, EventArgs e)
        {
            // Stopped first so the timer cannot fire again while the probe is awaited.
            _foreignCheckTimer.Stop();
            var (ports, ownPaths, generation) = _pendingForeignCheck;
            if (ports == null) return;

            // The probe runs on the thread pool. The continuation resumes on the dispatcher, so it
            // can update the UI afterwards.
            var conflicts = await Task.Run(() =>
                PortOwnership.FindForeignConflicts(ports, ownPaths));
            // A newer check is already queued and will report instead.
            if (generation != _foreignCheckGeneration) return;   // superseded by a newer value

            // Only the first conflict is shown. The same text, or null to clear it, goes to the
            // shell's port-conflict notice.
            var first = conflicts.FirstOrDefault();
            _foreignCollision = first == null
                ? null
                : $"Port {first.Port} is already in use by {first.Owner}. The service cannot share it.";
            ShowCollisionText();
            _shell.SetPortConflictNotice(_foreignCollision);
        }

        /// <summary>The HTTP/HTTPS listen ports typed for this installation, in either direction.</summary>
        private IEnumerable<int> TypedPorts()
        {
            var pending = _shell.Pending;
            var sides = new[]
            {
                (_shell.Snapshot?.Hub, true),
                (_shell.Snapshot?.Api, false)
            };
            foreach (var (side, isHub) in sides)
            {
                if (side == null || !side.Parseable) continue;
                // Unlike ShowCollisions, only pending-typed HTTP ports are probed, not the port
                // the file already uses.
                var http = isHub ? pending.HubHttpPort : pending.ApiHttpPort;
                if (http != null) yield return http.Value;

                var httpsEnabled = isHub ? pending.HubHttpsEnabled : pending.ApiHttpsEnabled;
                var httpsPort = isHub ? pending.HubHttpsPort : pending.ApiHttpsPort;
                var httpsOn = httpsEnabled ?? side.HttpsEndpoint != null;
                // The default or file HTTPS port is probed only when HTTPS was explicitly enabled
                // in pending. Example: the file has HTTPS on 443 and nothing is pending, so
                // httpsOn is true, but both pending values are null and nothing is yielded.
                if (httpsOn)
                {
                    if (httpsPort != null) yield return httpsPort.Value;
                    else if (httpsEnabled == true) yield return side.HttpsEndpoint?.Port ?? (isHub ? 20589 : 20689);
                }
            }
        }

        /// <summary>
        /// The install directories this installation already installs into. A service running from one
        /// of them is ours, not a foreign owner.
        /// </summary>
        private IEnumerable<string> OwnInstallPaths()
        {
            // Read from the shell's current installation rather than from the constructor
            // argument. Each non-null path is excluded from foreign ownership.
            var installation = _shell.CurrentInstallation;
            if (installation?.Hub?.InstallPath != null) yield return installation.Hub.InstallPath;
            if (installation?.Api?.InstallPath != null) yield return installation.Api.InstallPath;
        }
    }
}
