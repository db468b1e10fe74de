/*
 * Checks names, titles and resource entries that the user proposes for package elements, and finds
 * nodes in the package explorer tree by fixed child positions or by name. Each validator reads the
 * element's current name, and for folders the sibling names and an error flag, from ObjectContext
 * under string keys, so those keys must be set before a validator runs. A validator shows at most
 * one message box, for the first check that fails, and returns false. The tree lookups assume the
 * first item of PackageExplorerTreeView is a root node whose children come in a fixed order: data,
 * variables, scripts, resources or hubflows, and screens.
 */
using Obdenix.Designer.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Designer.Controls;
using Obdenix.Localization;
using Obdenix.ExtensionKit;
using Obdenix.Designer.Core;
using Syncfusion.Windows.Shared;
using Obdenix.Designer.ViewModels;
using System.IO.Compression;
using Xceed.Wpf.Toolkit;
using Syncfusion.Windows.Edit;
using System.ComponentModel;
using PackageInfo = Obdenix.Designer.DataModels.PackageInfo;
using ScreenInfo = Obdenix.Designer.DataModels.ScreenInfo;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using Obdenix.Designer.Properties;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using Obdenix.Designer;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        #region ValidateElement #############################################################################################
        /// <summary>
        /// Runs the checks in order: naming rule, empty name, unchanged name, then duplicates among
        /// the package's data elements. Names are compared ignoring case, but the unchanged-name
        /// check uses ==, which is case-sensitive. Example: original "Orders" with existing
        /// "Orders" and "Items". The name "items" is rejected as a duplicate. The name "ORDERS"
        /// passes, because it differs from "Orders" by case and the element's own entry is left out
        /// of the duplicate search.
        /// </summary>
        private bool ValidateDataName(string name)
        {
            var data = ViewModel.Package.Data.Elements;
            // Holds the current name of the element being renamed. Leaving it out of the duplicate
            // search stops the element from clashing with itself.
            var originalName = ObjectContext.Get<string>("OriginalElementName");
            if (!ConvertHelper.IsElementNameValid(name))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }
            if (name.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_NameOfTheDataSourceMustBeDefined"));
                return false;
            }
            if (name == originalName)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_PleaseChangeTheNameOfTheDataSource"));
                return false;
            }
            if (data.Any(e => !e.Name.Equals(originalName, StringComparison.OrdinalIgnoreCase) 
                    && e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherDataSource_"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like ValidateDataName, but checks against the package's flows and uses the hubflow
        /// messages.
        /// </summary>
        private bool ValidateHubflowName(string name)
        {
            var data = ViewModel.Package.Flows;
            var originalName = ObjectContext.Get<string>("OriginalElementName");
            if (!ConvertHelper.IsElementNameValid(name))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }
            if (name.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_NameOfTheHubflowMustBeDefined"));
                return false;
            }
            if (name == originalName)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_PleaseChangeTheNameOfTheHubflow"));
                return false;
            }
            // Excludes the flow that currently has the original name (compared ignoring case) and
            // rejects any other flow with the same name in any case.
            if (data.Any(e => !e.Name.Equals(originalName, StringComparison.OrdinalIgnoreCase)
                    && e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherHubflow_"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like the other name validators, but uses the function naming rule from
        /// FunctionScriptHelper and the function scripts, and reads the original name under its own
        /// key, "OriginalFunctionName".
        /// </summary>
        private bool ValidateFunctionName(string name)
        {
            var originalName = ObjectContext.Get<string>("OriginalFunctionName");
            // A name that breaks the function naming rules is rejected before the other checks.
            if (!FunctionScriptHelper.ValidateFunctionOrParameterName(name, out var validName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }

            if (name.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_NameOfTheFunctionMustBeDefined"));
                return false;
            }
            if (name == originalName)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_PleaseChangeTheNameOfTheFunction"));
                return false;
            }
            if (ViewModel.Package.FunctionScripts.Any(e => !e.Name.Equals(originalName, StringComparison.OrdinalIgnoreCase)
                    && e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherFunction"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks only uniqueness. There is no empty-title or unchanged-title check here.
        /// </summary>
        private bool ValidateScreenTitle(string title)
        {
            IEnumerable<ScreenInfo> screens = ViewModel.Package.Screens;
            var originalTitle = ObjectContext.Get<string>("OriginalScreenTitle");
            // When an original title is set, screens with exactly that title are dropped first,
            // and this comparison is case-sensitive. So a screen being edited does not count
            // against its own title.
            if (!originalTitle.IsNullOrEmpty())
            {
                screens = screens.Where(e => !e.Title.Equals(originalTitle));
            }

            // Uniqueness is tested with OrdinalIgnoreCase. If the title differs from another
            // screen's title only by case, it is still a duplicate.
            if (!screens.ToList().IsUnique(title, e => e.Title, StringComparison.OrdinalIgnoreCase))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisTitleIsAlreadyUsedByAnotherScreen_"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Follows the same pattern as ValidateScreenTitle, applied to timer names, and reads the
        /// current name from "OriginalElementName".
        /// </summary>
        private bool ValidateTimerName(string name)
        {
            IEnumerable<TimerScriptInfo> timers = ViewModel.Package.Timers;
            var originalName = ObjectContext.Get<string>("OriginalElementName");

            if (!originalName.IsNullOrEmpty())
            {
                timers = timers.Where(e => !e.Name.Equals(originalName));
            }

            if (!timers.ToList().IsUnique(name, e => e.Name, StringComparison.OrdinalIgnoreCase))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherTimer_"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rejects a null or whitespace-only name first, then any name that fails the file-name
        /// rule, because the package name has to be usable as a file name.
        /// </summary>
        public bool ValidatePackageName(string name)
        {
            if (name.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_PackageNameMustBeDefined"));
                return false;
            }
            if (!name.IsValidFileName())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_PackageNameMustBeValidName"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lets the caller suppress messages by setting "ShowErrorMessage" to false. The return
        /// value is the same either way, so it can be used for silent checks.
        /// </summary>
        public bool ValidateFolderName(string name)
        {
            // A missing entry reads as null and falls back to true, so messages are shown by
            // default.
            var showErrors = ObjectContext.Get<bool?>("ShowErrorMessage") ?? true;
            if (name.IsNullOrWhiteSpace())
            {
                if (showErrors)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewFolderNameDialogViewModel_FolderNameMustBeDefined_"));
                }
                return false;
            }
            if (!name.IsValidFolderName())
            {
                if (showErrors)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewFolderNameDialogViewModel_FolderNameMustBeValidFolderName_"));
                }
                return false;
            }

            // "Names" holds the names already used at the current level. Example: Names ["Images"]
            // with the name "images" is rejected. A null or empty array skips this check.
            var names = ObjectContext.Get<string[]>("Names");
            if (names != null && names.Length > 0 && names.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                if (showErrors)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewFolderNameDialogViewModel_FolderNameAlreadyExistsAtTheCurrentLevel_"));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses MessageBoxHelper.Show rather than ShowError. No original title is excluded, so a
        /// title held by any existing screen, in any case, is rejected.
        /// </summary>
        private bool ValidateScreenName(string title)
        {
            var screens = ViewModel.Package.Screens;
            if (title.IsNullOrEmpty())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_AScreenTitleMustBeDefined_"));
                return false;
            }

            if (!screens.ToList().IsUnique(title, e => e.Title, StringComparison.OrdinalIgnoreCase))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherElement_"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only the file-name part of the path is checked. Example: a 101-character name is
        /// rejected, and a 100-character name passes. The existence check runs only when
        /// checkIfExisting is true, and its found resource is discarded.
        /// </summary>
        public bool IsResourceFileValid(string resourcePath, string path, bool showErrors = true, bool checkIfExisting = false)
        {
            var filename = Path.GetFileName(path);

            if (filename.Length > 100)
            {
                if (showErrors)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_TheFilename_0_IsTooLong_", filename));
                }
                return false;
            }

            ResourceInfo resourceInfo;
            // A file that already exists under resourcePath makes the result false. With
            // checkIfExisting false, only the length rule applies.
            if (checkIfExisting && IsResourceFileExisting(resourcePath, path, showErrors, out resourceInfo))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the file name up in the package resources under resourcePath. The out parameter
        /// receives whatever GetByFileName returns, so callers get the matching resource when the
        /// result is true.
        /// </summary>
        public bool IsResourceFileExisting(string resourcePath, string path, bool showErrors, out ResourceInfo resource)
        {
            var filename = Path.GetFileName(path);
            resource = ViewModel.Package.Resources.GetByFileName(resourcePath, filename);
            if (resource != null)
            {
                if (showErrors)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_AFileWithTheName_0_AlreadyExists_", filename));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Considers only URL resources under resourcePath. Resources without a Connection are
        /// skipped.
        /// </summary>
        public bool IsResourceUrlExisting(string resourcePath, string url, bool showErrors = true)
        {
            // The stored URL is rebuilt by plain concatenation of Host and UrlPath and compared
            // with == (ordinal, case-sensitive). Example: Host "h" with UrlPath "/p" matches url
            // "h/p", but not "H/p".
            var existing = ViewModel.Package.Resources.GetListByPath<UrlResourceInfo>(resourcePath).FirstOrDefault(r => r.Connection != null && r.Connection.Host + r.UrlPath == url);
            {
                if (existing != null)
                {
                    if (showErrors)
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_WebResourceAlreadyExists_0_", url));
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns whether the caller may go on and discard the current package. It is true at once
        /// when there are no changes. Otherwise the close dialog decides: Don't Save gives true,
        /// Cancel gives false, and Save gives true only after a successful save.
        /// </summary>
        public async Task<bool> ConfirmIfCurrentPackageHasChangedAsync()
        {
            if (!ViewModel.HasChanges)
            {
                return true;
            }
            var closeApplicationDialog = new CloseApplicationDialog { Owner = this };
            // If the dialog is closed without a true result, the method falls through and returns
            // false, so the pending action is cancelled.
            if (closeApplicationDialog.ShowDialog() == true)
            {
                switch(closeApplicationDialog.DialogState)
                {
                    case CloseApplicationDialog.State.Save:
                        // A package with no folder path has never been saved to a location, so the
                        // user is taken through Save As, and its result is returned directly.
                        if ( ViewModel.PackageFolderPath.IsNullOrEmpty())
                        {
                            return SaveAs(false);
                        }
                        // The caller may proceed only when the save left no changes behind.
                        await SaveFile(ViewModel.PackageFolderPath, null);
                        return !ViewModel.HasChanges;
                    case CloseApplicationDialog.State.DontSave:
                        return true;
                    case CloseApplicationDialog.State.Cancel:
                        return false;
                }
            }
            return false;
        }
        #endregion #############################################################################################

        #region Tree View Nodes #############################################################################################

        /// <summary>
        /// Finds the TreeViewItem for a data item at any depth. It first asks the given generator,
        /// then searches each generated child container depth-first. Containers that have not been
        /// generated are skipped (for example, under collapsed nodes), so their subtrees are not
        /// searched and null can come back.
        /// </summary>
        private static TreeViewItem TreeViewContainerFromItem(ItemContainerGenerator containerGenerator, object item)
        {
            var container = (TreeViewItem)containerGenerator.ContainerFromItem(item);
            if (container != null)
            {
                return container;
            }

            foreach (var currentItem in containerGenerator.Items)
            {
                var currentContainer = containerGenerator.ContainerFromItem(currentItem) as TreeViewItem;
                if (currentContainer == null)
                {
                    continue;
                }

                // Checks the child's own generator directly before recursing, so an item that is a
                // direct grandchild is found without going deeper.
                container = currentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                {
                    return container;
                }
                container = TreeViewContainerFromItem(currentContainer.ItemContainerGenerator, item);
                if (container != null)
                {
                    return container;
                }
            }
            return null;
        }

        /// <summary>
        /// A null screen is replaced by a new ScreenInfo before IndexOf, so the list is never
        /// searched for null itself.
        /// </summary>
        private int GetScreenIndex(ScreenInfo screen)
        {
            return ViewModel.Package.Screens.IndexOf(screen ?? new ScreenInfo());
        }

        /// <summary>
        /// Each root getter casts with 'as' and then indexes or dereferences the result. If the
        /// tree is not built or the children are in a different order, this throws instead of
        /// returning null.
        /// </summary>
        internal TreeViewNodeItem GetDataRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[0] as TreeViewNodeItem);
        }
        internal TreeViewNodeItem GetVariableRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[1] as TreeViewNodeItem);
        }
        internal TreeViewNodeItem GetScriptRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem);
        }
        internal TreeViewNodeItem GetTimerScriptRoot()
        {
            // Timers are the first child of the script root. For non-UI packages, index 0 is also
            // what GetGlobalFunctionsScriptRoot returns.
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[0] as TreeViewNodeItem;
        }
        internal TreeViewNodeItem GetGlobalEventsScriptRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[2] as TreeViewNodeItem;
        }
        /// <summary>
        /// The position of the function folder depends on the package type: index 1 for UI
        /// packages, index 0 otherwise.
        /// </summary>
        internal TreeViewNodeItem GetGlobalFunctionsScriptRoot()
        {
            var index = ViewModel.Package.Type == PackageInfoTypes.UI ? 1 : 0;

            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[index] as TreeViewNodeItem;
        }

        /// <summary>
        /// The after-reload folder is at index 4 for UI packages and index 1 otherwise, matching
        /// the same type switch as the function folder.
        /// </summary>
        internal TreeViewNodeItem GetRefreshedScriptRoot()
        {
            var index = ViewModel.Package.Type == PackageInfoTypes.UI ? 4 : 1;
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[index] as TreeViewNodeItem;
        }
        internal TreeViewNodeItem GetActivationScriptRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[3] as TreeViewNodeItem;
        }
        internal TreeViewNodeItem GetControlScriptRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[2] as TreeViewNodeItem).Children[5] as TreeViewNodeItem;
        }
        /// <summary>
        /// Returns the ancestor of item that sits directly under the control script root, which is
        /// its screen folder. Example: a leaf under Screen1/Folder_1 returns the Screen1 node. It
        /// returns null if item is not inside the control root.
        /// </summary>
        private TreeViewNodeItem GetControlScriptScreenFolder(TreeViewBaseItem item)
        {
            var controlRoot = GetControlScriptRoot();
            if (controlRoot == null || item == null) return null;
            TreeViewNodeItem current = item as TreeViewNodeItem;
            // A leaf has no node of its own to return, so the walk starts from its parent. A node
            // starts from itself.
            var parent = current != null ? current.Parent : item.Parent;
            // Climbs one level per iteration until the next parent is the control root or the top
            // of the tree is reached.
            while (parent != null && parent != controlRoot)
            {
                current = parent;
                parent = parent.Parent;
            }
            // If the walk hit the top without meeting the control root, the item belongs to
            // another branch. A leaf placed directly under the control root also ends with current
            // still null.
            if (parent != controlRoot) return null;
            return current;
        }

        /// <summary>
        /// Finds a leaf node by its Data (e.g. script tag like "OnMouseLeftButtonDown") in a specific screen of the control explorer.
        /// </summary>
        private TreeViewLeafItem GetControlScriptLeafInScreen(string leafData, string screenName)
        {
            // Only direct node children of the control root are treated as screen folders, matched
            // by Name ignoring case. The first script item whose Data matches is returned.
            if (string.IsNullOrEmpty(leafData) || string.IsNullOrEmpty(screenName)) return null;
            var controlRoot = GetControlScriptRoot();
            var screenFolder = controlRoot?.Children.OfType<TreeViewNodeItem>()
                .FirstOrDefault(n => string.Equals(n.Name, screenName, StringComparison.OrdinalIgnoreCase));
            if (screenFolder == null) return null;
            foreach (var scriptItem in screenFolder.GetScriptItems())
            {
                if (string.Equals(scriptItem.Data, leafData, StringComparison.OrdinalIgnoreCase))
                {
                    return scriptItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a folder node by its Name (e.g. "Folder_1") in a specific screen of the control explorer.
        /// </summary>
        private TreeViewNodeItem GetControlScriptFolderInScreen(string folderName, string screenName)
        {
            // The screen folder itself counts as a match when its name equals folderName.
            // Otherwise the folder is searched depth-first below it.
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(screenName)) return null;
            var controlRoot = GetControlScriptRoot();
            var screenFolder = controlRoot?.Children.OfType<TreeViewNodeItem>()
                .FirstOrDefault(n => string.Equals(n.Name, screenName, StringComparison.OrdinalIgnoreCase));
            if (screenFolder == null) return null;
            if (string.Equals(screenFolder.Name, folderName, StringComparison.OrdinalIgnoreCase))
            {
                return screenFolder;
            }
            return FindDescendantFolderByName(screenFolder, folderName);
        }

        /// <summary>
        /// Searches depth-first, in child order, and looks only at node children, so leaves are
        /// never returned. The first folder with a matching name wins, even if a later one has the
        /// same name.
        /// </summary>
        private static TreeViewNodeItem FindDescendantFolderByName(TreeViewNodeItem node, string name)
        {
            foreach (var child in node.Children.OfType<TreeViewNodeItem>())
            {
                if (string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
                var found = FindDescendantFolderByName(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Maps a script tag to the tree folder that holds scripts of that kind. The tag match is
        /// exact and case-sensitive.
        /// </summary>
        private TreeViewNodeItem GetScriptRootForTag(string scriptTag)
        {
            TreeViewNodeItem item;
            switch (scriptTag)
            {
                case "Endless":
                case "OnceAfterDelay":
                case "Scheduled":
                case "Manual":
                    item = GetTimerScriptRoot();
                    break;
                case "CallEnded":
                case "Swipe":
                case "ScreenClicked":
                case "KeyPressed":
                case "KeyInput":
                case "CallIncoming":
                case "CallStarted":
                case "ScriptError":
                case "DialSignalReceived":
                case "ReloadOfDataSourceFailed":
                    item = GetGlobalEventsScriptRoot();
                    break;
                case "Function":
                    item = GetGlobalFunctionsScriptRoot();
                    break;
                case "OnScreenActivation":
                    item = GetActivationScriptRoot();
                    break;   
                case "AfterDataReload":
                    item = GetRefreshedScriptRoot();
                    break;
                // Any tag that is not listed, including null, goes to the function folder, the
                // same as "Function".
                default:
                    item = GetGlobalFunctionsScriptRoot();
                    break;
            }
            return item;
        }

        /// <summary>
        /// Each script item checked before a match must hold a (object, ScriptInfo) tuple in
        /// Object, or the unboxing cast throws. The match is on the ScriptInfo held in Item2,
        /// compared with ==.
        /// </summary>
        internal TreeViewBaseItem GetScriptItem(ScriptInfo script)
        {
            return GetScriptRoot().GetScriptItems().FirstOrDefault(i => ((ValueTuple<object, ScriptInfo>)i.Object).Item2 == script);
        }
        /// <summary>
        /// Compares Data ignoring case. An item with null Data would throw before a match is found.
        /// </summary>
        internal TreeViewBaseItem GetScriptItem(string data)
        {
            return GetScriptRoot().GetScriptItems().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        internal TreeViewNodeItem GetScriptFolderNode(string data)
        {
            return GetScriptRoot().GetScriptFolderNodes().FirstOrDefault(n => n.Name.Equals(data, StringComparison.OrdinalIgnoreCase));
        }

        internal TreeViewNodeItem GetScreenRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[4] as TreeViewNodeItem);
        }
        internal TreeViewNodeItem GetResourceRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[3] as TreeViewNodeItem);
        }

        /// <summary>
        /// Uses the same child index, 3, as GetResourceRoot.
        /// </summary>
        internal TreeViewNodeItem GetHubflowRoot()
        {
            return ((PackageExplorerTreeView.Items[0] as TreeViewNodeItem).Children[3] as TreeViewNodeItem);
        }
        /// <summary>
        /// Items are skipped unless their Data passes IsNoneNullOrEmpty, so the Equals call is
        /// never made on them.
        /// </summary>
        internal TreeViewBaseItem GetHubflowItem(string data)
        {
            return GetHubflowRoot().GetHubflowItems().FirstOrDefault(n => n.Data.IsNoneNullOrEmpty() && n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        internal TreeViewBaseItem GetDataItem(string data)
        {
            return GetDataRoot().GetDataItems().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        internal TreeViewBaseItem GetVariableItem(string data)
        {
            return GetVariableRoot().GetVariableItems().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        internal TreeViewBaseItem GetScreenItem(string data)
        {
            return GetScreenRoot().GetScreenNodes().FirstOrDefault(n => n.Name.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Searches the data root before the variable root. If a query exists under both, the one
        /// under data is returned.
        /// </summary>
        internal TreeViewBaseItem GetQueryItem(string data)
        {
            return GetDataRoot().GetQueryNodes().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase)) ??
                GetVariableRoot().GetQueryNodes().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        internal TreeViewNodeItem GetDataFolderNode(string data)
        {
            return GetDataRoot().GetDataFolderNodes().FirstOrDefault(n => n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Data items take precedence, and variables are searched only when no data item matches.
        /// </summary>
        internal TreeViewBaseItem GetDataOrVariableItem(string data)
        {
            return GetDataItem(data) ?? GetVariableItem(data);
        }
        #endregion
    }
}
