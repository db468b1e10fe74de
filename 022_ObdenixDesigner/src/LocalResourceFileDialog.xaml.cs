/*
 * Dialog that edits a file resource of the package. The constructor shows the file name and
 * current name, and maps the CanRead and CanWrite flags to one of three combo items. For image
 * resources it also loads a preview from the temporary package resources folder. On OK it cleans
 * the name and rejects names already used in the package. It then writes the name, the tree item
 * label and the access flags straight onto the passed Resource object before closing with true.
 * Cancel writes nothing back.
 */
using System.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for LocalResourceFileDialog.xaml
    /// </summary>
    public partial class LocalResourceFileDialog : ObdenixWindow
    {
        /// <summary>
        /// Tree node for this resource, relabelled on OK so the tree matches the new name.
        /// </summary>
        private TreeViewLeafItem _treeViewItem;

        internal FileResourceInfo Resource { get; set; }

        internal LocalResourceFileDialog(FileResourceInfo resource, TreeViewLeafItem treeViewItem)
        {
            InitializeComponent();
            Resource = resource;
            _treeViewItem = treeViewItem;

            FileNameText.Text = resource.FileName;

            // Only three flag combinations are matched; write without read selects none of these
            // items here.
            if (!Resource.CanRead && !Resource.CanWrite)
            {
                AccessibilityComboBox.SelectedItem = NoneComboBoxItem;
            }
            else if (Resource.CanRead && !Resource.CanWrite)
            {
                AccessibilityComboBox.SelectedItem = ReadComboBoxItem;
            }
            else if (Resource.CanRead && Resource.CanWrite)
            {
                AccessibilityComboBox.SelectedItem = ReadWriteComboBoxItem;
            }

            if (resource.Type == ResourceInfoTypes.Image)
            {
                ImageStackPanel.Visibility = System.Windows.Visibility.Visible;
                // Resource.Path is taken as relative to the temporary resources folder of the
                // currently open package.
                var imagePath = System.IO.Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, resource.Path);
                Image.Source = ImageHelper.LoadFromPath(imagePath);
            }

            this.NameTextBox.Text = resource.Name;
        }

        private async void OnOkButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string cleanedName;

            var resourceCollection = MainWindow.Current.ViewModel.Package.Resources;

            // cleanedName, not the raw text, is what gets compared and stored.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out cleanedName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return;
            }

            // The duplicate check is skipped when the new name equals the current one ignoring
            // case, so renaming "Logo" to "logo" passes even though the resource itself is in the
            // collection.
            if (!Resource.Name.Equals(cleanedName, StringComparison.InvariantCultureIgnoreCase)
                && resourceCollection.Any(r => r.Name.Equals(cleanedName, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue("MainWindow_AResourceWithThisNameIsAlreadyExisting"));
                return;
            }

            // Set before the tree label is updated, because the label is read back from
            // Resource.VisibleName.
            Resource.Name = cleanedName;

            _treeViewItem.Name = Resource.VisibleName;
            

            // The three checks are independent; if no item is selected, the flags keep their
            // earlier values.
            if (AccessibilityComboBox.SelectedItem == NoneComboBoxItem)
            {
                Resource.CanRead = false;
                Resource.CanWrite = false;
            }

            if (AccessibilityComboBox.SelectedItem == ReadComboBoxItem)
            {
                Resource.CanRead = true;
                Resource.CanWrite = false;
            }

            if (AccessibilityComboBox.SelectedItem == ReadWriteComboBoxItem)
            {
                Resource.CanRead = true;
                Resource.CanWrite = true;
            }

            this.DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
