using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ViewModels;

internal partial class MainWindowViewModel
{
    /// <summary>
    /// The package definition file at the root of a package zip (beside Manifest.xml and the
    /// Resources folder).
    /// </summary>
    internal const string MainPackageFileFilePath = "Obdenix.json";

    /// <summary>
    /// The edge length, in pixels, of the square a template's preview image is fitted into.
    /// </summary>
    internal const double MaximumDescriptionTileSize = 200;

    /// <summary>
    /// Starts a new, empty working folder for the package being opened (the previous one is
    /// deleted) with its Resources folder, and makes both the current ones.
    /// </summary>
    private void CreateTempPackageResourcesFolder()
    {
        DeleteCurrentTempPackageFolder();

        TempPackageFolderPath = PackageHelper.CreateTempFolder();
        TempPackageResourcesFolderPath = Directory.CreateDirectory(Path.Combine(TempPackageFolderPath, "Resources")).FullName;
    }

    /// <summary>
    /// Renders the preview canvas of a recently used template and shows it as the card image of
    /// that template on the start page.
    /// </summary>
    private void SaveWorkspaceTemplateImage(Canvas canvas, string templateFilePath)
    {
        var size = new Size(canvas.Width, canvas.Height);
        canvas.Measure(size);
        canvas.Arrange(new Rect(size));

        var bitmap = new RenderTargetBitmap((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(canvas);
        bitmap.Freeze();

        foreach (var template in RecentTemplates.OfType<ObdenixTemplateRecentFile>().Where(t => t.Path == templateFilePath))
        {
            template.CardImage = bitmap;
        }
    }

    /// <summary>
    /// Opens the recently used template of a start-page card as the workspace, and moves it to the
    /// top of the recent files.
    /// </summary>
    private async void ApplyWorkspaceTemplate(ObdenixTemplateRecentFile template)
    {
        if (string.IsNullOrEmpty(template?.Path))
        {
            return;
        }

        await MainWindow.Current.TryRunAsync(async () =>
        {
            if (await CreateNewPackageAsync(template.Path))
            {
                AddRecentFile(template.Path);
            }
        });
    }

    /// <summary>
    /// Tells the user which components the just installed extensions need on this computer (the
    /// required dependencies their store entries list).
    /// </summary>
    private static void HandleDependenciesMissingExtensions(List<string> extensionIDs)
    {
        var requiredComponents = extensionIDs
            .Select(ExtensionList.Find)
            .Where(folder => folder != null)
            .SelectMany(folder => folder.Dependencies.Where(d => d.IsRequired).Select(d => $"{folder.FolderName}: {d.DisplayName}"))
            .ToList();

        if (requiredComponents.Count == 0)
        {
            return;
        }

        MessageBoxHelper.ShowWarning(MainWindow.Current, "The installed extensions need these components on this computer:\n- " + string.Join("\n- ", requiredComponents));
    }
}
