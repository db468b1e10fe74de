/*
 * A context menu item for a tree item that lets the user switch the six colored tags on or off. On
 * construction it marks the choices that match the item's stored tags and sorts those tags. Each
 * toggle then adds or removes the chosen tag name in the item's PackageExplorerItemInfo and keeps
 * the list sorted. It reassigns the list, then asks the main window's view model to refresh the
 * package explorer info and tag state, clearing the filter when that state reports no tags.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public class TagMenuItem : MenuItem
    {
        public System.Collections.ObjectModel.ObservableCollection<TagColorChoice> TagColorChoices { get; set; }
        public ICommand ToggleCommand { get; private set; }

        private readonly TreeViewBaseItem _treeViewItem;

        public TagMenuItem(TreeViewBaseItem menuItem)
        {
            this._treeViewItem = menuItem;
            TagColorChoices = TagColorChoiceHelper.GetTagColorChoices();
            ToggleCommand = new RelayCommand(ExecuteToggleCommand);

            if (_treeViewItem.PackageExplorerItemInfo?.Tags != null)
            {
                foreach (var tag in _treeViewItem.PackageExplorerItemInfo.Tags)
                {
                    // Matching is a case-sensitive string comparison, so stored tags that match no
                    // choice are left as they are and show nothing.
                    var tagChoice = TagColorChoices.FirstOrDefault(p => p.TagName.Equals(tag));
                    if (tagChoice != null)
                        tagChoice.IsSelected = true;
                }

                // Sorts the stored collection in place, so anything bound to it sees reordering as
                // moves, not as a replacement.
                OrderTags(_treeViewItem.PackageExplorerItemInfo.Tags);
            }

            DataContext = this;
        }

        /// <summary>
        /// Selection-style sort by moving items. For example, with [Tag3, Tag1, Tag2], i=0 moves
        /// Tag1 from index 1 to 0, giving [Tag1, Tag3, Tag2], and i=1 moves Tag2 from index 2 to 1,
        /// giving [Tag1, Tag2, Tag3].
        /// </summary>
        private void OrderTags(System.Collections.ObjectModel.ObservableCollection<string> tags)
        {
            var ordered = tags.OrderBy(x => x).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                tags.Move(tags.IndexOf(ordered[i]), i);
            }
        }

        private void ExecuteToggleCommand(object parameter)
        {
            var toggleButton = parameter as ToggleButton;
            // If the parameter is not an element whose DataContext is a TagColorChoice, tagChoice
            // is null, and the tags are only re-sorted and re-announced.
            var tagChoice = ((FrameworkElement)toggleButton)?.DataContext as TagColorChoice;

            if (_treeViewItem is TreeViewNodeItem nodeItem)
            {
                // Node items get their info created on first toggle; any other item must already
                // have PackageExplorerItemInfo, or the next line throws.
                _treeViewItem.PackageExplorerItemInfo ??= PackageHelper.UpdatePackageExplorerItemInfo(MainWindow.Current.ViewModel.Package, nodeItem);
            }

            var tags = _treeViewItem.PackageExplorerItemInfo.Tags ?? (_treeViewItem.PackageExplorerItemInfo.Tags = []);

            // The choice's IsSelected is read as the wanted state after the toggle.
            if (tagChoice != null && tagChoice.IsSelected)
            {
                // The check keeps each tag name at most once.
                if (!tags.Contains(tagChoice.TagName))
                    tags.Add(tagChoice.TagName);
            }
            else if (tagChoice != null)
            {
                tags.Remove(tagChoice.TagName);
            }

            OrderTags(tags);
            // Assigning null first makes the following assignment a real value change, even though
            // it is the same collection instance.
            _treeViewItem.PackageExplorerItemInfo.Tags = null;
            _treeViewItem.PackageExplorerItemInfo.Tags = tags;

            var mainWindowViewModel = MainWindow.Current.ViewModel;
            mainWindowViewModel.Package.RaisePropertyChanged(nameof(mainWindowViewModel.Package.PackageExplorerInfo));
            mainWindowViewModel.CheckPackageExplorerTags();
            // Any active filter is dropped once the view model reports that no tags remain.
            if (!mainWindowViewModel.PackageExplorerCurrentHasTags)
                MainWindow.Current.ClearFilter();
        }
    }
}
