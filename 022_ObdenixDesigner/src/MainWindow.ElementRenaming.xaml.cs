/*
 * Three tree-item handlers in the main window edit package items through modal dialogs and then
 * carry the change to every place that refers to them. Data-element and screen renames open a
 * text-input dialog inside an ObjectContext scope that holds the package and the original name;
 * all follow-up updates run before that scope is disposed. Renaming a data element rewrites its
 * tree node, its script leaf, its events, queries and package references. Editing a component
 * definition uses a separate dialog and rebuilds the explorer only when the name or colour
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer {
    public partial class MainWindow : ObdenixWindow {
        private void RenameDataElement ( TreeViewItemEventArgs e ) {
            var node    = e.Item as TreeViewNodeItem;
            // node.Data holds the element's name and serves as the lookup key into the package's
            // data elements.
            var element = this.ViewModel.Package.Data.Elements[node.Data];

            using (ObjectContext.BeginScope(false)) {
                ObjectContext.Set((object)this.ViewModel.Package);
                ObjectContext.Set("OriginalElementName", (object)element.Name);

                var dialog = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("_General_EditName"),
                    element.Name,
                    ResourcesHelper.GetValue("_General_Name"),
                    this.ValidateDataName,
                    true) {
                    Owner = this
                };

                if (dialog.ShowDialog() != true)
                    return;

                // The old name is captured here because element.Name is overwritten further down,
                // and every package-wide update needs both names.
                var oldName = element.Name;
                var newName = dialog.NewValue;

                // The script leaf is matched on the current, not yet changed, element name using
                // invariant-culture comparison. Replace swaps each occurrence of the old name in
                // the leaf label, e.g. "Customer events" with old "Customer" and new "Client"
                // becomes "Client events".
                var scriptItem = this.GetRefreshedScriptRoot()?.Children?
                    .FirstOrDefault(c => (c as TreeViewLeafItem)?.Data?.Equals(element.Name, StringComparison.InvariantCulture) ?? false) as TreeViewLeafItem;

                if (scriptItem != null) {
                    scriptItem.Name = scriptItem.Name.Replace(element.Name, newName);
                    scriptItem.Data = newName;
                }

                // The node label is rewritten before element.Name changes, since element.Name
                // still supplies the text being replaced.
                node.Name    = node.Name.Replace(element.Name, newName);
                node.Data    = newName;
                element.Name = newName;

                foreach (var script in element.Events)
                    script.DataElementInfoName = newName;

                // Each query list element swaps its source from the old name to the new one.
                foreach (var query in this.ViewModel.Package.Data.GetQueryListElements())
                    query.ReplaceSource(oldName, newName);

                this.ViewModel.Package.UpdateDataElementInListElements(oldName, newName);
                this.ViewModel.Package.UpdateDataElementInQueryListElements(oldName, newName);
                this.ViewModel.Package.UpdateDataElementInFlows(oldName, newName);
                this.ViewModel.Package.UpdateDataElementInScripts(oldName, newName, false, null);
                this.ViewModel.Package.UpdateDataElementInControls(oldName, newName);
                this.UpdateHubflowEditorIfRequired();
            }
        }

        private void RenameScreen ( TreeViewItemEventArgs e ) {
            var node   = e.Item as TreeViewNodeItem;
            var screen = node.Object as ScreenInfo;
            var title  = screen?.Title;

            using (ObjectContext.BeginScope(false)) {
                ObjectContext.Set((object)this.ViewModel.Package);
                ObjectContext.Set("OriginalScreenTitle", (object)title);

                var dialog = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("MainWindow_EditTitle"),
                    title,
                    ResourcesHelper.GetValue("_General_Title"),
                    this.ValidateScreenTitle,
                    true) {
                    Owner = this
                };

                if (dialog.ShowDialog() != true)
                    return;

                // The previous title is kept because the activation-script leaf is keyed by title
                // and must be found after the screen has been renamed.
                var oldTitle = screen.Title;
                screen.Title = dialog.NewValue;
                node.Name    = screen.ToTreeViewNodeName();
                node.Data    = screen.Title;

                // A leaf under the activation-script root is looked up only for screens that have
                // an activation script.
                if (screen.ActivationScript != null) {
                    var scriptItem = this.GetActivationScriptRoot()?.Children?
                        .FirstOrDefault(c => (c as TreeViewLeafItem)?.Data?.Equals(oldTitle, StringComparison.InvariantCulture) ?? false) as TreeViewLeafItem;

                    if (scriptItem != null) {
                        scriptItem.Name = screen.Title;
                        scriptItem.Data = screen.Title;
                    }
                }

                // title was read before the dialog and equals oldTitle, so scripts are updated
                // from the previous title to the entered one before the explorer's script list is
                // refreshed.
                this.ViewModel.Package.UpdateScreenInScripts(title, dialog.NewValue, null);
                this.ViewModel.UpdateScriptsInPackageExplorer(true);
            }
        }

        private void EditComponentDefinition ( TreeViewItemEventArgs e ) {
            // Items that are not nodes holding a ComponentDefinitionInfo are ignored without a
            // dialog.
            if (e.Item is not TreeViewNodeItem node || node.Object is not ComponentDefinitionInfo definition)
                return;

            // Names of every other definition, excluded by ComponentId so this one's own name is
            // not among them; a missing package or list yields an empty sequence.
            IEnumerable<string> otherNames = ObdenixProject.Package?.ComponentDefinitions?
                .Where(d => d.ComponentId != definition.ComponentId)
                .Select(d => d.Name)
                ?? Enumerable.Empty<string>();

            var dialog = new CreateComponentDialog(definition.Name, otherNames, true);

            if (definition.Color.IsNotNullOrEmpty()) {
                // A stored colour string that ColorConverter cannot parse throws, and the catch
                // leaves the dialog's own default colour in place.
                try {
                    dialog.SelectedColor = (Color)ColorConverter.ConvertFromString(definition.Color);
                }
                catch {
                }
            }

            if (dialog.ShowDialog() != true)
                return;

            // Explorer items and the components toolbar are rebuilt only when the name or hex
            // colour differs as a plain string comparison, so a hex differing only in letter case
            // counts as a change.
            var changed = false;

            if (dialog.ComponentName != definition.Name) {
                definition.Name = dialog.ComponentName;
                changed = true;
            }

            if (dialog.SelectedColorHex != definition.Color) {
                definition.Color = dialog.SelectedColorHex;
                changed = true;
            }

            if (changed) {
                this.ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                this.DesignerControlContainer.RefreshComponentsToolbar();
            }
        }
    }
}
