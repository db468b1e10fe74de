using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Windows;
using HubPaths = Obdenix.HUB.Setup.Tasks.ResolveHubDataPathTask;

namespace Obdenix.HUB.Setup.Pages
{
    public partial class InstallPathsPage : Page
    {
        /// <summary>
        /// Set while the code itself writes a path box, so PathBox_TextChanged does not rerun the
        /// notices in the middle of a reset or during construction.
        /// </summary>
        private bool _rewritingPathBox;
        private string _dataPathPrefill = string.Empty;
        private string _moveCancelledFrom = string.Empty;
        private string _apiMoveCancelledFrom = string.Empty;

        public InstallPathsPage()
        {
            InitializeComponent();

            HubSection.Visibility = App.State.HubInScope ? Visibility.Visible : Visibility.Collapsed;
            ApiSection.Visibility = App.State.ApiInScope ? Visibility.Visible : Visibility.Collapsed;

            // Gespeicherte/übernommene Ziel-Pfade wieder anzeigen: der Benutzer sieht,
            // was er zuvor gewählt hat (bzw. was die Migration erkannt hat).
            _rewritingPathBox = true;
            try
            {
                InstallPathBox.Text = App.State.InstallPath ?? string.Empty;
                ApiInstallPathBox.Text = App.State.ApiInstallPath ?? string.Empty;
            }
            finally { _rewritingPathBox = false; }

            WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);
            UpdateDataSection();
            UpdateExistingInstallNotice();
        }

        private void PathBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the existing-install notice is skipped here; the callers that set this flag
            // refresh the notices themselves.
            if (_rewritingPathBox) return;
            UpdateExistingInstallNotice();
        }

        private void RestoreApiPathBox(string path)
        {
            // The migration offer may be cancelled (folder change in the same visit); the
            // source path then goes back into the box so the cancel message's pointer to
            // "enter the path again" is true again.
            if (ApiInstallPathBox == null || string.IsNullOrEmpty(path)) return;
            _rewritingPathBox = true;
            try { ApiInstallPathBox.Text = path; }
            finally { _rewritingPathBox = false; }
        }

        #region Hub data folder

        private void DataPathBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataPathBox == null) return;
            // Every keystroke is saved in the draft, so the typed value survives leaving the page
            // and returning.
            App.State.Draft.HubDataFolder = DataPathBox.Text ?? string.Empty;
            UpdateNetworkFolderNotice();
            UpdateMigrationNotice();
        }

        private void BrowseDataButton_Click(object sender, RoutedEventArgs e)
        {
            Browse(DataPathBox, "Select the folder Obdenix Hub stores its data in");
        }

        private void UpdateDataSection()
        {
            if (DataSection == null) return;
            bool relevant = App.State.HubInScope
                && (App.State.HubMigrationActive || App.State.HubDataOnlyMigrationActive);
            DataSection.Visibility = relevant ? Visibility.Visible : Visibility.Collapsed;
            if (!relevant) return;

            // The prefill is remembered so TryValidateDataPath can tell a user's choice from the
            // suggestion and store the suggestion as empty.
            _dataPathPrefill = SuggestedDataFolder(CurrentHubPath());
            // Order of precedence: what the user already typed on an earlier visit, then a stored
            // data path, then the suggestion.
            string current = App.State.Draft.HubDataFolderVisited
                ? App.State.Draft.HubDataFolder
                : (string.IsNullOrWhiteSpace(App.State.HubDataPath)
                    ? _dataPathPrefill
                    : App.State.HubDataPath);
            // The visited flag is set before writing the box, so the TextChanged round trip keeps
            // the value instead of treating it as unvisited.
            App.State.Draft.HubDataFolderVisited = true;
            App.State.Draft.HubDataFolder = current ?? string.Empty;
            DataPathBox.Text = current ?? string.Empty;
        }

        #endregion

        private void UpdateExistingInstallNotice()
        {
            if (ExistingInstallNotice == null) return;
            // The migration notice runs first, because it may reset migration decisions that the
            // additional-install check below reads.
            UpdateMigrationNotice();

            // Eine in der Migration erkannte Install zählt nicht: der Hinweis soll reine
            // Aufklärung VOR der Entscheidung sein.
            bool hubAdditional = App.State.HubInScope
                && !App.State.HubMigrationActive
                && IsAdditionalInstall("Software\\Obdenix\\Hub",
                    Services.LegacyInstallRegistry.Hub(), InstallPathBox.Text);
            bool apiAdditional = App.State.ApiInScope
                && !App.State.ApiMigrationActive
                && IsAdditionalInstall("Software\\Obdenix\\Api",
                    Services.LegacyInstallRegistry.Api(), ApiInstallPathBox.Text);

            string message = DescribeAdditionalInstalls(hubAdditional, apiAdditional);
            ExistingInstallNoticeText.Text = message ?? string.Empty;
            ExistingInstallNotice.Visibility = message != null ? Visibility.Visible : Visibility.Collapsed;
            UpdateNetworkFolderNotice();
        }

        private void UpdateNetworkFolderNotice()
        {
            if (NetworkFolderNotice == null) return;

            var affected = new System.Collections.Generic.List<string>();
            if (App.State.HubInScope && InstallPathValidation.IsNetworkPath(InstallPathBox.Text))
                affected.Add("the Obdenix Hub folder");
            if (App.State.ApiInScope && InstallPathValidation.IsNetworkPath(ApiInstallPathBox.Text))
                affected.Add("the Public API folder");
            // The data folder only counts while its section is shown, since a hidden box may hold
            // a stale value.
            if (DataSection != null && DataSection.Visibility == Visibility.Visible
                && InstallPathValidation.IsNetworkPath(DataPathBox?.Text))
                affected.Add("the data folder");

            string message = DescribeNetworkFolders(affected);
            NetworkFolderNoticeText.Text = message ?? string.Empty;
            NetworkFolderNotice.Visibility = message != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Notice for the case where a Hub/API folder is placed on a network share. The services run
        /// as LocalSystem, which authenticates as the computer account — so only a share readable via
        /// the computer account works.
        /// Pure function so the wording can be covered by tests.
        /// </summary>
        internal static string? DescribeNetworkFolders(System.Collections.Generic.IReadOnlyList<string> affected)
        {
            if (affected == null || affected.Count == 0) return null;

            string list = affected.Count == 1
                ? affected[0]
                : string.Join(", ", affected.Take(affected.Count - 1)) + " and " + affected[affected.Count - 1];

            string subject = char.ToUpperInvariant(list[0]) + list.Substring(1);
            return $"{subject} {(affected.Count == 1 ? "is" : "are")} on a network share. "
                 + "Obdenix Hub runs as a Windows service under the LocalSystem account, which reaches the network "
                 + "as this computer's account - not as the account you are running this setup with. Grant that "
                 + "computer account access to the share, and keep the share available at boot: if it is not there "
                 + "when the service starts, the Hub does not start either.";
        }

        /// <summary>
        /// Shows whether the chosen path triggers migration or an in-place update.
        /// </summary>
        private void UpdateMigrationNotice()
        {
            if (MigrationNotice == null) return;

            // Typing the migration's source path back into the Hub box means the move is no longer
            // wanted: the decision is reset and the source is kept in _moveCancelledFrom so the
            // cancel notice can name it.
            if (App.State.HubMigrationActive && PathsEqual(InstallPathBox.Text, App.State.HubMigrateFromPath))
                ResetHubMigrationDecision();
            if (App.State.ApiMigrationActive && App.State.ApiInScope
                && PathsEqual(ApiInstallPathBox.Text, App.State.ApiMigrateFromPath))
                ResetApiMigrationDecision();

            // The data-only move is remembered under the installation path it was offered for;
            // a changed path is a new situation and gets a fresh offer.
            if (App.State.HubDataOnlyMigrationActive
                && !PathsEqual(InstallPathBox.Text, App.State.HubDataMigrateFromPath))
                ResetHubDataOnlyMigrationDecision();

            // The migration offer was cancelled because the folder was changed; once the
            // user enters that source path again, normal behavior returns.
            if (_moveCancelledFrom.Length > 0 && PathsEqual(InstallPathBox.Text, _moveCancelledFrom))
            {
                _moveCancelledFrom = string.Empty;
                _apiMoveCancelledFrom = string.Empty;
            }

            string? message = null;
            // The branches run from most to least specific; an active full move also clears any
            // cancel state, since the cancel notice would contradict it.
            if (App.State.HubMigrationActive && App.State.ApiMigrationActive)
            {
                _moveCancelledFrom = string.Empty;
                _apiMoveCancelledFrom = string.Empty;
                message = $"Obdenix Hub and the Public API will be MOVED here from {App.State.HubMigrateFromPath} "
                        + $"and {App.State.ApiMigrateFromPath}; their data moves to {ChosenDataFolderForNotice()}.";
            }
            else if (App.State.HubMigrationActive)
            {
                _moveCancelledFrom = string.Empty;
                _apiMoveCancelledFrom = string.Empty;
                message = $"Obdenix Hub will be MOVED here from {App.State.HubMigrateFromPath}; "
                        + $"its data moves to {ChosenDataFolderForNotice()}.";
            }
            else if (App.State.HubDataOnlyMigrationActive)
            {
                message = $"The Hub's data will be MOVED out of {App.State.HubDataMigrateFromPath} to "
                        + $"{ChosenDataFolderForNotice()}. The installation itself stays where it is.";
            }
            else if (!App.State.HubMigrationOfferDecided
                     && IsOfferEligible(InstallPathBox.Text, DefaultPaths.DefaultHubInstallPath))
            {
                message = (WizardState.IsIisEraInstall(InstallPathBox.Text)
                              ? "This is the installation's current (IIS-era) location."
                              : "This is the installation's current location, the IIS-era default folder.")
                        + " Clicking Next offers moving it to the recommended " + DefaultPaths.DefaultHubInstallPath + ".";
            }
            else if (_moveCancelledFrom.Length > 0)
            {
                message = DescribeCancelledMove(_moveCancelledFrom, _apiMoveCancelledFrom);
            }
            else
            {
                message = DescribeExistingInstallInPlace(
                    App.State.HubInScope && WizardState.FolderHasDeployedApp(InstallPathBox.Text),
                    App.State.ApiInScope && WizardState.FolderHasDeployedApp(ApiInstallPathBox.Text));
            }

            MigrationNoticeText.Text = message ?? string.Empty;
            MigrationNotice.Visibility = message != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Notice once a migration offer was cancelled by a folder change: the installation becomes
        /// a separate one, and entering the old location again brings the offer back.
        /// </summary>
        internal static string DescribeCancelledMove(string cancelledFrom)
            => DescribeCancelledMove(cancelledFrom, string.Empty);

        /// <summary>
        /// Variant that also names the Public API folder that stays put along with the cancelled Hub move.
        /// </summary>
        internal static string DescribeCancelledMove(string cancelledFrom, string apiCancelledFrom)
        {
            string apiNote = string.IsNullOrEmpty(apiCancelledFrom)
                ? string.Empty
                : $"The Public API is moved only together with the Hub, so it stays in {apiCancelledFrom} too. ";
            return $"The move from {cancelledFrom} was cancelled because the installation folder was changed. " +
                   $"Obdenix Hub will be installed in the folder above as a separate installation, and " +
                   $"the existing one stays in {cancelledFrom}. {apiNote}" +
                   $"Enter {cancelledFrom} again to be offered the move once more.";
        }

        /// <summary>
        /// The plain in-place notice when no migration offer is made: nothing for a fresh
        /// folder, a notice for either deployed app folder (Hub or API alone) or both.
        /// </summary>
        internal static string? DescribeExistingInstallInPlace(bool hubExisting, bool apiExisting)
        {
            if (hubExisting && apiExisting) return "Existing installations were detected at these locations. They will be updated in place.";
            if (hubExisting) return "An existing Obdenix Hub installation was detected at this location. It will be updated in place.";
            if (apiExisting) return "An existing Public API installation was detected at this location. It will be updated in place.";
            return null;
        }

        /// <summary>
        /// The folder the move-notice points the data at: what the user typed into the data
        /// box, or the derived suggestion when that field is not visible (yet).
        /// </summary>
        private string ChosenDataFolderForNotice()
        {
            // A blank or hidden data box falls back to the suggestion for the current Hub path,
            // matching what validation stores as empty.
            string chosen = DataSection != null && DataSection.Visibility == Visibility.Visible
                ? (DataPathBox?.Text ?? string.Empty).Trim()
                : string.Empty;
            return chosen.Length > 0 ? chosen : SuggestedDataFolder(CurrentHubPath());
        }

        /// <summary>
        /// The recommended data location for one program folder, derived from the folder's own
        /// name below the default data root.
        /// </summary>
        private static string SuggestedDataFolder(string installPath)
            => Path.Combine(DefaultPaths.DefaultDataRoot, HubPaths.LeafBase(installPath));

        /// <summary>The Hub's current or target program folder, as already typed or picked.</summary>
        private string CurrentHubPath()
            => (InstallPathBox?.Text ?? string.Empty).Trim() is { Length: > 0 } typed ? typed : (App.State.InstallPath ?? string.Empty);

        /// <summary>
        /// A migration offer was cancelled: clear the migration mode so the setup keeps its
        /// hands off the old location, and reset what goes with it (the data folder, the
        /// old-folder removal and the chosen service endpoints).
        /// </summary>
        private void ResetHubMigrationDecision()
        {
            // The source is kept before it is cleared, so the cancel notice can still name it.
            _moveCancelledFrom = App.State.HubMigrateFromPath ?? string.Empty;
            App.State.HubMigrateFromPath = string.Empty;
            App.State.HubMigrationOfferDecided = false;
            // The API move only exists together with the Hub move, so it is cancelled here too and
            // its source path goes back into the API box.
            if (App.State.ApiMigrationActive)
            {
                // API moves along with the Hub, so its source goes back into the box too —
                // the cancel message's "enter this path again" needs it there either way.
                _apiMoveCancelledFrom = App.State.ApiMigrateFromPath ?? string.Empty;
                RestoreApiPathBox(_apiMoveCancelledFrom);
                ResetApiMigrationDecision();
            }
            // The data folder was derived for the migration target; clearing it and the visited
            // flag lets UpdateDataSection hide or re-prefill the section.
            App.State.HubDataPath = string.Empty;
            App.State.Draft.HubDataFolderVisited = false;
            App.State.Draft.HubDataFolder = string.Empty;
            UpdateDataSection();
            // Old-folder removal is shared by both moves; it is turned off only once neither move
            // is active.
            if (!App.State.ApiMigrationActive)
                App.State.RemoveOldFolders = false;
            App.State.HubSelectedIisEndpoints = null;
            App.State.HubServiceConfigVisited = false;
        }

        /// <summary>
        /// The data-only move was cancelled because the path changed: the mode stays off and
        /// the data step considers itself unvisited.
        /// </summary>
        private void ResetHubDataOnlyMigrationDecision()
        {
            Services.LogService.Log("Data-folder move cancelled — the installation folder was changed.");
            App.State.HubDataMigrateFromPath = string.Empty;
            App.State.HubDataOfferDecidedForPath = string.Empty;
            App.State.HubDataPath = string.Empty;
            App.State.Draft.HubDataFolderVisited = false;
            App.State.Draft.HubDataFolder = string.Empty;
            UpdateDataSection();
        }

        private void ResetApiMigrationDecision()
        {
            App.State.ApiMigrateFromPath = string.Empty;
            App.State.ApiMigrationOfferDecided = false;
            // Same rule as in the Hub reset: removal stays on while the Hub move still needs it.
            if (!App.State.HubMigrationActive)
                App.State.RemoveOldFolders = false;
            App.State.ApiSelectedIisEndpoints = null;
            App.State.ApiServiceConfigVisited = false;
        }

        /// <summary>
        /// Offers the move to the recommended locations when the chosen folder is a legacy one.
        /// Only the actual decision is remembered (<see cref="WizardState.HubMigrationOfferDecided"/>),
        /// never every folder change. Returns true if the offer was accepted and the path was
        /// repointed to the recommended default.
        /// </summary>
        private bool OfferMigrationIfLegacyDefault(ref string hubPath, ref string apiPath)
        {
            // The API is offered together with the Hub only; an eligible API folder beside an
            // ineligible Hub folder gets no offer.
            bool hubEligible = App.State.HubInScope && !App.State.HubMigrationOfferDecided
                && IsOfferEligible(hubPath, DefaultPaths.DefaultHubInstallPath);
            bool apiEligible = hubEligible && App.State.ApiInScope && !App.State.ApiMigrationOfferDecided
                && IsOfferEligible(apiPath, DefaultPaths.DefaultApiInstallPath);
            if (!hubEligible) return false;

            string hubFrom = hubPath;
            string apiFrom = apiPath;
            string scopeWhat = apiEligible
                ? $"Obdenix Hub and the Public API currently live in the IIS-era {(WizardState.IsIisEraInstall(hubFrom) ? "locations" : "default folders")} {hubFrom} and {apiFrom}."
                : $"Obdenix Hub currently lives in the IIS-era {(WizardState.IsIisEraInstall(hubFrom) ? "location" : "default folder")} {hubFrom}.";

            string question = scopeWhat
                + "\n\nMove to the recommended locations?\n\n"
                + "    Programs:  " + DefaultPaths.DefaultHubInstallPath
                    + (apiEligible ? "\n                       " + DefaultPaths.DefaultApiInstallPath : string.Empty) + "\n"
                + "    Data:          " + SuggestedDataFolder(DefaultPaths.DefaultHubInstallPath) + "\n\n"
                + "The folders are filled in behind this dialog and can be changed before the "
                + "installation starts.\n\n"
                + "The installation keeps its service, ports, certificates and database. "
                + "Choosing No updates it in place, exactly as before.";

            bool accepted = ConfirmDialog.Confirm(Window.GetWindow(this),
                "Move to the recommended location?", question);
            // Both decided flags are set whatever the answer, so Next shows the dialog only once;
            // a decline updates in place.
            _moveCancelledFrom = string.Empty;
            _apiMoveCancelledFrom = string.Empty;
            App.State.HubMigrationOfferDecided = true;
            if (apiEligible) App.State.ApiMigrationOfferDecided = true;
            if (!accepted)
            {
                Services.LogService.Log("Migration offer declined — updating in place.");
                UpdateMigrationNotice();
                return false;
            }

            // The migrate-from path is set before the box text changes, because the TextChanged
            // handler runs UpdateMigrationNotice and must already see the migration as active and
            // the box no longer equal to the source.
            App.State.HubMigrateFromPath = hubFrom;
            hubPath = DefaultPaths.DefaultHubInstallPath;
            InstallPathBox.Text = hubPath;
            App.State.InstallPath = hubPath;
            if (apiEligible)
            {
                App.State.ApiMigrateFromPath = apiFrom;
                apiPath = DefaultPaths.DefaultApiInstallPath;
                ApiInstallPathBox.Text = apiPath;
                App.State.ApiInstallPath = apiPath;
            }

            Services.LogService.Log("Migration accepted: Hub " + App.State.HubMigrateFromPath + " -> " + hubPath
                + (apiEligible ? "; API " + App.State.ApiMigrateFromPath + " -> " + apiPath : string.Empty));

            // Ask whether to remove the old folder(s) after the migration. Declined keeps them
            // (only empty of binaries afterwards); accepted means "everything below must go".
            int stranded = CountUnexpectedTopLevelItems(hubFrom)
                         + (apiEligible ? CountUnexpectedTopLevelItems(apiFrom) : 0);
            string strandedWarning = stranded > 0
                ? "\n\n" + (apiEligible ? "The folders" : "The folder") + $" currently contain{(apiEligible ? string.Empty : "s")} {stranded} item(s) not created by Obdenix Hub."
                : string.Empty;
            string removal = "Remove the old folder" + (apiEligible ? "s" : string.Empty) + " after the move?\n\n"
                + "    " + hubFrom + (apiEligible ? "\n    " + apiFrom : string.Empty) + "\n\n"
                + "This deletes everything remaining in the folder" + (apiEligible ? "s" : string.Empty) + ", including any files you placed there yourself."
                + strandedWarning + "\n\n"
                + "Choosing No keeps the folder" + (apiEligible ? "s" : string.Empty) + "; you can delete " + (apiEligible ? "them" : "it") + " later at any time.";
            App.State.RemoveOldFolders = ConfirmDialog.Confirm(Window.GetWindow(this),
                "Remove the old folder?", removal);
            Services.LogService.Log(App.State.RemoveOldFolders
                ? "Old folder removal: accepted."
                : "Old folder removal: declined — the old folder will be kept.");

            // The method returns true after the paths are repointed, so the caller stays on the
            // page and the user can review the filled-in folders before pressing Next again.
            UpdateDataSection();
            UpdateExistingInstallNotice();
            return true;
        }

        /// <summary>
        /// Offers moving the Hub's data out of its program folder when that folder still holds
        /// it. The offer is made once per folder. Returns true if the offer was accepted.
        /// </summary>
        private async Task<bool> OfferDataMigrationIfDataInInstallFolderAsync(string hubPath)
        {
            // During a full move the data moves anyway, so no separate data offer is made.
            if (!App.State.HubInScope || App.State.HubMigrationActive) return false;
            if (PathsEqual(hubPath, App.State.HubDataOfferDecidedForPath)) return false;
            // The cheap synchronous checks come first; the disk probe, which may wait on a share,
            // runs only if these pass.
            if (!IsDataOnlyOfferPossible(hubPath)) return false;

            bool eligible = await IsDataOnlyOfferEligibleAsync(hubPath).ConfigureAwait(true);
            if (!eligible) return false;

            string dataFrom = hubPath;
            string dataTo = SuggestedDataFolder(dataFrom);
            string question = $"Obdenix Hub stores its data inside its own program folder ({dataFrom}).\n\n"
                + "Move the data to the recommended location?\n\n"
                + $"    Data:          {dataTo}\n\n"
                + "The data folder is filled in behind this dialog and can be changed before the "
                + "installation starts.\n\n"
                + "Files, Hub Flows, box update packages and hosted Web Runtimes move; the program folder, "
                + "the service, the ports, the certificates and the database stay exactly as they are. "
                + "Choosing No keeps the data where it is.";

            // Remember the decision per folder BEFORE asking, so the question is not asked
            // again for the same folder.
            App.State.HubDataOfferDecidedForPath = dataFrom;

            bool accepted = ConfirmDialog.Confirm(Window.GetWindow(this),
                "Move the Hub's data out of the program folder?", question);
            if (!accepted)
            {
                Services.LogService.Log("Data-folder move declined — the Hub's data stays in " + dataFrom + ".");
                UpdateMigrationNotice();
                return false;
            }

            App.State.HubDataMigrateFromPath = dataFrom;
            Services.LogService.Log($"Data-folder move accepted: {dataFrom} -> {dataTo}.");
            UpdateDataSection();
            UpdateMigrationNotice();
            return true;
        }

        /// <summary>
        /// The migration offer is only made for a legacy location: a non-empty path that is an
        /// IIS-era installation (<see cref="WizardState.IsIisEraInstall"/>) or lies in the legacy
        /// default location (<see cref="WizardState.IsInLegacyDefaultLocation"/>), that is not the
        /// recommended target itself, and that is on the data root volume.
        /// </summary>
        internal static bool IsOfferEligible(string chosenPath, string recommendedDefault)
        {
            // Whitespace, a non-legacy folder or the target itself are never offered; a folder on
            // another volume than the data root is not offered either.
            if (string.IsNullOrWhiteSpace(chosenPath)) return false;
            if (!WizardState.IsIisEraInstall(chosenPath)
                && !WizardState.IsInLegacyDefaultLocation(chosenPath))
                return false;
            if (PathsEqual(chosenPath, recommendedDefault)) return false;
            return WizardState.OnDataRootVolume(chosenPath);
        }

        /// <summary>
        /// The data-only offer's conditions: the offer is possible
        /// (<see cref="IsDataOnlyOfferPossible"/>) and the folder holds managed data folders.
        /// </summary>
        internal static bool IsDataOnlyOfferEligible(string chosenPath)
            => IsDataOnlyOfferPossible(chosenPath)
               && WizardState.HoldsManagedDataFolders(chosenPath);

        /// <summary>
        /// The chosen path holds a deployed instance (<see cref="WizardState.FolderHasDeployedApp"/>),
        /// does not qualify for the full migration offer and lies on the data root volume.
        /// </summary>
        internal static bool IsDataOnlyOfferPossible(string chosenPath)
            => !string.IsNullOrWhiteSpace(chosenPath)
               && WizardState.FolderHasDeployedApp(chosenPath)
               && !IsOfferEligible(chosenPath, DefaultPaths.DefaultHubInstallPath)
               && WizardState.OnDataRootVolume(chosenPath);

        /// <summary>
        /// The on-disk probe, bounded by <see cref="HubDataFolderProbe.Timeout"/>. On expiry the
        /// decision falls back to the folder names, and the running probe keeps its token source
        /// until it returns.
        /// </summary>
        private static async Task<bool> IsDataOnlyOfferEligibleAsync(string chosenPath)
        {
            if (!IsDataOnlyOfferPossible(chosenPath)) return false;
            string dataTarget = SuggestedDataFolder(chosenPath);
            var timeout = new CancellationTokenSource(HubDataFolderProbe.Timeout);
            var probe = HubDataFolderProbe.InspectAsync(chosenPath, dataTarget, timeout.Token);
            var elapsed = Task.Delay(HubDataFolderProbe.Timeout);
            // The probe and a plain delay of the same length race; whichever finishes first
            // decides. The delay guards against a probe that ignores its token and keeps waiting
            // on a slow share.
            if (await Task.WhenAny(probe, elapsed).ConfigureAwait(true) == probe)
            {
                var verdict = await probe.ConfigureAwait(true);
                timeout.Dispose();
                // An inconclusive verdict falls back to the folder names, the same answer the
                // timeout path gives.
                return verdict switch
                {
                    HubDataFolderProbe.Verdict.HoldsDataToMove => true,
                    HubDataFolderProbe.Verdict.NothingToMove => false,
                    _ => WizardState.HoldsManagedDataFolders(chosenPath),
                };
            }
            Services.LogService.Log($"Data-folder probe did not answer within {HubDataFolderProbe.Timeout.TotalSeconds:0} s — falling back to the folder names on disk.");
            // The running probe still uses the token source: it must not be disposed
            // while it runs. The continuation disposes it once the probe returns.
            timeout.Cancel();
            // TaskScheduler.Default keeps the disposal off the UI thread, so it does not depend on
            // the page still pumping messages.
            probe.ContinueWith(_ => timeout.Dispose(), TaskScheduler.Default);
            return WizardState.HoldsManagedDataFolders(chosenPath);
        }

        /// <summary>
        /// Counts items in a folder that do not belong to a Obdenix Hub installation folder —
        /// the content that would be lost with the folder after a move. Top-level subfolders
        /// count unless their name is a known one; top-level files count unless their extension
        /// is a known application extension (.dll/.exe/.pdb/.json/.xml/.config) or the
        /// <c>.migrated</c> marker.
        /// Returns 0 for missing folders.
        /// </summary>
        internal static int CountUnexpectedTopLevelItems(string path)
        {
            // Any I/O failure, such as denied access, yields 0, so the removal question just omits
            // the warning.
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) return 0;
                var knownFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "wwwroot", "ClientApp", "DataBase", "Email", "Certificates",
                    "RuntimeService", "ObdenixRuntimeWeb", "runtimes", "logs", "Uninstall", "Update",
                    "ObdenixHubFlows", "ObdenixHubWebRuntimes",
                    "HubFileStorage",
                };
                var knownFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    ".dll", ".exe", ".pdb", ".json", ".xml", ".config", ".migrated",
                };

                int count = 0;
                foreach (string folder in Directory.EnumerateDirectories(path))
                    if (!knownFolders.Contains(Path.GetFileName(folder))) count++;
                foreach (string file in Directory.EnumerateFiles(path))
                {
                    // Path.GetExtension returns only the last extension, so "a.backup.json" counts
                    // as known; a file without an extension gets "" and counts.
                    if (knownFileExtensions.Contains(Path.GetExtension(file))) continue;
                    count++;
                }
                return count;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Notice listing installations already present under the chosen path(s), so the user
        /// knows a second instance is being created. Pure function for testability.
        /// </summary>
        internal static string? DescribeAdditionalInstalls(bool hubIsAdditional, bool apiIsAdditional)
        {
            if (!hubIsAdditional && !apiIsAdditional) return null;
            string what = hubIsAdditional && apiIsAdditional
                ? "Obdenix Hub and the Obdenix Hub Api"
                : (hubIsAdditional ? "Obdenix Hub" : "Obdenix Hub Api");
            return $"Already installed instances of the {what} have been found. " +
                   "Installing it in a new folder creates an additional instance that runs independently. " +
                   "To avoid conflicts, a separate database and separate ports must be used.";
        }

        /// <summary>
        /// Collects the registered installations under <paramref name="registryRoot"/> plus the
        /// legacy registration (<see cref="LegacyInstallRegistry"/>) and checks the path against them.
        /// </summary>
        private static bool IsAdditionalInstall(string registryRoot,
            LegacyInstallRegistry.LegacyEntry? legacy, string? rawPath)
        {
            // The legacy entry is given an empty first field, since it only matters through its
            // install path.
            var installed = new List<InstallIdService.InstalledEntry>(InstallIdService.Enumerate(registryRoot));
            if (legacy is { } l && !string.IsNullOrWhiteSpace(l.InstallPath))
                installed.Add(new InstallIdService.InstalledEntry(string.Empty, l.InstallPath, l.Version, l.LastWriteUtc));
            return IsAdditionalInstall(installed, rawPath);
        }

        /// <summary>A path is "additional" when installations exist, the folder holds no deployed
        /// app and no registered installation (<see cref="InstallIdService.Enumerate"/>) points at it.</summary>
        internal static bool IsAdditionalInstall(
            IReadOnlyList<InstallIdService.InstalledEntry> installed, string? rawPath)
        {
            // Trailing backslashes are trimmed so "C:\Hub\" and "C:\Hub" are treated as one
            // folder; with no installations anywhere nothing is "additional".
            string p = (rawPath ?? string.Empty).Trim().TrimEnd('\\');
            if (string.IsNullOrEmpty(p)) return false;
            if (installed == null || installed.Count == 0) return false;

            // A folder already holding a deployed app is an update, not an additional instance.
            if (WizardState.FolderHasDeployedApp(p)) return false;
            foreach (var entry in installed)
                if (PathsEqual(entry.InstallPath, p)) return false;
            return true;
        }

        private static bool PathsEqual(string? a, string? b)
        {
            if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b)) return false;
            try
            {
                // GetFullPath resolves relative segments such as "..", and the compare ignores
                // case; malformed paths compare unequal instead of throwing.
                return string.Equals(Path.GetFullPath(a).TrimEnd('\\'),
                                     Path.GetFullPath(b).TrimEnd('\\'),
                                     StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        private void BrowseHubButton_Click(object sender, RoutedEventArgs e)
        {
            Browse(InstallPathBox, "Select the Obdenix Hub installation folder");
        }

        private void BrowseApiButton_Click(object sender, RoutedEventArgs e)
        {
            Browse(ApiInstallPathBox, "Select the Obdenix Hub Public API installation folder");
        }

        private static void Browse(System.Windows.Controls.TextBox target, string description)
        {
            using var dlg = new FolderBrowserDialog
            {
                SelectedPath = SafePath(target.Text),
                ShowNewFolderButton = true,
                Description = description
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                target.Text = dlg.SelectedPath;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back is ignored while Next's async work runs, so the page cannot navigate away in
            // the middle of a dialog or probe.
            if (_nextRunning) return;
            if (NavigationService?.CanGoBack == true) NavigationService.GoBack();
        }

        private bool _nextRunning;

        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard blocks a second Next while awaiting; async void is the event-handler form,
            // and the finally clears the flag even on an early return.
            if (_nextRunning) return;
            _nextRunning = true;
            try { await RunNextAsync(); }
            finally { _nextRunning = false; }
        }

        /// <summary>
        /// The on-disk probes may wait on a network share for seconds: the wizard stays on this
        /// page and says so, with the navigation buttons locked until the probe returns.
        /// </summary>
        private void SetProbeBusy(bool busy, string? message)
        {
            if (NextButton != null) NextButton.IsEnabled = !busy;
            if (BackButton != null) BackButton.IsEnabled = !busy;
            if (StatusText != null) StatusText.Text = message ?? string.Empty;
        }

        private async System.Threading.Tasks.Task RunNextAsync()
        {
            string? hubPath = null, apiPath = null;

            if (App.State.HubInScope && !TryValidate(InstallPathBox.Text, "the Obdenix Hub", out hubPath)) return;
            if (App.State.ApiInScope && !TryValidate(ApiInstallPathBox.Text, "the Public API", out apiPath)) return;

            // Folders that OVERLAP — not "contain" in any one direction. Removing or updating
            // either product replaces its folder with everything in it, so nesting or equality
            // would take the other product with it.
            if (hubPath != null && apiPath != null)
            {
                // Both directions are checked, so equal folders are caught by the first check.
                if (InstallPathValidation.IsInsideInstallFolder(apiPath, new[] { hubPath }, out string ancestor))
                {
                    StatusText.Text = "The Public API folder must not be the Obdenix Hub folder or a folder inside it - " +
                                      "removing or updating the Hub replaces its folder with everything in it. Choose a folder " +
                                      "outside " + hubPath + ".";
                    return;
                }
                if (InstallPathValidation.IsInsideInstallFolder(hubPath, new[] { apiPath }, out ancestor))
                {
                    StatusText.Text = "The Obdenix Hub folder must not be inside the Public API folder - " +
                                      "removing or updating the Public API replaces its folder with everything in it. Choose a folder " +
                                      "outside " + apiPath + ".";
                    return;
                }
            }

            StatusText.Text = string.Empty;

            // Migration offer for a legacy location: only an explicit decision is remembered.
            if (OfferMigrationIfLegacyDefault(ref hubPath, ref apiPath))
                return;

            bool dataOnlyAccepted = false;
            SetProbeBusy(true, "Checking where this installation stores its data...");
            // hubPath may be null when the Hub is out of scope; the offer returns false at its
            // scope check before using it.
            try { dataOnlyAccepted = await OfferDataMigrationIfDataInInstallFolderAsync(hubPath!); }
            finally { SetProbeBusy(false, null); }
            // An accepted data move also stops here, so the now-visible data section can be
            // reviewed first.
            if (dataOnlyAccepted) return;

            if (App.State.HubMigrationActive && !TryValidateMoveTarget(
                    hubPath!, App.State.HubMigrateFromPath, "The Obdenix Hub folder")) return;
            if (App.State.ApiMigrationActive && App.State.ApiInScope && !TryValidateMoveTarget(
                    apiPath!, App.State.ApiMigrateFromPath, "The Public API folder")) return;

            // Cross check: the chosen Hub folder must stay outside the API migration's source
            // folder (and vice versa), or removing the old folder takes the installation with it.
            if (App.State.HubInScope && App.State.ApiMigrationActive && !TryValidateMoveTarget(
                    hubPath!, App.State.ApiMigrateFromPath, "The Obdenix Hub folder", "Public API")) return;
            if (App.State.ApiInScope && App.State.HubMigrationActive && !TryValidateMoveTarget(
                    apiPath!, App.State.HubMigrateFromPath, "The Public API folder", "Obdenix Hub")) return;

            // Data validation runs after the move checks because it reads the migrate-from paths
            // to enforce the same-drive rule.
            if (!TryValidateDataPath(hubPath, apiPath, out string hubData)) return;
            App.State.HubDataPath = hubData;

            if (App.State.HubInScope)
            {
                App.State.InstallPath = hubPath!;
                Services.LogService.Log("Hub install path set to: " + hubPath);
                // The target is resolved only after the install path is stored, since it reads
                // from the path.
                App.State.ResolveHubTargetFromPath();
            }
            if (App.State.ApiInScope)
            {
                App.State.ApiInstallPath = apiPath!;
                Services.LogService.Log("API install path set to: " + apiPath);
                App.State.ResolveApiTargetFromPath();
            }

            // Runs last, once InstallPath and the resolved installed versions reflect the chosen
            // folders.
            if (!ConfirmSameVersionUpdate()) return;

            // Reinstall/update on an existing installation keeps the registered service endpoints.
            InstallRunner.ReuseExistingEndpointConfigOnUpdate();

            NavigationService?.Navigate(WizardNavigator.AfterInstallPaths());
        }

        /// <summary>
        /// Picking a folder where the same version is already installed would replace the
        /// program files with identical ones while the program is stopped: ask first.
        /// </summary>
        private bool ConfirmSameVersionUpdate()
        {
            string setupVersion = App.SetupInfo.ProductVersion;
            var affected = new List<string>();
            if (App.State.HubInScope && SameVersion(App.State.InstalledHubVersion, setupVersion))
                affected.Add($"Obdenix Hub {setupVersion} is already installed in \"{App.State.InstallPath}\".");
            if (App.State.ApiInScope && SameVersion(App.State.InstalledApiVersion, setupVersion))
                affected.Add($"Obdenix Hub Public API {setupVersion} is already installed in \"{App.State.ApiInstallPath}\".");
            if (affected.Count == 0) return true;
            string question = string.Join(Environment.NewLine, affected)
                + Environment.NewLine + Environment.NewLine
                + "This setup installs exactly the same version, so the update would not change the program "
                + "version — the running program is stopped while its files are replaced by identical ones."
                + Environment.NewLine + Environment.NewLine + "Do you want to continue anyway?";
            Services.LogService.Log("Same-version installation detected — asking the user whether to continue.");
            return ConfirmDialog.Confirm(Window.GetWindow(this),
                "The same version is already installed", question);
        }

        /// <summary>
        /// Version equality for the same-version warning: versions parse through
        /// <see cref="Version"/> (so formatting differences do not matter), anything else
        /// compares literally. Empty installed version (undetectable) never matches.
        /// </summary>
        internal static bool SameVersion(string? installedVersion, string setupVersion)
        {
            if (string.IsNullOrWhiteSpace(installedVersion) || string.IsNullOrWhiteSpace(setupVersion)) return false;
            if (Version.TryParse(installedVersion.Trim(), out var installed)
                && Version.TryParse(setupVersion.Trim(), out var setup))
                return installed == setup;
            return string.Equals(installedVersion.Trim(), setupVersion.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Explains why a chosen folder overlaps the folder a move starts from,
        /// or <c>null</c> when the folders are unproblematic (null/empty input included).
        /// The old folder is removed after a move, which would take an overlapping target with it.
        /// </summary>
        internal static string? DescribeOverlappingMoveTarget(string? target, string? source, string label)
            => DescribeOverlappingMoveTarget(target, source, label, otherProduct: null);

        /// <summary>
        /// The cross-move case: the installation being moved out of the source folder is
        /// another product, so an equal folder is refused too.
        /// </summary>
        internal static string? DescribeOverlappingMoveTarget(string? target, string? source, string label,
            string? otherProduct)
        {
            if (string.IsNullOrWhiteSpace(target) || string.IsNullOrWhiteSpace(source)) return null;

            string tail = otherProduct == null
                ? "which this installation is being moved out of"
                : "which the " + otherProduct + " is being moved out of";

            // For the same product an equal folder is allowed: that is an update in place, not a
            // move into its own source.
            if (PathsEqual(target, source))
                return otherProduct == null ? null : $"{label} must not be {source}, {tail}. The old folder is removed after the move. Choose another folder.";
            if (InstallPathValidation.IsInsideInstallFolder(target, new[] { source }, out string ancestor))
                return $"{label} must not be inside {source}, {tail}. The old folder is removed " +
                       "after the move. Choose a folder outside it.";
            // The target must not contain the source either: removing the source is fine, but the
            // target would then wrap the old folder's leftovers.
            if (InstallPathValidation.IsInsideInstallFolder(source, new[] { target }, out ancestor))
                return $"{label} must not contain {source}, {tail}. The old folder is removed " +
                       "after the move. Choose a folder beside it.";
            return null;
        }

        private bool TryValidateMoveTarget(string target, string source, string label, string? otherProduct = null)
        {
            string? detail = DescribeOverlappingMoveTarget(target, source, label, otherProduct);
            if (detail == null) return true;
            StatusText.Text = detail;
            return false;
        }

        /// <summary>
        /// The Hub's own data folder (only when the data section is shown): it must be an absolute
        /// path outside protected folders and any installation folder, on an available drive,
        /// reachable, and on the same drive as the data being moved. A folder equal to the
        /// suggested prefill is returned as empty.
        /// </summary>
        private bool TryValidateDataPath(string hubPath, string apiPath, out string chosen)
        {
            chosen = string.Empty;
            if (DataSection == null || DataSection.Visibility != Visibility.Visible)
                return true;

            string raw = (DataPathBox.Text ?? string.Empty).Trim();
            if (raw.Length == 0)
            {
                StatusText.Text = "Please choose a data folder for Obdenix Hub.";
                return false;
            }
            string path = InstallPathValidation.NormalizeTrailingSeparator(raw);
            try
            {
                if (!Path.IsPathFullyQualified(path))
                {
                    StatusText.Text = "The data folder must be an absolute path (for example, "
                        + Path.Combine(DefaultPaths.DefaultDataRoot, "ObdenixHub") + ").";
                    return false;
                }
                // The path is canonicalised here so the later prefix and volume comparisons work
                // on resolved segments.
                path = InstallPathValidation.NormalizeTrailingSeparator(Path.GetFullPath(path));
            }
            catch (Exception ex)
            {
                StatusText.Text = "Invalid data folder: " + ex.Message;
                return false;
            }

            // Safeguards first: the unusable-drive and share-unreachable notices are only
            // worth showing for folders the Hub may live in at all.
            if (InstallPathValidation.IsProtectedDataPath(path, out string protectedFolder))
            {
                StatusText.Text = $"The data folder must not be inside {protectedFolder}. "
                    + $"Choose another location, for example {Path.Combine(DefaultPaths.DefaultDataRoot, "ObdenixHub")}.";
                return false;
            }
            if (InstallPathValidation.DriveIsUnavailable(path, out string missingDrive))
            {
                StatusText.Text = $"Drive {missingDrive} is not available on this computer, so the Hub's data "
                    + $"cannot be stored there. Choose a folder on an available drive, for example "
                    + $"{Path.Combine(DefaultPaths.DefaultDataRoot, "ObdenixHub")}.";
                return false;
            }
            // The share probe is limited to 3000 ms so an unreachable server cannot freeze the
            // wizard for long.
            if (InstallPathValidation.ProbeNetworkShare(path, out string unreachableShare, 3000)
                == InstallPathValidation.NetworkShare.Unusable)
            {
                StatusText.Text = $"The network folder {unreachableShare} cannot be reached from this computer, so the Hub's "
                    + "data cannot be stored there. Check that the server and the share exist and that "
                    + $"you may write to them, or choose a local folder, for example "
                    + $"{Path.Combine(DefaultPaths.DefaultDataRoot, "ObdenixHub")}.";
                return false;
            }

            // The Hub's own data folder must not live inside any installation folder: an
            // update replaces the installation folder, which would take the data with it.
            if (InstallPathValidation.IsInsideInstallFolder(path, new[] { hubPath, apiPath }, out string installAncestor))
            {
                StatusText.Text = "The data folder must not be inside an installation folder - an update "
                    + "replaces that folder. Choose a location outside " + installAncestor + ".";
                return false;
            }

            // The data move copies the files and removes the originals afterwards; moving
            // across drives is refused.
            string? dataSource = App.State.HubMigrationActive
                ? App.State.HubMigrateFromPath
                : (App.State.HubDataOnlyMigrationActive ? App.State.HubDataMigrateFromPath : null);
            if (!string.IsNullOrEmpty(dataSource)
                && InstallPathValidation.OnDifferentVolume(path, dataSource))
            {
                StatusText.Text = "The data folder must be on the same drive as the data being moved ("
                    + dataSource + ") - this installer version cannot move data across drives.";
                return false;
            }

            // Only the user's own decision survives: a folder equal to the prefill (the suggested
            // folder) is the default and means "nothing chosen".
            chosen = PathsEqual(path, _dataPathPrefill) ? string.Empty : path;
            return true;
        }

        private bool TryValidate(string raw, string productLabel, out string normalized)
        {
            // Trimming the trailing separator before the empty check means a blank or
            // separator-only entry is rejected with the "please choose" message.
            normalized = InstallPathValidation.NormalizeTrailingSeparator(raw);
            if (string.IsNullOrEmpty(normalized))
            {
                StatusText.Text = $"Please choose an installation folder for {productLabel}.";
                return false;
            }

            try
            {
                if (!Path.IsPathFullyQualified(normalized))
                {
                    StatusText.Text = $"The installation path for {productLabel} must be an absolute path " +
                                      $"(for example, {DefaultPaths.DefaultHubInstallPath}).";
                    return false;
                }
                // Full path canonicalization; an exception means the path is malformed.
                _ = Path.GetFullPath(normalized);
            }
            catch (Exception ex)
            {
                StatusText.Text = "Invalid path: " + ex.Message;
                return false;
            }

            if (InstallPathValidation.IsProtectedSystemPath(normalized, out string protectedFolder))
            {
                StatusText.Text = $"The installation path for {productLabel} must not be inside {protectedFolder}. " +
                                  $"Choose another location, for example {DefaultPaths.DefaultHubInstallPath}.";
                return false;
            }

            if (InstallPathValidation.DriveIsUnavailable(normalized, out string missingDrive))
            {
                // Installing on a drive that does not exist would only fail much later;
                // the wizard refuses to start such an installation at all.
                StatusText.Text = $"Drive {missingDrive} is not available on this computer, so {productLabel} " +
                                  $"cannot be installed there. Choose a folder on an available drive, " +
                                  $"for example {DefaultPaths.DefaultHubInstallPath}.";
                return false;
            }

            if (InstallPathValidation.ProbeNetworkShare(normalized, out string unreachableShare, 3000)
                == InstallPathValidation.NetworkShare.Unusable)
            {
                // Surfaces a concrete mistake (typo'd server, missing share, no write access)
                // before the installation starts. Bounded by a timeout.
                StatusText.Text = $"The network folder {unreachableShare} cannot be reached from this computer, so {productLabel} " +
                                  $"cannot be installed there. Check that the server and the share exist and that you " +
                                  $"may write to them, or choose a local folder, " +
                                  $"for example {DefaultPaths.DefaultHubInstallPath}.";
                return false;
            }

            return true;
        }

        private static string SafePath(string? p)
        {
            try
            {
                // Falls back to Program Files when the box is blank, the folder and its parent are
                // missing, or the path is malformed, so the dialog always opens at an existing
                // folder.
                if (string.IsNullOrEmpty(p))
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (Directory.Exists(p)) return p;
                var parent = Path.GetDirectoryName(p);
                return Directory.Exists(parent) ? parent! : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            catch { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }
    }
}
