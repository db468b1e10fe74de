/*
 * Lists each resource of the main window's package as a row and lets the user download, delete or
 * edit a row's resource or view its references. LoadData rebuilds the row collection from
 * Package.Resources in package order, so a row's position in PackageResources equals its
 * resource's position in the package. The delete, edit and references handlers depend on that when
 * they use IndexOf to map a clicked row back to its resource. After a delete or a confirmed edit
 * the rows are rebuilt, because a row does not report its own changes. A download copies the
 * resource file into the Downloads folder under a name picked by GetFileNameFromFolder.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// ResourcesOverviewDialog
    /// </summary>
    public partial class ResourcesOverviewDialog : ObdenixWindow, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// List of all resources from the current Package
        /// </summary>
        private ObservableCollection<ResourceOverviewItem> _packageResources;

        /// <summary>
        /// Show the actions buttons in the ListView
        /// </summary>
        private bool _inEditMode;

        /// <summary>
        /// Current MainWindow ViewModel
        /// </summary>
        private MainWindowViewModel _viewModel;

        #endregion

        #region Getter / Setter

        /// <summary>
        /// List of all resources from the current Package
        /// </summary>
        public ObservableCollection<ResourceOverviewItem> PackageResources
        {
            get => _packageResources;
            set
            {
                // Replacing the whole collection, as LoadData does, needs this notification so the
                // list view rebinds to the new instance; additions to an existing
                // ObservableCollection are reported through its own CollectionChanged event.
                _packageResources = value;
                OnPropertyChanged(nameof(PackageResources));
            }
        }

        /// <summary>
        /// Show the actions buttons in the ListView
        /// </summary>
        public bool InEditMode
        {
            get => _inEditMode;
            set
            {
                _inEditMode = value;
                OnPropertyChanged(nameof(InEditMode));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Shows the resources of the current package
        /// </summary>
        public ResourcesOverviewDialog()
        {
            // For Binding
            DataContext = this;

            // DataContext is set before this call, so the XAML bindings created here already have
            // the dialog itself as their source.
            InitializeComponent();

            // MainWindow.Current and its view model must already exist, because LoadData reads the
            // package and the temp resource folder straight away.
            _viewModel = MainWindow.Current.ViewModel;
            LoadData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load data for this dialog
        /// </summary>
        private void LoadData()
        {
            // Each call starts a new collection, so calls after a delete or edit never duplicate
            // rows, and row order matches Package.Resources.
            PackageResources = new ObservableCollection<ResourceOverviewItem>();
            foreach (var item in _viewModel.Package.Resources)
            {
                // ResourcePath points into the extracted temporary package folder rather than
                // holding the resource's relative path; the download handler copies from this
                // location.
                string fullPath = Path.Combine(_viewModel.TempPackageResourcesFolderPath, item.Path);
                // Any type the switch does not list keeps this generic file icon; Unknown, Script
                // and Text are also mapped to it explicitly.
                string icon = "pb_icon_file";

                switch (item.Type)
                {
                    case ResourceInfoTypes.Unknown:
                        icon = "pb_icon_file";
                        break;
                    case ResourceInfoTypes.Image:
                        icon = "pb_control_image";
                        break;
                    case ResourceInfoTypes.PDF:
                        icon = "pb_control_pdf_viewer";
                        break;
                    case ResourceInfoTypes.Video:
                        icon = "pb_control_video";
                        break;
                    case ResourceInfoTypes.Font:
                        icon = "pb_icon_font";
                        break;
                    case ResourceInfoTypes.Script:
                        icon = "pb_icon_file";
                        break;
                    case ResourceInfoTypes.RichText:
                        icon = "pb_control_rich_text";
                        break;
                    case ResourceInfoTypes.Xml:
                        icon = "pb_datasource_xml";
                        break;
                    case ResourceInfoTypes.Excel:
                        icon = "pb_datasource_ms_excel";
                        break;
                    case ResourceInfoTypes.Csv:
                        icon = "pb_datasource_csv";
                        break;
                    case ResourceInfoTypes.Json:
                        icon = "pb_datasource_json";
                        break;
                    case ResourceInfoTypes.Text:
                        icon = "pb_icon_file";
                        break;
                }

                // One row per resource, appended in package order; IsUsed is worked out once here
                // and is only updated by the next LoadData.
                PackageResources.Add(new ResourceOverviewItem()
                {
                    IsSelected = false,
                    ResourceType = item.Type,
                    ResourceName = item.VisibleName,
                    ResourceIcon = icon,
                    ResourcePath = fullPath,
                    IsUsed = _viewModel.Package.IsResourceElementUsed(item)
                });
            }
        }

        /// <summary>
        /// OkButton Click
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // OK only closes the modal dialog with true; deletes and edits are applied
            // immediately, so there is nothing left to commit here.
            DialogResult = true;
        }

        #endregion

        #region File Download

        /// <summary>
        /// Raise the PropertyChanged Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged Event
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if at least one file with this name already exists in the destination directory
        /// and creates a new name according to the pattern "Name (Index).Extension"
        /// </summary>
        /// <param name="fullFilePath">target file path</param>
        /// <returns>a valid file path</returns>
        private string GetFileNameFromFolder(string fullFilePath)
        {
            var fileExtension = Path.GetExtension(fullFilePath);
            var fileName = Path.GetFileNameWithoutExtension(fullFilePath);
            var dir = Path.GetDirectoryName(fullFilePath);
            // The wildcard also matches names that only begin with the base name, such as
            // 'report-old.pdf'; those give no '(n)' index and are dropped below.
            var foundFiles = Directory.GetFiles(dir, fileName + "*" + fileExtension);

            var indexList = new List<int>();

            foreach (var foundFile in foundFiles)
            {
                var foundFileName = Path.GetFileName(foundFile);
                // Removing the base-name prefix leaves the suffix. TrimEnd treats the extension as
                // a set of characters and strips any trailing run of them, so ' (1).pdf' becomes '
                // (1)' and the suffix of 'report.pdf' becomes empty.
                foundFileName = foundFileName.Remove(0, fileName.Length);
                foundFileName = foundFileName.TrimEnd(fileExtension.ToArray());

                int fileIndex;

                if (string.IsNullOrEmpty(foundFileName))
                {
                    // The file with no suffix counts as index 0.
                    fileIndex = 0;
                }
                else
                {
                    fileIndex = GetFileIndexFromParentheses(foundFileName);
                }

                // A suffix not of the form ' (n)' gives -1 and is ignored.
                if (fileIndex != -1)
                {
                    indexList.Add(fileIndex);
                }
            }

            if (indexList.Count == 0)
            {
                // No existing file takes part in the numbering, so the requested path is returned
                // as it is.
                return fullFilePath;
            }

            indexList = indexList.OrderBy(a => a).ToList();

            // Searching for a gap in the indexlist starting with 0
            int fileAppendix = -1;
            int lastIndex = -1;

            // If index 0 is missing, the plain name is free and the original path is returned.
            if (indexList[0] > 0)
            {
                fileAppendix = 0;
            }
            else
            {
                // Starts one past the highest index; the loop then lowers it to the first gap.
                // Example: indices 0, 1 and 3 start at 4, the gap between 1 and 3 gives 2, and the
                // result is 'report (2).pdf'.
                fileAppendix = indexList.Last() + 1;

                // Checking min difference higher 1
                foreach (var index in indexList)
                {
                    if (lastIndex == -1)
                    {
                        lastIndex = index;
                    }
                    else
                    {
                        if (index - lastIndex > 1)
                        {
                            fileAppendix = lastIndex + 1;
                            break;
                        }
                        else
                        {
                            lastIndex = index;
                        }
                    }
                }
            }

            if (fileAppendix == 0 || fileAppendix == -1)
            {
                return fullFilePath;
            }

            // The parts are joined with a backslash, so the result is a Windows path in the same
            // folder as the request.
            return dir + "\\" + fileName + " (" + fileAppendix + ")" + fileExtension;
        }

        /// <summary>
        /// Returns the index that is located between parentheses as int value.
        /// The parentheses need to be by itself, separated by one whitespace and at the end.
        /// A prefix must be removed before using this method.
        /// " (1)" -> 1
        /// </summary>
        /// <param name="stringFragment">string like: " (1)"</param>
        /// <returns>index as int value, -1 on error</returns>
        private int GetFileIndexFromParentheses(string stringFragment)
        {
            // Both a leading ' (' and a trailing ')' are required. ' (2)' yields 2, while ' copy'
            // or '(2)' without the space yields -1.
            if (!stringFragment.StartsWith(" (", StringComparison.InvariantCultureIgnoreCase) ||
                   !stringFragment.EndsWith(")", StringComparison.InvariantCultureIgnoreCase))
            {
                return -1;
            }

            stringFragment = stringFragment.TrimStart(" (".ToArray());
            stringFragment = stringFragment.TrimEnd(")".ToArray());

            // After trimming, ' (-1)' parses as -1 and is then skipped like any other failure.
            if (int.TryParse(stringFragment, out var index))
            {
                return index;
            }

            return -1;
        }

        /// <summary>
        /// Handles a row's download button. The row arrives as the button's DataContext; a click
        /// from another sender, or a row without a path, does nothing.
        /// </summary>
        private void ResourceDownload_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is not ValriMexButton btn)
            {
                return;
            }

            if (btn.DataContext is not ResourceOverviewItem item)
            {
                return;
            }

            var path = item.ResourcePath;

            if (path.IsNullOrEmpty())
            {
                return;
            }

            // Builds the target in the user's Downloads folder from the resource's file name;
            // GetFileNameFromFolder then swaps in a free ' (n)' variant if needed.
            string newFile = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Path.GetFileName(path);
            string newFilePath = GetFileNameFromFolder(newFile);

            // File.Copy without the overwrite flag throws when the target exists, so the free name
            // has to be found first. The destination is built again from the Downloads path and
            // the chosen file name.
            File.Copy(path, KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Path.GetFileName(newFilePath));
            // Explorer's /select switch opens the folder with the copied file highlighted; the
            // quotes keep paths that contain spaces together.
            string argument = "/select, \"" + newFilePath + "\"";

            System.Diagnostics.Process.Start("explorer.exe", argument);
        }

        private void ResourceDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is not ValriMexButton btn)
            {
                return;
            }

            if (btn.DataContext is not ResourceOverviewItem item)
            {
                return;
            }

            // IndexOf compares rows by reference. It finds the clicked row because LoadData
            // creates each row once and in package order, so the index picks the matching entry in
            // Package.Resources; the rows are rebuilt afterwards to close the gap.
            PackageResourcesHelper.RemoveResource(_viewModel.Package.Resources[PackageResources.IndexOf(item)]);

            // Refresh View
            LoadData();
        }

        private void ResourceEdit_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is not ValriMexButton btn)
            {
                return;
            }

            if (btn.DataContext is not ResourceOverviewItem item)
            {
                return;
            }

            // The same reference-based IndexOf mapping as delete locates the package resource to
            // edit.
            var resourceItem = _viewModel.Package.Resources[PackageResources.IndexOf(item)];
            OpenEdit(resourceItem);
        }

        private void OpenEdit(ResourceInfo resource)
        {
            // The designer's item for the same ID is fetched first so its displayed name can be
            // updated after a confirmed edit.
            var tempResource = MainWindow.Current.GetResourceItem(resource.ID);

            // The first type test that matches picks the editor. On OK, the edited name is copied
            // to the designer item, the current designer screen is redrawn and the rows are
            // rebuilt.
            if (resource is UrlResourceInfo urlResource)
            {
                var dialog = new UrlResourceFileDialog(urlResource) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = urlResource.VisibleName;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else if (resource is NetworkShareFileDirectResourceInfo networkResource)
            {
                var dialog = new NetworkResourceFileDirectDialog(networkResource) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = networkResource.VisibleName;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else if (resource is MicrosoftGraphResourceInfo graphResource)
            {
                var dialog = new EditMicrosoftGraphResourceDialog(graphResource) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = graphResource.VisibleName;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else if (resource is HubResourceInfo)
            {
                // The hub dialog is not given the resource, so the new name comes from the
                // dialog's own Name property.
                var dialog = new ObdenixHubResourceDialog(true, false, null, false) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = dialog.Name;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else if (resource is CloudResourceInfo cloudResource)
            {
                var dialog = new EditCloudResourceDialog(cloudResource) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = cloudResource.VisibleName;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else if (resource is FileResourceInfo fileResource)
            {
                var dialog = new LocalResourceFileDialog(fileResource, tempResource) { Owner = this };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    tempResource.Name = fileResource.VisibleName;

                    // Update View
                    MainWindow.Current.SetDesignerScreen(_viewModel.CurrentScreenIndex);
                    LoadData();
                }
            }
            else
            {
                // Other resource types have no editor. A message appears for a null resource or
                // one that is neither an image nor a script; images and scripts that reach this
                // branch cause no action.
                if (resource == null || (resource.Type != ResourceInfoTypes.Image && resource.Type != ResourceInfoTypes.Script))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_OnlyImagesAndScriptsCanCurrentlyBeDisplayedWithTheViewer_"));
                }
            }
        }

        private void ShowReferences_OnClick(object sender, RoutedEventArgs e)
        {
            // The row lookup and the references dialog run inside TryRunWithDispatcher, using the
            // same IndexOf mapping as delete and edit.
            this.TryRunWithDispatcher(() =>
            {
                if (sender is not ValriMexButton btn)
                {
                    return;
                }

                if (btn.DataContext is not ResourceOverviewItem item)
                {
                    return;
                }

                PackageResourcesHelper.ShowResourceReferencesDialog(_viewModel.Package.Resources[PackageResources.IndexOf(item)]);
            });
        }

        #endregion
    }

    /// <summary>
    /// Plain row model with auto-properties and no change notification, so a changed resource only
    /// shows once LoadData builds new rows.
    /// </summary>
    public class ResourceOverviewItem
    {
        public bool IsSelected { get; set; }
        public ResourceInfoTypes ResourceType { get; set; }
        public string ResourceName { get; set; }
        public string ResourceIcon { get; set; }
        public string ResourcePath { get; set; }
        public bool IsUsed { get; set; }
    }
}
