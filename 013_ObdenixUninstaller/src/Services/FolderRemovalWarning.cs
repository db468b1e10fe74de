/*
 * Shows the final OK/Cancel warning before the uninstall goes ahead. It first works out which
 * program folders will be deleted and which components will be left behind with nothing able to
 * remove them. If both lists are empty, no dialog appears and the result is true. Otherwise the
 * dialog text comes from BuildMessage: a deletion paragraph, then a stranded paragraph, each in
 * singular or plural. The user's answer is logged and returned as the result.
 */
namespace Obdenix.Uninstaller.Services;

/// <summary>
/// The last moment to back out, shown only when a program folder will really be removed.
/// </summary>
internal static class FolderRemovalWarning
{
    public static bool Confirm()
    {
        // Without a manifest or selection, both resolvers get nulls.
        return Confirm(null, null);
    }

    /// <summary>
    /// Also names the stranded components below — they decide nothing about the folders, but deleting
    /// the folder beneath one of them leaves that component dangling afterwards.
    /// </summary>
    public static bool Confirm(
        ZalveLix.Tasks.Models.UninstallManifest? manifest,
        System.Collections.Generic.IReadOnlyList<string>? selectedComponentIds)
    {
        var folders = Obdenix.HUB.Setup.Shared.Services.UninstallFolderTargets.Resolve(
            DeferredCleanup.ResolveTargetFolder(),
            manifest,
            selectedComponentIds,
            null);

        // Stranded components are worked out against the folders already resolved for deletion.
        var stranded = Obdenix.HUB.Setup.Shared.Services.UninstallFolderTargets.ResolveStranded(
            folders,
            manifest,
            selectedComponentIds,
            null,
            null);

        if (folders.Count == 0 && stranded.Count == 0)
        {
            return true;
        }

        // OK is the default button. Cancel, or closing the box, returns a non-OK answer, so only
        // an explicit OK lets the uninstall continue.
        var answer = System.Windows.MessageBox.Show(
            BuildMessage(folders, stranded),
            "Uninstall " + App.ProductName,
            System.Windows.MessageBoxButton.OKCancel,
            System.Windows.MessageBoxImage.Warning,
            System.Windows.MessageBoxResult.OK);

        if (answer != System.Windows.MessageBoxResult.OK)
        {
            LogService.Log("User cancelled at the program-folder removal warning.");
            return false;
        }

        // When only stranded components caused the dialog, this logs an empty folder list.
        LogService.Log("Program folders confirmed for removal: " + string.Join(", ", folders));

        if (stranded.Count > 0)
        {
            LogService.Log(
                "Kept without an uninstaller of their own: "
                + string.Join(", ", stranded.Select(s => $"{s.Title} ({s.Folder})")));
        }

        return true;
    }

    /// <summary>
    /// The sentence that says <b>permanently deleted</b>, followed by the stranded part framed as a
    /// choice.
    /// </summary>
    internal static string BuildMessage(System.Collections.Generic.IReadOnlyList<string> folders)
    {
        return BuildMessage(folders, null);
    }

    internal static string BuildMessage(
        System.Collections.Generic.IReadOnlyList<string> folders,
        System.Collections.Generic.IReadOnlyList<Obdenix.HUB.Setup.Shared.Services.UninstallFolderTargets.StrandedComponent>? stranded)
    {
        var body = new System.Text.StringBuilder();

        // A null or empty folder list adds no deletion paragraph, so the text may be the stranded
        // part alone.
        if (folders is not null && folders.Count > 0)
        {
            body.Append(folders.Count == 1
                ? "The program folder and everything inside it will be permanently deleted:"
                : "These program folders and everything inside them will be permanently deleted:");

            body.Append("\n\n").Append(string.Join("\n", folders));
            body.Append("\n\nAny files kept there — certificates, configuration, logs — are lost. ");
            body.Append("This cannot be undone.");
        }

        // Without stranded components, the deletion paragraph is the whole message; it is empty
        // when there are no folders either.
        if (stranded is null || stranded.Count == 0)
        {
            return body.ToString();
        }

        // The blank-line separator is only added when a deletion paragraph comes before it.
        if (body.Length > 0)
        {
            body.Append("\n\n");
        }

        body.Append(stranded.Count == 1
            ? "This is kept, and afterwards nothing can remove it any more:"
            : "These are kept, and afterwards nothing can remove them any more:");

        body.Append("\n\n");
        // One line per component, for example "Tools — C:\Apps\Tools".
        body.Append(string.Join("\n", stranded.Select(s => $"{s.Title} — {s.Folder}")));

        body.Append(stranded.Count == 1
            ? "\n\nIt has no entry of its own in Apps & Features and no uninstaller of its own — "
              + "this uninstaller is the only one that can remove it. "
              + "Tick it above to remove it now, or delete it by hand later."
            : "\n\nThey have no entry of their own in Apps & Features and no uninstaller of their own — "
              + "this uninstaller is the only one that can remove them. "
              + "Tick them above to remove them now, or delete them by hand later.");

        return body.ToString();
    }
}
