namespace Obdenix.Uninstaller.Pages;

public partial class ProgressPage
{
    /// <summary>Removes the Hub's data folder when the user agreed to it on the component page.</summary>
    partial void OnComponentsUninstalled()
        => Obdenix.Uninstaller.Services.DataFolderRemovalPrompt.Execute(App.RemoveDataFolder);
}
