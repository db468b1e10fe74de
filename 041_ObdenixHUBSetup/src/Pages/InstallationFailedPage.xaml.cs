/*
 * Builds the wizard's failure page. The constructor fills in the error text, switches the title
 * and headline when the service only failed to start on its port, and fills the summary from
 * BuildSummary using the shared wizard state, the log path and the services ServiceStartGuard
 * reports as held. BuildSummary picks one of three lead paragraphs, then appends a database note,
 * an optional backup restore-point line and a migration note. Closing the page shuts the
 * application down with exit code -1.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Pages
{
    public partial class InstallationFailedPage : Page
    {
        /// <summary>
        /// Chains with a null message, so the generic unexpected-error text is shown.
        /// </summary>
        public InstallationFailedPage() : this(null, false) { }

        public InstallationFailedPage(string? errorMessage) : this(errorMessage, false) { }

        /// <param name="servicePortBlocked">
        /// True when the installed service could not start because its port is not available.
        /// The page then explains that the installation itself stays on the machine.
        /// </param>
        public InstallationFailedPage(string? errorMessage, bool servicePortBlocked)
        {
            InitializeComponent();
            // A null, empty or whitespace-only message falls back to the generic text. The
            // null-forgiving operator holds because IsNullOrWhiteSpace has already ruled out null.
            ErrorText.Text = string.IsNullOrWhiteSpace(errorMessage)
                ? "An unexpected error occurred during installation."
                : errorMessage!;

            if (servicePortBlocked)
            {
                PageHost.Title = "Service could not start";
                HeadlineText.Text = "The Obdenix Hub was installed, but its service could not start.";
            }

            SummaryText.Text = BuildSummary(App.State, LogService.LogFilePath, servicePortBlocked,
                                            ServiceStartGuard.HeldIncomplete());
        }

        // Tells the operator the state of the machine after a failure: whether the
        // installation may be partially applied, which services hold their files,
        // and whether the database was already changed.
        internal static string BuildSummary(WizardState state, string logFilePath,
                                            bool servicePortBlocked = false,
                                            System.Collections.Generic.IReadOnlyList<ServiceStartGuard.HeldService>? heldServices = null)
        {
            // The lead paragraph is chosen in priority order: a blocked port wins over held
            // services, and held services win over the generic partial-install text. An empty held
            // list is treated the same as null.
            var summary = servicePortBlocked
                ? "The installation itself is complete and stays on this machine — only the Windows service "
                  + "is not running, because the port it was configured for is not available. There is no need to "
                  + "install again: change the port (or free it) and start the service.\n\nSee the setup log for details:\n"
                  + logFilePath
                : heldServices != null && heldServices.Count > 0
                  ? string.Join("\n", heldServices.Select(ServiceStartGuard.Describe))
                    + "\n\nSee the setup log for details:\n" + logFilePath
                  : "The installation did not complete and may be partially applied. See the setup log for details:\n"
                    + logFilePath;

            var backupExists = !string.IsNullOrEmpty(state.DatabaseBackupPath);
            // The name recorded with the backup is preferred, so the note names the database that
            // was actually backed up. It falls back to DatabaseName, and to the plain label "The
            // database" when both are empty.
            var dbName = string.IsNullOrEmpty(state.DatabaseBackupDatabaseName)
                ? state.DatabaseName : state.DatabaseBackupDatabaseName;
            // The "NOT modified" line is written only when a backup exists and the database was
            // not touched. With neither condition, the summary says nothing about the database.
            if (state.DatabaseTouched)
            {
                var dbLabel = string.IsNullOrEmpty(dbName) ? "The database" : "The database “" + dbName + "”";
                var lead = state.ClearDatabase
                    ? "its previous contents were deleted after you confirmed clearing it, and the "
                    : "the ";
                summary += "\n\n" + dbLabel + " WAS already changed before the failure: " + lead
                         + "Obdenix Hub schema and/or the database user were written"
                         + ". Check its state before you run setup again — do not assume it is untouched.";
            }
            else if (backupExists)
            {
                summary += "\n\nThe database was NOT modified by this installer.";
            }

            var backupLine = state.DescribeBackupRestorePoint();
            if (backupLine != null)
            {
                summary += "\n\n" + backupLine;
            }

            if (state.HubMigrationActive)
            {
                summary += "\n\nYour Hub data is intact — each data folder is either still at\n"
                         + state.HubMigrateFromPath + "\nor already moved to " + DefaultPaths.DefaultDataRoot + ".\n"
                         + "Run setup again to continue — the migration resumes where it stopped.";
            }

            return summary;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Exit code -1 marks the run as failed to whatever process launched setup.
            Application.Current.Shutdown(-1);
        }
    }
}
