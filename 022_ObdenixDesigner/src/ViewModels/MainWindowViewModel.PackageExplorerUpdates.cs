/*
 * Keeps the main window's package explorer tree in step with the loaded package. It rebuilds the
 * scripts branch while keeping expand and selection state, rebinds a refreshed data-event script,
 * removes resource leaves, and drops stale folder info. It filters the tree by name and tags by
 * setting IsMatched and IsExpanded on every item. All of this depends on fixed child positions
 * under PackageExplorerItems[0]: 0, 1 and 4 are branches expanded by default, 2 holds scripts and
 * 3 holds resources. Property and collection change handlers forward package, manifest and
 * cloud-connection changes to title, change-flag and context-menu updates.
 */
using Google.Apis.Auth.OAuth2;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Themes;
using Obdenix.ExtensionKit.Hosting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Obdenix.Designer.ViewModels;

internal partial class MainWindowViewModel : ViewModelBase
{
  /// <summary>
  /// Depth-first search that removes the first leaf whose Data equals resourcePath from its parent
  /// and returns true, or returns false if none is found. When no collection is passed, the search
  /// starts at the resources branch (Children[3]).
  /// </summary>
  public bool DeletePackageExplorerResourceLeafItemByResourceName(
    string resourcePath,
    ObservableCollection<object> packageExplorerResourceItems = null)
  {
    if (packageExplorerResourceItems == null)
    {
      packageExplorerResourceItems = (this.PackageExplorerItems[0].Children[3] as TreeViewNodeItem).Children;
      if (this.DeletePackageExplorerResourceLeafItemByResourceName(resourcePath, packageExplorerResourceItems))
        return true;
    }
    foreach (object packageExplorerResourceItem in packageExplorerResourceItems)
    {
      // Only folders that have children are searched recursively. A true result from a subtree
      // stops the whole search.
      if (packageExplorerResourceItem is TreeViewNodeItem folderNode && folderNode.Children.Count > 0)
      {
        if (!this.DeletePackageExplorerResourceLeafItemByResourceName(resourcePath, folderNode.Children))
          continue;
        return true;
      }
      if (packageExplorerResourceItem is TreeViewLeafItem treeViewLeafItem && treeViewLeafItem.Data == resourcePath)
      {
        // Returning right after the removal means the loop does not go on enumerating a collection
        // that may have just changed.
        treeViewLeafItem.Parent?.Children.Remove(treeViewLeafItem);
        return true;
      }
    }
    return false;
  }

  private void AddSupportedThemesList()
  {
    this.SupportedThemes = ThemeManager.GetThemes().ToList<string>();
    string themeFromSettings = SettingsHelper.ReadSelectedTheme();
    string themeOrFallback = string.IsNullOrEmpty(themeFromSettings) ? "Light" : themeFromSettings;
    // Fallback chain, always compared case-insensitively: the saved theme (or "Light" if none is
    // saved), then "Light", then the first listed theme. The result is null only when no themes
    // exist. For example, a saved "dark" with themes {"Light","Dark"} selects "Dark".
    string selectedTheme = this.SupportedThemes.FirstOrDefault<string>((a => string.Equals(a, themeOrFallback, StringComparison.OrdinalIgnoreCase))) ?? this.SupportedThemes.FirstOrDefault<string>((a => string.Equals(a, "Light", StringComparison.OrdinalIgnoreCase))) ?? this.SupportedThemes.FirstOrDefault<string>();
    this.SelectedTheme = selectedTheme;
  }

  /// <summary>
  /// Replaces the scripts branch (Children[2]) with a freshly built node. State is captured by
  /// folder name beforehand, because the old node instances are discarded.
  /// </summary>
  public void UpdateScriptsInPackageExplorer(bool saveSelectedState = false)
  {
    this.Package?.RepairControlEventScriptPaths();
    bool isExpanded = (this.PackageExplorerItems[0].Children[2] as TreeViewNodeItem).IsExpanded;
    Dictionary<string, bool> expandedStateFolder = new Dictionary<string, bool>();
    Dictionary<string, Dictionary<string, bool>> folderNameToExpandedState = new Dictionary<string, Dictionary<string, bool>>();
    foreach (object child in (this.PackageExplorerItems[0].Children[2] as TreeViewNodeItem).Children)
    {
      if (child is TreeViewNodeItem treeViewNodeItem)
      {
        // Folder names under the scripts branch must be unique, since Dictionary.Add throws on a
        // duplicate key.
        expandedStateFolder.Add(treeViewNodeItem.Name, treeViewNodeItem.IsExpanded);
        if (saveSelectedState)
        {
          Dictionary<string, bool> expandedStateFile = new Dictionary<string, bool>();
          foreach (object descendant in treeViewNodeItem.Children)
          {
            if (descendant is TreeViewBaseItem treeViewBaseItem)
            {
              string name = treeViewBaseItem.Name;
              // When the leaf carries a (object, ScriptInfo) tuple, the script's own name is used
              // as the key instead of the display name.
              if (treeViewBaseItem.Object is ValueTuple<object, ScriptInfo> valueTuple && !name.Equals(valueTuple.Item2.Name))
                name = valueTuple.Item2.Name;
              // For duplicate names, the first item's selection state is kept.
              if (!expandedStateFile.ContainsKey(name))
                expandedStateFile.Add(name, treeViewBaseItem.IsSelected);
            }
          }
          if (!folderNameToExpandedState.ContainsKey(treeViewNodeItem.Name))
            folderNameToExpandedState.Add(treeViewNodeItem.Name, expandedStateFile);
        }
      }
    }
    this.PackageExplorerItems[0].Children[2] = PackageHelper.GetTreeViewNodeForScripts(this.Package, this.PackageExplorerItems[0]);
    (this.PackageExplorerItems[0].Children[2] as TreeViewNodeItem).IsExpanded = isExpanded;
    foreach (object child in (this.PackageExplorerItems[0].Children[2] as TreeViewNodeItem).Children)
    {
      // isExpanded is reused as the out target here. The branch's own value was already applied on
      // the line above.
      if (child is TreeViewNodeItem packageExplorer && expandedStateFolder.TryGetValue(packageExplorer.Name, out isExpanded))
      {
        packageExplorer.IsExpanded = isExpanded;
        Dictionary<string, bool> expandedStateFile;
        if (saveSelectedState && folderNameToExpandedState.TryGetValue(packageExplorer.Name, out expandedStateFile))
        {
          foreach (object descendant in packageExplorer.Children)
          {
            if (descendant is TreeViewBaseItem treeViewBaseItem && expandedStateFile.TryGetValue(treeViewBaseItem.Name, out bool isSelected))
              treeViewBaseItem.IsSelected = isSelected;
          }
        }
      }
    }
    // Reapplies the current filter to the new nodes without changing expansion, so the restored
    // expansion stays in place.
    this.OnExplorerFilterChanged(false);
    this.RaisePropertyChanged("ScriptsPackageExplorerItems");
  }

  /// <summary>
  /// Finds the data-events folder inside the scripts branch: at index 4 for UI packages and at
  /// index 1 otherwise. Each index is bounds-checked, so a missing folder just skips the rebind.
  /// </summary>
  internal void UpdateRefreshedScriptObjectInPackageExplorer(string name)
  {
    TreeViewNodeItem packageExplorerItemsChild = this.PackageExplorerItems[0];
    int dataEventsFolderIndex = this.Package.Type == PackageInfoTypes.UI ? 4 : 1;
    TreeViewNodeItem dataEventsFolder = null;
    TreeViewNodeItem target;
    if (packageExplorerItemsChild.Children.Count > 2 && packageExplorerItemsChild.Children[2] is TreeViewNodeItem scriptsNode && scriptsNode.Children.Count > dataEventsFolderIndex && (target = scriptsNode.Children[dataEventsFolderIndex] as TreeViewNodeItem) != null)
      dataEventsFolder = target;
    // Cast expects that folder to contain only leaf items and throws on any other child.
    IEnumerable<TreeViewLeafItem> dataEventLeaves = dataEventsFolder?.Children.Cast<TreeViewLeafItem>();
    TreeViewLeafItem treeViewLeafItem = dataEventLeaves != null ? dataEventLeaves.FirstOrDefault<TreeViewLeafItem>(a => a.Name == name) : null;
    if (treeViewLeafItem != null)
    {
      // The first data-event script whose element has this name is taken; if none exists,
      // dataEventScript is null and the next line throws.
      Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject> dataEventScript = this.Package.GetScripts<ScriptInfo>(null).FirstOrDefault<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>(s => s.Item3 is DataEventScriptInfo && (s.Item2 as DataElementInfo).Name == name);
      ValueTuple<object, ScriptInfo> valueTuple = new ValueTuple<object, ScriptInfo>(dataEventScript.Item2, dataEventScript.Item3);
      treeViewLeafItem.Object = valueTuple;
      // Query nodes with the same name (invariant-culture comparison) are pointed at the refreshed
      // data element as well.
      foreach (TreeViewNodeItem queryNode in packageExplorerItemsChild.GetQueryNodes())
      {
        if (queryNode.Name.Equals(name, StringComparison.InvariantCulture))
          queryNode.Object = valueTuple.Item1;
      }
    }
    // Raised even when no matching leaf was found.
    this.RaisePropertyChanged("ScriptsPackageExplorerItems");
  }

  /// <summary>
  /// The flag becomes true as soon as any descendant has at least one tag. Items with no info or an
  /// empty tag list count as untagged.
  /// </summary>
  internal void CheckPackageExplorerTags()
  {
    bool hasTags = this.PackageExplorerItems[0].GetDescendants().Any<TreeViewBaseItem>(p =>
    {
      IReadOnlyCollection<string> tags = p.PackageExplorerItemInfo?.Tags;
      return tags != null && tags.Count > 0;
    });
    this.PackageExplorerCurrentHasTags = hasTags;
  }

  /// <summary>
  /// A null package counts as not using WPF-only components. The notification fires only when the
  /// value actually changes.
  /// </summary>
  internal void CheckForComponentsOnlyUsedByTheWpfRuntime()
  {
    bool usesWpfRuntimeComponents = this.Package?.ContainsComponentsOnlyUsedByTheWpfRuntime() ?? false;
    if (usesWpfRuntimeComponents == this.UsesWpfRuntimeComponents)
      return;
    this.UsesWpfRuntimeComponents = usesWpfRuntimeComponents;
    this.RaisePropertyChanged("UsesWpfRuntimeComponents");
  }

  private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (!(e.PropertyName == "Package"))
      return;
    this.RaisePropertyChanged("ApplicationTitle");
  }

  /// <summary>
  /// Every package property change raises HasChanges and rechecks WPF-only components, not just the
  /// manifest.
  /// </summary>
  private void OnPackagePropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (e.PropertyName == "Manifest")
      this.RaisePropertyChanged("ApplicationTitle");
    this.RaisePropertyChanged("HasChanges");
    this.CheckForComponentsOnlyUsedByTheWpfRuntime();
  }

  /// <summary>
  /// Refreshes the shared cloud connections menu only when the added or removed items include a
  /// CloudResourceConnectionInfo. For example, adding a plain connection returns early, while
  /// removing a cloud connection reaches the refresh through OldItems.
  /// </summary>
  private async void OnConnectionCollectionChanged(
    object sender,
    NotifyCollectionChangedEventArgs args)
  {
    bool? noResult;
    bool? hasCloudConnection;
    if (args.NewItems == null)
    {
      noResult = new bool?();
      hasCloudConnection = noResult;
    }
    else
    {
      IEnumerable<CloudResourceConnectionInfo> source = args.NewItems.OfType<CloudResourceConnectionInfo>();
      if (source == null)
      {
        noResult = new bool?();
        hasCloudConnection = noResult;
      }
      else
        hasCloudConnection = new bool?(source.Any<CloudResourceConnectionInfo>());
    }
    bool? isCloudConnectionChange = hasCloudConnection;
    // GetValueOrDefault treats a null result, such as a Reset with no NewItems, as false, so
    // OldItems is then checked.
    if (!isCloudConnectionChange.GetValueOrDefault())
    {
      IEnumerable<CloudResourceConnectionInfo> source = args.OldItems?.OfType<CloudResourceConnectionInfo>();
      if (source == null)
      {
        noResult = new bool?();
        hasCloudConnection = noResult;
      }
      else
        hasCloudConnection = new bool?(source.Any<CloudResourceConnectionInfo>());
      isCloudConnectionChange = hasCloudConnection;
      if (!isCloudConnectionChange.GetValueOrDefault())
        return;
    }
    MainWindow.Current.RefreshSharedCloudResourceConnectionsContextMenu(this.Package);
  }

  /// <summary>
  /// With no text filter and no tags filter, every item is shown and deselected, and expand state
  /// is optionally reset. Otherwise all items are first unmatched, then each match is shown
  /// together with its subtree and its ancestors.
  /// </summary>
  internal void OnExplorerFilterChanged(bool changeExpandCollapse = true)
  {
    IEnumerable<TreeViewBaseItem> descendants = this.PackageExplorerItems[0].GetDescendants();
    if (this.ExplorerCurrentFilter.IsNullOrEmpty())
    {
      List<string> explorerCurrentTagsFilter = this.ExplorerCurrentTagsFilter;
      if (explorerCurrentTagsFilter == null || !(explorerCurrentTagsFilter).Any<string>())
      {
        foreach (TreeViewBaseItem item in descendants)
        {
          if (changeExpandCollapse)
            item.IsExpanded = false;
          item.IsSelected = false;
          item.IsMatched = true;
        }
        if (changeExpandCollapse)
        {
          (this.PackageExplorerItems[0].Children[0] as TreeViewNodeItem).IsExpanded = true;
          (this.PackageExplorerItems[0].Children[1] as TreeViewNodeItem).IsExpanded = true;
          // Branches 3 and 4 are expanded only for UI packages, and this check reads
          // ObdenixProject.Package.
          if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
          {
            (this.PackageExplorerItems[0].Children[3] as TreeViewNodeItem).IsExpanded = true;
            (this.PackageExplorerItems[0].Children[4] as TreeViewNodeItem).IsExpanded = true;
          }
          this.SetPackageExplorerItemsExpandCollapse();
        }
        return;
      }
    }
    // Clearing every match first keeps items that fail the criteria hidden. With
    // changeExpandCollapse, it also collapses them.
    this.SetChildrenMatch(descendants, false, changeExpandCollapse);
    foreach (TreeViewBaseItem treeViewBaseItem in descendants.Where<TreeViewBaseItem>(s => this.IsCriteriaMatched(s.Name, this.ExplorerCurrentFilter, s.PackageExplorerItemInfo?.Tags, this.ExplorerCurrentTagsFilter)))
    {
      treeViewBaseItem.IsMatched = true;
      if (changeExpandCollapse)
        treeViewBaseItem.IsExpanded = true;
      IEnumerable<TreeViewNodeItem> ancestors = treeViewBaseItem.GetAncestors();
      // A matching folder shows its whole subtree, even children that fail the criteria
      // themselves.
      if (treeViewBaseItem is TreeViewNodeItem matchedNode)
      {
        foreach (TreeViewBaseItem descendant in matchedNode.GetDescendants())
        {
          descendant.IsMatched = true;
          if (changeExpandCollapse)
            descendant.IsExpanded = true;
        }
      }
      // Ancestors are marked so the path down to each match stays visible.
      foreach (TreeViewNodeItem ancestor in ancestors)
      {
        ancestor.IsMatched = true;
        if (changeExpandCollapse)
          ancestor.IsExpanded = true;
      }
    }
  }

  /// <summary>
  /// The name test passes on empty criteria, or when source contains, starts with or ends with the
  /// criteria (case-sensitively or lowercased). It also passes when criteria ends with source, so
  /// criteria "MyMainScreen" matches "MainScreen". The tag test passes when no tag filter is set;
  /// otherwise the node must share at least one tag, and null node tags fail. Both tests must pass.
  /// </summary>
  private bool IsCriteriaMatched(
    string source,
    string criteria,
    IReadOnlyCollection<string> nodeTags,
    IReadOnlyCollection<string> explorerCurrentTagsFilter)
  {
    bool isNameMatched = criteria.IsNullOrEmpty() || source.Contains(criteria) || source.ToLower().Contains(criteria.ToLower()) || criteria.EndsWith(source) || source.ToLower().EndsWith(criteria.ToLower()) || source.StartsWith(criteria) || source.ToLower().StartsWith(criteria.ToLower());
    int areTagsMatched;
    if (explorerCurrentTagsFilter == null || !explorerCurrentTagsFilter.Any<string>())
    {
      areTagsMatched = 1;
    }
    else
    {
      IEnumerable<string> sharedTags = nodeTags?.Intersect<string>(explorerCurrentTagsFilter);
      areTagsMatched = sharedTags != null ? (sharedTags.Any<string>() ? 1 : 0) : 0;
    }
    // The two 0/1 values are combined with a bitwise AND, so this is a logical AND of the name and
    // tag tests.
    return ((isNameMatched ? 1 : 0) & areTagsMatched) != 0;
  }

  /// <summary>
  /// Applies one matched state to every item. With changeExpandCollapse, expansion follows that
  /// state.
  /// </summary>
  private void SetChildrenMatch(
    IEnumerable<TreeViewBaseItem> nodes,
    bool isMatched,
    bool changeExpandCollapse)
  {
    foreach (TreeViewBaseItem node in nodes)
    {
      node.IsMatched = isMatched;
      if (changeExpandCollapse)
        node.IsExpanded = isMatched;
    }
  }

  /// <summary>
  /// Removes folder-info entries for each node type whose key matches no current node of that type.
  /// A node's key is its Data, or its type name when Data is null.
  /// </summary>
  internal void CleanupPackageExplorerFoldersInfo()
  {
    Dictionary<TreeViewNodeItemTypes, List<string>> dictionary = new Dictionary<TreeViewNodeItemTypes, List<string>>();
    IEnumerable<TreeViewBaseItem> items = this.PackageExplorerItems[0].GetDescendants();
    foreach (KeyValuePair<TreeViewNodeItemTypes, Dictionary<string, PackageExplorerItemInfo>> key in this.Package.PackageExplorerInfo.PackageExplorerFoldersInfo)
    {
      foreach (KeyValuePair<string, PackageExplorerItemInfo> unknownItem in this.Package.PackageExplorerInfo.PackageExplorerFoldersInfo[key.Key].Where<KeyValuePair<string, PackageExplorerItemInfo>>(keyItem => !items.Any<TreeViewBaseItem>(p => p is TreeViewNodeItem node && node.Type == key.Key && (node.Data ?? node.Type.ToString()) == keyItem.Key)))
      {
        if (!dictionary.ContainsKey(key.Key))
          dictionary.Add(key.Key, new List<string>());
        dictionary[key.Key].Add(unknownItem.Key);
      }
    }
    // Removals happen only after collection, and over a copied list, so no dictionary is changed
    // while it is being enumerated.
    foreach (KeyValuePair<TreeViewNodeItemTypes, List<string>> keyValuePair in dictionary.ToList<KeyValuePair<TreeViewNodeItemTypes, List<string>>>())
    {
      foreach (string str in keyValuePair.Value)
        this.Package.PackageExplorerInfo.PackageExplorerFoldersInfo[keyValuePair.Key].Remove(str);
    }
  }

  /// <summary>
  /// All properties are init-only, so an instance's values are fixed once its object initializer
  /// has run.
  /// </summary>
  private sealed class InstallableExtension
  {
    public string ID { get; init; }

    public string DisplayName { get; init; }

    public string DownloadUrl { get; init; }

    public string PackageFolderPath { get; init; }

    public ExtensionCatalogEntry PackageCatalogEntry { get; init; }
  }
}
