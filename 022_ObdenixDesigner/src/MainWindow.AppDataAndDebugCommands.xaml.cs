/*
 * Handles main window commands. These cover package explorer edits (deleting resource folders,
 * editing activation and control event scripts, renaming control groups), opening and saving a
 * package on the desktop, direct deploy, and app data and cache folder upkeep. Debug commands dump
 * package content to text dialogs or temp files opened through the shell. Most handlers run their
 * body through TryRun, TryRunWithDispatcher or TryRunWithDispatcherAsync and work on the shared
 * ViewModel, its Package, the Designer surface and PackageExplorerTreeView. In each case the view
 * model or model is changed first and the explorer tree is then brought in line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents.DocumentStructures;
using Path = System.IO.Path;
using System.Threading.Tasks;
using Button = System.Windows.Controls.Button;
using System.ComponentModel;


namespace Obdenix.Designer;

public partial class MainWindow : ObdenixWindow
{
	#region Event Handling

  #region Commands
  /// <summary>
  /// Deletes a resource folder only after the view model allows it and the user confirms. The tree
  /// is then changed to match what the view model removed.
  /// </summary>
  private void OnDeleteResourceFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      TreeViewNodeItem nodeItem = e.Item as TreeViewNodeItem;

      if (!this.ViewModel.CanDeleteResourceFolder(nodeItem))
      {
        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ResourceFolderCannotBeDeleted_SinceAtLeastOneImageIsStillBou"));
        return;
      }

      if (!MessageBoxHelper.Confirm(this, string.Format(ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheFolder_0_"), nodeItem.Name)))
        return;

      // The view model removes the folder before the tree is touched, so the explorer only
      // reflects a deletion that has already happened.
      this.ViewModel.DeleteResourceFolder(nodeItem);

      // A node that carries Data is removed from its parent, and the parent is selected so the
      // selection does not stay on a detached node. A node without Data is kept in the tree and
      // only emptied.
      if (nodeItem.Data != null)
      {
        nodeItem.Parent.Children.Remove(nodeItem);
        nodeItem.Parent.IsSelected = true;
      }
      else
      {
        // Enumerating an array copy lets the loop remove items from Children without changing the
        // collection it is iterating.
        foreach (object child in nodeItem.Children.ToArray())
          nodeItem.Children.Remove(child);
      }

      // Runs after the tree change so the folder info is cleaned against the tree's new state.
      this.ViewModel.CleanupPackageExplorerFoldersInfo();
    });
  }

  /// <summary>
  /// Edits a screen's activation script. When the screen has none, an empty script named
  /// "Activation" is handed to the editor, and it is only attached to the screen when the editor
  /// reports it through UpdatedOrAddedScript.
  /// </summary>
  private void OnEditActivationScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
  {
    this.TryRun(() =>
    {
      if (e.Item is TreeViewNodeItem nodeItem &&
          nodeItem.Object is ScreenInfo screen)
      {
        var script = screen.ActivationScript;

        if (script == null)
          script = new ActivationScriptInfo() { Script = string.Empty, Name = "Activation" };

        var dialog = new EditScriptDataDialog(
          script, infoObject: screen) { Owner = this };

        // A non-blank added script becomes the screen's script and the explorer is refreshed. A
        // non-blank update touches the screen only when it is the screen's current script. A blank
        // update clears the script, while a blank add is ignored, so no empty script is attached.
        dialog.ScriptEditorControl.UpdatedOrAddedScript += (scriptEditorControl, eventArgs) =>
        {
          if (!string.IsNullOrWhiteSpace(eventArgs.Script.Script))
          {
            if (eventArgs.IsAdded)
            {
              screen.ActivationScript = eventArgs.Script as ActivationScriptInfo;
              this.ViewModel.UpdateScriptsInPackageExplorer(false);
            }
            else
            {
              if (eventArgs.Script.Equals(screen.ActivationScript))
              {
                // Assigning null first makes the next assignment a real change even though the
                // same object is put back.
                screen.ActivationScript = null;
                screen.ActivationScript = eventArgs.Script as ActivationScriptInfo; // trigger raising
              }
            }
          }
          else if (!eventArgs.IsAdded)
          {
            screen.ActivationScript = null;
          }
        };

        dialog.ShowDialog();
      }
    });
  }

  /// <summary>
  /// Acts only when the event args carry an event script and the item is a ControlInfo. The
  /// explorer's script list is refreshed only when the dialog returns true.
  /// </summary>
  private void OnEditControlEventScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
  {
    this.TryRun(() =>
    {
      if (e is EditControlEventScriptEventArgs eventArgs &&
          eventArgs.EventScript != null)
      {
        if (eventArgs.Item is ControlInfo control)
        {
          var dialog = new EditScriptDataDialog(
            eventArgs.EventScript, eventControl: control) { Owner = this };

          if (dialog.ShowDialog() == true)
            this.ViewModel.UpdateScriptsInPackageExplorer(false);
        }
      }
    });
  }

  /// <summary>
  /// Renames a control group, rejecting names already used by another named group on the current
  /// screen, compared without regard to case.
  /// </summary>
  private void OnEditControlGroupNameCommandExecuted(object sender, TreeViewItemEventArgs e)
  {
    this.TryRun(() =>
    {
      if (e.Item is TreeViewNodeItem nodeItem)
      {
        if (nodeItem.Object is ControlGroupInfo group)
        {
          // Only groups of the screen at CurrentScreenIndex are checked, so names may repeat
          // across screens.
          var screen = this.ViewModel.Package.Screens[this.ViewModel.CurrentScreenIndex];
          var groupNames = screen.Groups.GetAll()
            .Where(g => g.Name.IsNotNullOrWhiteSpace())
            .Select(g => g.Name.ToLowerInvariant())
            .Distinct().ToList();

          // The group's own name is removed from the list so that keeping or re-casing the current
          // name is not reported as a clash.
          var originalGroupName = group.Name?.ToLowerInvariant();

          if (originalGroupName.IsNotNullOrEmpty())
            groupNames.Remove(originalGroupName);

          var validation = new GeneralTextInputDialog.Validation(groupName =>
          {
            // Input is lower-cased and trimmed before comparing. For example, with groups "Left"
            // and "Right", renaming "Left" to "RIGHT " gives "right", which is checked against the
            // remaining list ["right"].
            groupName = groupName?.ToLowerInvariant()?.Trim() ?? string.Empty;

            if (originalGroupName != groupName)
            {
              if (!groupNames.IsUnique(groupName, m => m, StringComparison.OrdinalIgnoreCase))
              {
                MessageBoxHelper.ShowError(this,
                  ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup"));
                return false;
              }
            }

            return true;
          });

          var dialog =
            new GeneralTextInputDialog(
              ResourcesHelper.GetValue("_General_RenameGroup"), group.Name,
              ResourcesHelper.GetValue("_General_GroupName"), validation, true)
              { Owner = this };

          // The rename is applied only when the dialog is confirmed, the value is not blank and it
          // differs from the original name ignoring case.
          if (dialog.ShowDialog() == true &&
              !dialog.NewValue.Equals(originalGroupName, StringComparison.InvariantCultureIgnoreCase) &&
              dialog.NewValue.IsNotNullOrWhiteSpace())
          {
            var newGroupName = dialog.NewValue;

            // Groups that belong to a component instance show the component definition name with
            // the group name in brackets. For example, definition "Gauge" and new name "rpm" give
            // "Gauge (rpm)"; other groups show the bare name.
            var componentInstance = ComponentHelper.GetInstanceForGroup(group);
            var componentDefinition = componentInstance != null ? ComponentHelper.GetDefinition(componentInstance) : null;

            if (componentDefinition != null)
              nodeItem.Name = componentDefinition.Name + " (" + newGroupName + ")";
            else
              nodeItem.Name = newGroupName;

            group.Name = newGroupName;

            (this.PackageExplorerTreeView.Items).Refresh();
            // Refreshing the items view and forcing a layout pass makes the renamed node's label
            // show immediately.
            this.PackageExplorerTreeView.UpdateLayout();
          }
        }
      }
    });
  }

  /// <summary>
  /// The method is async void, so its own try/catch is what reports failures. ConfigureAwait(true)
  /// brings the continuation back to the UI context for AddRecentFile.
  /// </summary>
  private async void OnOpenFromDesktopCommandExecuted(object sender, EventArgs e)
  {
    try
    {
      var viewModel = this.ViewModel;
      // Looks for Obdenix.zip on the desktop first and falls back to Obdenix.pbmx. It warns when
      // neither exists.
      var packageFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Obdenix.zip");

      if (!File.Exists(packageFilePath))
      {
        packageFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Obdenix.pbmx");

        if (!File.Exists(packageFilePath))
        {
          MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoObdenixPackageWithNameObdenix_zipOrObdenix_pbmxAvail"));
          return;
        }
      }

      // The file is added to the recent list only when loading reports success.
      if (await viewModel.CreateNewPackageAsync(packageFilePath, null, false).ConfigureAwait(true))
        this.ViewModel.AddRecentFile(packageFilePath, false);
    }
    catch (Exception exception)
    {
      MessageBoxHelper.ShowError(this, exception);
    }
  }

  /// <summary>
  /// Saves the current package as Obdenix.zip on the desktop. Wait() blocks until the save task
  /// completes. The callback shows a message and marks the package unchanged.
  /// </summary>
  private void OnSaveToDesktopCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      var packageFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Obdenix.zip");

      this.SaveFileAsync(packageFilePath, () =>
      {
        this.ShowDebugMessage("Obdenix.zip has been saved to desktop.");
        this.ViewModel.SetUnchanged();
      }).Wait();
    });
  }

  /// <summary>
  /// Delegates to DirectDeployAsync through the async dispatcher wrapper.
  /// </summary>
  private async void OnDirectDeployCommandExecuted(object sender, EventArgs e) =>
    await this.TryRunWithDispatcherAsync(async () => await this.DirectDeployAsync());

  /// <summary>
  /// Opens Explorer on the LocalState folder, or shows a message when the folder does not exist
  /// yet.
  /// </summary>
  private void OnOpenAppDataFolderCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      var appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix", "LocalState");

      if (!Directory.Exists(appDataFolderPath))
      {
        this.ShowDebugMessage("App data folder not created yet.");
        return;
      }

      Process.Start("explorer.exe", appDataFolderPath);
    });
  }

  /// <summary>
  /// Deletes every file and subfolder (recursively) inside LocalState but keeps LocalState itself.
  /// The message appears only when the folder existed.
  /// </summary>
  private void OnCleanAppDataFolderCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      var appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix", "LocalState");

      if (Directory.Exists(appDataFolderPath))
      {
        foreach (var fse in Directory.GetFileSystemEntries(appDataFolderPath))
        {
          if (Directory.Exists(fse))
            Directory.Delete(fse, true);
          else
            File.Delete(fse);
        }

        this.ShowDebugMessage("App data folder cleaned up.");
      }
    });
  }

  /// <summary>
  /// Clears LocalCache only when exactly one process named Obdenix.Runtime.Wpf or Obdenix.Designer
  /// is running, then makes sure the folder exists. For example, with a designer and a runtime
  /// running the count is 2, the folder is kept, and Create does nothing on an existing directory.
  /// Any exception is swallowed.
  /// </summary>
  public static void CleanupLocalCacheFolder()
  {
    try
    {
      int processCount = new string[] { "Obdenix.Runtime.Wpf", "Obdenix.Designer" }.Sum(name => Process.GetProcessesByName(name).Length);
      var localCacheFolderInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix", "LocalCache"));

      if (processCount == 1 && localCacheFolderInfo.Exists)
        localCacheFolderInfo.Delete(true);

      localCacheFolderInfo.Create();
    }
    catch 
    {
    }
  }

  /// <summary>
  /// Builds a debug text of every screen: its controls with index, group number and ID, its group
  /// tree, its group/control hierarchy, its flat explorer hierarchy, and the designer's controls.
  /// The text is shown in a dialog.
  /// </summary>
  private void OnShowScreenControlsCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      // The first pass finds the longest display name over all screens, so the name column lines
      // up across every screen.
      var maxNameLength = 0;

      foreach (var screen in this.ViewModel.Package.Screens)
      foreach (var control in screen.Controls)
        maxNameLength = Math.Max(maxNameLength,
          control.GetDisplayName(true, true, true).Length);

      var sb = new StringBuilder();
      var screenCount = 0;
      var controlIndex = 0;
      var indexWidth = 0;
      var screenRoot = GetScreenRoot();

      foreach (var screen in this.ViewModel.Package.Screens)
      {
        // Every screen after the first gets a "---" separator and resets indexWidth. That makes
        // the following block restart controlIndex at 0 for each screen.
        if (screenCount++ > 0)
        {
          indexWidth = 0;
          sb.AppendLine().AppendLine("---");
        }

        if (indexWidth == 0)
        {
          controlIndex = 0;
          // The width is the digit count of the last index. For example, 12 controls give "11", so
          // width 2. A screen with no controls gives "-1", also width 2.
          indexWidth = (screen.Controls.Count - 1).ToString().Length;
        }

        sb.AppendLine().AppendLine(screen.Title);

        foreach (var control in screen.Controls)
          sb.Append(" > ").Append(control.GetDisplayName(true, true, true).PadRight(maxNameLength))
            .Append(" | ").Append(controlIndex++.ToString().PadRight(indexWidth)).Append(" - G=")
            .Append(control.GroupNumber.ToString().PadRight(3)).Append(" ID=")
            .Append(control.ID).AppendLine();

        sb.AppendLine().Append(" G=0").AppendLine();

        // Each group is indented by two spaces per level below the implicit G=0 root line.
        screen.Groups.RunOnEach((level, group) =>
        {
          sb.Append(" ").Append(string.Empty.PadLeft(level * 2)).AppendLine($" G={group.ID,-3}");
        });

        sb.AppendLine().Append(screen.CreateGroupControlHierarchy().DumpGroupControlHierarchy("Hierarchy", ' ', 1, true));

        // Finds this screen's node among the explorer's screen nodes and appends its flat dump;
        // only the first match is used.
        foreach (var node in screenRoot.Children)
        {
          if (node is TreeViewNodeItem screenItem &&
              screenItem.IsScreen() &&
              screenItem.Object == screen)
          {
            sb.AppendLine().AppendLine(" Hierarchy (PbTreeView, flat)").AppendLine(screenItem
              .DumpGroupControlHierarchyFlat(true, true, true, "  "));

            break;
          }
        }

        // This list comes from the Designer rather than from the screen, so it is not filtered per
        // screen.
        sb.AppendLine(" DesignerControls");

        foreach (var designerControl in this.Designer.GetControls())
          sb.AppendLine($"  {designerControl.GetType().Name}, " +
                        $"ID={(designerControl.Model as ControlInfo)!.ID}");
      }

      new GeneralTextOutputDialog(sb.ToString())
      {
        Owner = Current,
        MinWidth = 200,
        Width = 550,
        MinHeight = 200,
        Height = 750
      }.ShowDialog();
    });
  }

  /// <summary>
  /// Builds a debug text of the current selection: the selected controls, the selection layer
  /// state, the last explorer item and the selected groups and single controls.
  /// </summary>
  private void OnShowSelectedControlsCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      // Collect names, pad-align

      var displayNames = new List<string>();
      var groupMap = new List<string>();
      var maxLength = 0;

      // Only designer controls whose model is a ControlInfo are listed. The two lists are filled
      // together, so index n pairs each name with its group and ID text.
      foreach (var designerControl in this.Designer.SelectedItems)
      {
        if (designerControl is DesignerControl designerControlBase &&
            designerControlBase.Model is ControlInfo control)
        {
          var displayName = control.GetDisplayName(true, true, true);
          maxLength = Math.Max(maxLength, displayName.Length);
          displayNames.Add(displayName);
          groupMap.Add($" | G={control.GroupNumber,-3} - ID={control.ID}");
        }
      }

      var sb = new StringBuilder();
      var n = 0;

      foreach (var displayName in displayNames)
        sb.Append(displayName.PadRight(maxLength)).AppendLine(groupMap[n++]);

      sb.AppendLine().AppendLine("---").AppendLine();

      // SelectionLayer

      sb.AppendLine("SelectionLayer:");
      sb.AppendLine($" => Layers:  {this.Designer.SelectionLayer.FormattedString}");
      sb.AppendLine($" => Singles: {this.Designer.SelectionLayer.FormattedSingles}");
      sb.AppendLine($" => SelectedItem (old): {((this.Designer.SelectedItem as DesignerControl)?.Model as ControlInfo)?.GetDisplayName(true, true, true)}");

      // The label is the control's display name for a leaf, the group name for a group node, or
      // "-" otherwise.
      var lastItemSelected = this.PackageExplorerTreeView.LastItemSelected;
      var lastSelectedItemName = "-";

      if (lastItemSelected != null)
      {
        if (lastItemSelected is TreeViewLeafItem &&
            lastItemSelected.Object is ControlInfo c)
        {
          lastSelectedItemName = c.GetDisplayName(true, true, true);
        }
        else if (lastItemSelected is TreeViewNodeItem &&
                 lastItemSelected.Object is ControlGroupInfo g)
        {
          lastSelectedItemName = g.Name;
        }
      }

      // PbTreeView

      sb.AppendLine().AppendLine("---").AppendLine();
      sb.AppendLine("PbTreeView:");
      sb.AppendLine($" => LastItemSelected: {lastSelectedItemName}");

      // Called with false and then true to list both all selected groups and only the top groups.
      // The single controls come from the first call.
      var selectedGroups = this.Designer.GetSelectedGroupsAndSingleControls(false, out var controls);
      var selectedTopGroups = this.Designer.GetSelectedGroupsAndSingleControls(true, out _);

      sb.AppendLine($" => Selected Groups:          {string.Join(",", selectedGroups.Select(g =>  g.ID).ToArray())}");
      sb.AppendLine($" => Selected Top Groups:      {string.Join(",", selectedTopGroups.Select(g => g.ID).ToArray())}");
      sb.AppendLine($" => Selected Single Controls: {string.Join(",", controls.Select(c => c.GetDisplayName(true, true, true)))}");

      new GeneralTextOutputDialog(sb.ToString())
      {
        Owner = Current,
        MinWidth = 200,
        Width = 500,
        MinHeight = 200,
        Height = 440
      }.ShowDialog();
    });
  }

  /// <summary>
  /// Opens Explorer on the view model's temporary package folder.
  /// </summary>
  private void OnOpenTempFolderCommandExecuted(object sender, EventArgs e) =>
    this.TryRunWithDispatcher(() =>
    {
      Process.Start("explorer.exe", this.ViewModel.TempPackageFolderPath);
    });

  /// <summary>
  /// After validation, writes the package JSON to a new temp file and hands the path to the shell.
  /// The shell opens it with whatever program is associated with that file.
  /// </summary>
  private void OnCreateObdenixJsonCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      if (this.ValidatePackage(false))
      {
        var obdenixJsonContent = this.ViewModel.Package.ToJson();

        string outputFilePath = Path.GetTempFileName();
        File.WriteAllText(outputFilePath, obdenixJsonContent);

        Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
      }
    });
  }

  /// <summary>
  /// Same flow as the JSON export, but with the package XML.
  /// </summary>
  private void OnCreateObdenixXmlCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      if (this.ValidatePackage(false))
      {
        var obdenixXmlContent = this.ViewModel.Package.ToXml();

        string outputFilePath = Path.GetTempFileName();
        File.WriteAllText(outputFilePath, obdenixXmlContent);

        Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
      }
    });
  }

  /// <summary>
  /// Same flow for the package's function scripts serialized as JSON.
  /// </summary>
  private void OnCreateScriptFunctionsJsonCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      if (this.ValidatePackage(false))
      {
        var obdenixResxContent = this.ViewModel.Package.FunctionScripts.ToJson();

        string outputFilePath = Path.GetTempFileName();
        File.WriteAllText(outputFilePath, obdenixResxContent);

        Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
      }
    });
  }

  /// <summary>
  /// Writes a report of the files in each folder under the temporary resources folder, followed by
  /// the sorted paths in Package.Resources, and opens it through the shell.
  /// </summary>
  private void OnCreateObdenixResxCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      var resourceFolderPath = this.ViewModel.TempPackageResourcesFolderPath;
      var stringBuilder = new StringBuilder();

      var map = FolderHelper.GetResourceFileMap(resourceFolderPath);

      stringBuilder.AppendLine(resourceFolderPath).AppendLine();

      foreach (var kvp in map)
      {
        // Stripping the root gives a relative path, and the root itself becomes "\". For example,
        // root "C:\t\res" and key "C:\t\res\img" give "\img".
        var relativePath = kvp.Key.Replace(resourceFolderPath, string.Empty);
        stringBuilder.Append("\t").AppendLine(relativePath.Length == 0 ? "\\" : relativePath).AppendLine();

        if (kvp.Value.Count == 0)
        {
          stringBuilder.Append("\t").Append("\t").AppendLine("EMPTY").AppendLine();
          continue;
        }

        // A SortedList keyed by file name prints each folder's files in sorted order.
        var list = new SortedList<string, string>(kvp.Value.ToDictionary(s => s));

        foreach (var fileName in list)
          stringBuilder.Append("\t").Append("\t").AppendLine(fileName.Key);

        stringBuilder.AppendLine();
      }

      stringBuilder.AppendLine("Empty directories will be deleted during the creation of the Obdenix package (.pbmx).").AppendLine();

      stringBuilder.AppendLine("Package.Resources:").AppendLine();

      foreach (var r in new SortedList<string, ResourceInfo>(this.ViewModel.Package.Resources.ToDictionary(s => s.Path)))
        stringBuilder.Append("\t").AppendLine(r.Key ?? "???");
     
      string outputFilePath = Path.GetTempFileName();
      File.WriteAllText(outputFilePath, stringBuilder.ToString());

      Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
    });
  }

  /// <summary>
  /// After validation, writes an indented ObdenixTemplate XML holding the manifest title and
  /// description, with empty elements when they are null.
  /// </summary>
  private void OnCreateObdenixTemplateXmlCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      if (this.ValidatePackage(false))
      {
        var xml = new XDocument(
          new XElement("ObdenixTemplate",
            new XElement("Title", this.ViewModel.Package.Manifest.Title ?? string.Empty),
            new XElement("Description", this.ViewModel.Package.Manifest.Description ?? string.Empty)));

        var s = string.Empty;

        using (var stringWriter = new StringWriter())
        {
          xml.WriteTo(new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented });
          s = stringWriter.ToString();
        }

        string outputFilePath = Path.GetTempFileName();
        File.WriteAllText(outputFilePath, s);

        Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
      }
    });
  }

  /// <summary>
  /// Exports the connections as JSON without running package validation first.
  /// </summary>
  private void OnCreateVisualConnectionsJsonCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      var visualConnectionsJsonContent = this.ViewModel.Package.Connections.ToJson(null);

      string outputFilePath = Path.GetTempFileName();
      File.WriteAllText(outputFilePath, visualConnectionsJsonContent);

      Process.Start(new ProcessStartInfo(outputFilePath) { UseShellExecute = true });
    });
  }

  private void OnOpenLogCommandExecuted(object sender, EventArgs e)
  {
    this.TryRunWithDispatcher(() =>
    {
      // Show rather than ShowDialog keeps the log window modeless.
      new LogDialog() { Owner = this }.Show();
    });
  }

  /// <summary>
  /// Maps the command parameter to a snapping option and saves it. Any other string, including
  /// null, falls back to FreePositioning.
  /// </summary>
  private void OnSnappingChangedCommandExecuted(object sender, object parameter)
  {
    switch ((string)parameter)
    {
      case "ShowHelperLines":
        SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.ShowHelperLines);
        break;
      case "SnapToGrid":
        SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.SnapToGrid);
        break;
      case "FreePositioning":
        SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.FreePositioning);
        break;
      default:
        SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.FreePositioning);
        break;
    }
  }

  #endregion

  #endregion
}
