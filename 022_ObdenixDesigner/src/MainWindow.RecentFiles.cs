using System;
using System.Collections.ObjectModel;
using System.IO;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class MainWindow
{
    /// <summary>
    /// Opens the package a recent-file entry of the start page stands for, as the recent files
    /// list opens one: after the prompt about unsaved changes; a file that no longer exists can be
    /// removed from the list.
    /// </summary>
    private async void SelectRecentFile(ObdenixTemplateRecentFile recent)
    {
        try
        {
            if (!await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true))
            {
                return;
            }

            // Entries built from the recent files list carry the file; start page cards carry the
            // full path.
            string fileName = recent.Path ?? (recent.file != null ? Path.Combine(recent.file.Path, recent.file.Name) : null);
            if (fileName != null && File.Exists(fileName))
            {
                _ = SaveTempFilesToHub();
                HideBackStage();
                await ViewModel.CreateNewPackageAsync(fileName).ConfigureAwait(true);
            }
            else if (recent.file != null
                     && MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_TheSelectedVisualizationWasn_tFound_0_DoYouWantToRemoveTheIt", "\n\n")))
            {
                ViewModel.RemoveRecentFile(recent.file);
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// Fills the start page: the use-case templates from the sample folder (the current
    /// language's first) and the recently used files.
    /// </summary>
    private void LoadTemplates()
    {
        ViewModel.UseCaseTemplatesList = new ObservableCollection<ObdenixTemplate>(TemplatesHelper.LoadTemplates() ?? new());
        _ = TemplatesHelper.LoadRecentlyFiles(ViewModel.RecentTemplates);
    }
}
