using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Pages;

public partial class BackupLocationPage : Page
{
    /// <summary>
    /// Replaced on every Loaded, so each visit gets its own token; the Unloaded handler cancels
    /// only the token of the visit that is ending.
    /// </summary>
    private CancellationTokenSource _cts = new();

    // The database that is backed up — only used to label the log entry.
    private string _database;

    public BackupLocationPage()
    {
        InitializeComponent();

        WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);

        // BackupFolder is '' after the user chose the server's default path — pre-fill from the draft those earlier
        // answers were built from, and keep that draft in sync from here on (NextButton_Click persists the final choice).
        BackupFolderBox.Text = App.State.Draft.BackupFolderVisited ? App.State.Draft.BackupFolder ?? string.Empty : App.State.BackupFolder ?? string.Empty;
        // Every keystroke counts as an answer. Once the draft is marked visited, later visits
        // restore the draft text, even an empty one, instead of the committed BackupFolder.
        BackupFolderBox.TextChanged += (_, _) =>
        {
            App.State.Draft.BackupFolderVisited = true;
            App.State.Draft.BackupFolder = BackupFolderBox.Text ?? string.Empty;
        };

        Loaded += (_, _) =>
        {
            // A fresh source per visit keeps a token cancelled by an earlier Unloaded from
            // stopping the new lookup at once.
            _cts = new CancellationTokenSource();
            // Fire-and-forget: the page stays usable while the server is asked. Cancellation comes
            // back as OperationCanceledException and is swallowed there.
            _ = DescribeTargetAsync(_cts.Token);
            NextButton.Content = WizardNavigator.BackupLocationIsLastInput() ? WizardNavigator.InstallVerb() : "Next";
        };
        // Stops a pending default-folder lookup from writing into a page that is no longer shown.
        Unloaded += (_, _) => _cts.Cancel();
    }

    private async Task DescribeTargetAsync(CancellationToken cancellationToken)
    {
        // TryGetBackupTarget, not "the connection we will use in the future": on a reinstall that connection does not exist yet — the old database is still the one that matters.
        if (!App.State.TryGetBackupTarget(out var targetServer, out var database))
        {
            TargetText.Text = "The database to back up could not be determined from the existing installation. The update continues without a backup unless you go back and set up the database.";
            _database = null;
            return;
        }

        _database = database;
        TargetText.Text = $"Database \"{database}\" on \"{targetServer}\" is backed up before the new program files are deployed.";

        // Ask the SQL Server for its default backup folder, so the guess also works against a remote server.
        // Only prefill an empty field the user has not answered yet.
        if (!string.IsNullOrWhiteSpace(BackupFolderBox.Text) || App.State.BackupLocationVisited || App.State.Draft.BackupFolderVisited)
            return;

        string guessedFolder;
        try { guessedFolder = await DatabaseBackupService.ResolveBackupDirectoryAsync(targetServer, App.State.AdminUseSqlAuth, App.State.AdminUsername, App.State.AdminPassword, cancellationToken); }
        catch (OperationCanceledException) { return; }

        // Checked again after the await because the user may have typed while the server was
        // answering. Typed text always wins over the guess.
        if (!string.IsNullOrWhiteSpace(guessedFolder) && string.IsNullOrWhiteSpace(BackupFolderBox.Text))
            BackupFolderBox.Text = guessedFolder.TrimEnd('\\');
    }

    private void BrowseBackupFolderButton_Click(object sender, RoutedEventArgs e)
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            SelectedPath = SafePath(BackupFolderBox.Text),
            ShowNewFolderButton = true,
            Description = "Select the folder for the Obdenix Hub database backup",
        };
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            BackupFolderBox.Text = dialog.SelectedPath;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (NavigationService?.CanGoBack ?? false)
            NavigationService.GoBack();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Trailing backslashes are cut so the value matches the trimmed guess and the logged path.
        // "C:\Backup\\" becomes "C:\Backup".
        var folder = (BackupFolderBox.Text ?? string.Empty).Trim().TrimEnd('\\');

        // An empty backup folder means the SQL Server default folder and is a valid answer.
        if (folder.Length > 0 && !IsUsableBackupFolder(folder, out string error))
        {
            StatusText.Text = error;
            return;
        }

        StatusText.Text = string.Empty;
        // Only stored after validation passes, so a rejected path never reaches the state the
        // backup reads from.
        App.State.BackupFolder = folder;
        App.State.BackupLocationVisited = true;
        // _database is null when no target was found, so the log then shows empty quotes.
        LogService.Log(string.IsNullOrEmpty(folder)
            ? $"Database backup folder: the SQL Server instance default (database '{_database}')."
            : $"Database backup folder set to: {folder} (database '{_database}').");
        // The next page depends on the wizard's current answers, not on a fixed order.
        NavigationService?.Navigate(WizardNavigator.AfterBackupLocation());
    }

    /// <summary>
    /// The backup is written by the SQL Server service, which may run on another machine than this setup.
    /// So the folder has to be one the database engine can name at all: an absolute path or a UNC share, never a relative one.
    /// Creating it locally is only attempted; a failure there is logged and does not block.
    /// </summary>
    /// <returns>false when the folder is not usable; the reason lands in error.</returns>
    private static bool IsUsableBackupFolder(string folder, out string error)
    {
        error = null;
        try
        {
            // IsPathFullyQualified, not IsPathRooted: only C:\… and \\server\share resolve the same regardless of which directory the statement runs in.
            if (!Path.IsPathFullyQualified(folder))
            {
                error = "The backup folder must be an absolute path (for example, C:\\ObdenixHub\\Backup) or a UNC share, because SQL Server resolves it on the database server.";
                return false;
            }

            // Called only for its exceptions, which catch malformed paths that pass the
            // qualification check. The result is not used.
            Path.GetFullPath(folder);
        }
        catch (Exception ex) { error = "Invalid backup folder: " + ex.Message; return false; }

        // A local create can fail, for example when the path names a drive that exists only on the
        // database server. That case still returns true, because SQL Server, not this machine,
        // writes the file.
        try { if (!Directory.Exists(folder)) Directory.CreateDirectory(folder); }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not create the backup folder '{folder}' locally: {ex.Message}");
        }

        return true;
    }

    /// <summary>
    /// Gives the folder dialog a starting point that exists: the folder itself, else its parent,
    /// else CommonApplicationData. It never throws.
    /// </summary>
    private static string SafePath(string p)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(p)) return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (Directory.Exists(p)) return p;
            string directory = Path.GetDirectoryName(p);
            return Directory.Exists(directory) ? directory : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
        catch { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
    }
}
