/*
 * Holds the designer's per-document state in public fields, from the package and its file paths to
 * explorer filters, undo state and the saved view position, and derives the name a tab shows for
 * the document.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;

    internal sealed class DocumentViewModel
    {
        public PackageInfo Package;

        public string PackageFolderPath;

        public string ObdenixHubFilePath;

        public string TempPackageFolderPath;

        public string TempPackageResourcesFolderPath;

        public string AutoSaveFilePath;

        public ObservableCollection<TreeViewNodeItem> PackageExplorerItems;

        public List<string> ExplorerCurrentTagsFilter;

        public bool PackageExplorerCurrentHasTags;

        public int CurrentScreenIndex;

        public byte[] GlobalCredentialKey;

        public string OldCertificatePassword;

        public bool UsesWpfRuntimeComponents;

        public UndoBlock UndoBlock;

        public FileStream AutoSaveFilePathOpenStateStream;

        public string PendingFilePath;

        public bool HasViewState;

        public int ViewScreenIndex;

        public double ViewZoom;

        public double ViewOffsetX;

        public double ViewOffsetY;

        public List<string> ViewSelectionIds;

        public string ExplorerCurrentFilter = string.Empty;

        public string GetDisplayName()
        {
            // A hub path wins: its last '/'-separated segment is the name, so
            // "shared/plant/line1.pkg" gives "line1.pkg".
            if (!string.IsNullOrEmpty(ObdenixHubFilePath))
            {
                var segments = ObdenixHubFilePath.Split('/');
                return segments.Any()
                    ? segments.Last()
                    : ResourcesHelper.GetValue("_General_ObdenixDesigner");
            }

            if (!string.IsNullOrEmpty(PackageFolderPath))
            {
                // Otherwise the name is the folder path's file name without extension, so
                // C:\Work\Demo.pkg gives Demo.
                return Path.GetFileNameWithoutExtension(PackageFolderPath);
            }

            // With neither path set, a Data package gets the new-flow text, and any other type or
            // a null package gets the new-design text.
            return Package?.Type == PackageInfoTypes.Data
                ? ResourcesHelper.GetValue("MainWindow_NewFlowProject")
                : ResourcesHelper.GetValue("MainWindow_NewDesignProject");
        }
    }
}
