/*
 * Opens the editing dialog that fits a data element's type and renames data elements, keeping the
 * rest of the package in step. Tree-view commands and binding strings both lead to EditData, which
 * finds the element in Package.Data.Elements by name and shows the dialog for its runtime type.
 * When the dialog is accepted, EditData refreshes dataflow descendants and raises a property
 * change named after the element. Renaming runs a text-input dialog inside an ObjectContext scope.
 * It then rewrites the name on the tree item, the element and its events, and in every package
 * area the Update calls cover. Each dialog is owned by this window and shown with ShowDialog, so
 * each step waits for the user.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Designer.Views.Data;
using Obdenix.ExtensionKit;
namespace Obdenix.Designer;

public partial class MainWindow
{
    /// <summary>
    /// Handles the edit-data tree command through TryRunWithDispatcher. The clicked item is cast
    /// with 'as', so an item of another type reaches EditData as null.
    /// </summary>
    private void OnEditDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            TreeViewBaseItem treeViewBaseItem = e.Item as TreeViewBaseItem;

            EditData(treeViewBaseItem);
        });
    }

    /// <summary>
    /// Resolves a binding string to the data element it names and opens the matching editor on the
    /// window held in Current. Nothing happens when the string does not parse, names no element, or
    /// the lookup yields null.
    /// </summary>
    internal static void OpenDataSourceDialogForBinding(string value)
    {
        if (DesignerBinding.TryParse(value, out var result) && !result.ElementName.IsNullOrEmpty())
        {
            var dataElement = Current.ViewModel.Package.Data.Elements[result.ElementName];
            // Query list elements go to EditQuery, since EditData has no branch for
            // QueryListElementInfo.
            if (dataElement is QueryListElementInfo queryElement)
            {
                Current.EditQuery(queryElement);
            }
            else if (dataElement != null)
            {
                Current.EditData(dataElement);
            }
        }
    }

    internal void EditData(TreeViewBaseItem item)
    {
        // Tree items carry the element name in Data, which is used as the key into
        // Package.Data.Elements.
        DataElementInfo element = this.ViewModel.Package.Data.Elements[item.Data];

        EditData(element);
    }

    internal void EditData(DataElementInfo element)
    {
        // This is the element's position in Elements, not a nesting depth. The second group of
        // branches writes the dialog's result back at this index, replacing the original object.
        // Example: editing the third element gives 2, and an accepted MQTT dialog puts dlg.Element
        // at Elements[2].
        int depth = this.ViewModel.Package.Data.Elements.IndexOf(element);

        // Set only when a dialog returns true. Cancelling or closing gives false or null, which
        // leaves it false, so no refresh follows.
        bool dataElementsChanged = false;
        // Branches are tested in order and the first matching 'is' wins, so if any listed type
        // derives from another, its place in the chain decides which dialog opens. From JSON
        // through Microsoft To Do, an accepted dialog only sets the flag: nothing is written back
        // into Elements, and the refresh below runs on the same object the dialog was given.
        if (element is JSonListElementInfo jsonInfo)
        {
            EditJSonDataDialog dlg = new EditJSonDataDialog(jsonInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is ODataListElementInfo odataInfo)
        {
            EditOdataDataDialog dlg = new EditOdataDataDialog(odataInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is TimeElementInfo timeInfo)
        {
            EditTimeDataDialog dlg = new EditTimeDataDialog(timeInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is ExcelListElementInfo excelInfo)
        {
            EditExcelDataDialog dlg = new EditExcelDataDialog(excelInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is GoogleSpreadsheet2ElementInfo googleSpreadsheet2DataInfo)
        {
            EditGoogleSpreadsheet2DataDialog dlg = new EditGoogleSpreadsheet2DataDialog(googleSpreadsheet2DataInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is GoogleSpreadsheetElementInfo googleSpreadsheetDataInfo)
        {
            EditGoogleSpreadsheetDataDialog dlg = new EditGoogleSpreadsheetDataDialog(googleSpreadsheetDataInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is SharepointListElementInfo sharepointlistInfo)
        {
            EditSharepointListDataDialog dlg = new EditSharepointListDataDialog(sharepointlistInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is LuaScriptListElementInfo luaScriptInfo)
        {
            EditLuaScriptDataDialog dlg = new EditLuaScriptDataDialog(luaScriptInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is XmlListElementInfo xmlInfo)
        {
            EditXmlDataDialog dlg = new EditXmlDataDialog(xmlInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is WebpageListElementInfo webpageInfo)
        {
            EditWebpageDataDialog dlg = new EditWebpageDataDialog(webpageInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is SapListElementInfo sapInfo)
        {
            EditSapDataDialog dlg = new EditSapDataDialog(sapInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is S7ListElementInfo s7Info)
        {
            EditS7DataDialog dlg = new EditS7DataDialog(s7Info);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MitsubishiListElementInfo mitsubishiInfo)
        {
            EditMitsubishiDataDialog dlg = new EditMitsubishiDataDialog(mitsubishiInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is RockwellListElementInfo rockwellInfo)
        {
            EditRockwellDataDialog dlg = new EditRockwellDataDialog(rockwellInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is BeckhoffListElementInfo beckhoffInfo)
        {
            EditBeckhoffDataDialog dlg = new EditBeckhoffDataDialog(beckhoffInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is OracleListElementInfo oracleInfo)
        {
            EditOracleDataDialog dlg = new EditOracleDataDialog(oracleInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is GenericOdbcListElementInfo odbcInfo)
        {
            EditOdbcDataDialog dlg = new EditOdbcDataDialog(odbcInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is SqlServerNativeListElementInfo sqlServerNativeInfo)
        {
            EditSqlServerNativeDataDialog dlg = new EditSqlServerNativeDataDialog(sqlServerNativeInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is FeedListElementInfo feedInfo)
        {
            EditFeedDataDialog dlg = new EditFeedDataDialog(feedInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is CsvListElementInfo csvInfo)
        {
            EditCsvDataDialog dlg = new EditCsvDataDialog(csvInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is NetworkFilesListElementInfo networkFilesInfo)
        {
            EditNetworkFilesDataDialog dlg = new EditNetworkFilesDataDialog(networkFilesInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is BacNetListElementInfo bacnetInfo)
        {
            EditBacNetDataDialog dlg = new EditBacNetDataDialog(bacnetInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MicrosoftCalendarList2ElementInfo microsoftCalendarInfo)
        {
            EditMicrosoftCalendarDataDialog dlg = new EditMicrosoftCalendarDataDialog(microsoftCalendarInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MicrosoftTeamsListElementInfo microsoftTeamsInfo)
        {
            EditMicrosoftTeamsDataDialog dlg = new EditMicrosoftTeamsDataDialog(microsoftTeamsInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MicrosoftSharepointListElementInfo microsoftSharepointInfo)
        {
            EditMicrosoftSharepointDataDialog dlg = new EditMicrosoftSharepointDataDialog(microsoftSharepointInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MicrosoftOutlookListElementInfo microsoftOutlookInfo)
        {
            EditMicrosoftOutlookDataDialog dlg = new EditMicrosoftOutlookDataDialog(microsoftOutlookInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MicrosoftToDoListElementInfo microsoftToDoInfo)
        {
            EditMicrosoftToDoDataDialog dlg = new EditMicrosoftToDoDataDialog(microsoftToDoInfo);
            dlg.Owner = this;
            dataElementsChanged = (dlg.ShowDialog() == true);
        }
        else if (element is MailListElementInfo mailInfo)
        {
            // From Mail onward, an accepted dialog's Element replaces the entry at depth, so the
            // list afterwards holds whatever object the dialog returns.
            EditMailDataDialog dlg = new EditMailDataDialog(mailInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is MqttListElementInfo mqttInfo)
        {
            EditMqttDataDialog dlg = new EditMqttDataDialog(mqttInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is OpcUaListElementInfo opcUaInfo)
        {
            EditOpcUaDataDialog dlg = new EditOpcUaDataDialog(opcUaInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ModbusListElementInfo modbusInfo)
        {
            EditModbusDataDialog dlg = new EditModbusDataDialog(modbusInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is AzureIoTHubListElementInfo azureIoTHubInfo)
        {
            EditAzureIoTHubDataDialog dlg = new EditAzureIoTHubDataDialog(azureIoTHubInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is AzureEventHubListElementInfo azureEventHubInfo)
        {
            EditAzureEventHubDataDialog dlg = new EditAzureEventHubDataDialog(azureEventHubInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is EdgeListElementInfo edgeInfo)
        {
            EditEdgeDataDialog dlg = new EditEdgeDataDialog(edgeInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is CustomListElementInfo customListInfo)
        {
            // The dialog is constructed first but shown only if an extension in
            // ExtensionManager.SortedDefinitions has this element's ExtensionID.
            EditCustomListDataDialog dlg = new EditCustomListDataDialog(customListInfo);
            dlg.Owner = this;
            if (!ExtensionManager.SortedDefinitions.Any(e => e.ID == ((CustomListElementInfo)element).ExtensionID))
            {
                // With no matching extension, the user gets an error naming the missing ID and the
                // method returns at once, skipping the refresh below.
                MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue("EditCustomListDataDialog_ExtensionWithID_0_IsNotAvailable_",
                        ((CustomListElementInfo)element).ExtensionID));
                return;
            }

            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ObdenixDsListElementInfo obdenixDsInfo)
        {
            EditObdenixDataDialog dlg = new EditObdenixDataDialog(obdenixDsInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ObdenixHUBDsListElementInfo obdenixHUBDsInfo)
        {
            EditObdenixHUBDataDialog dlg = new EditObdenixHUBDataDialog(obdenixHUBDsInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ObdenixHUBFilesListElementInfo obdenixHUBFilesInfo)
        {
            EditObdenixHUBFilesDataDialog dlg = new EditObdenixHUBFilesDataDialog(obdenixHUBFilesInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ObdenixListElementInfo obdenixListInfo)
        {
            EditListVariableDialog dlg = new EditListVariableDialog(obdenixListInfo);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else if (element is ObdenixStringElementInfo || element is ObdenixNumberElementInfo ||
                 element is ObdenixBooleanElementInfo)
        {
            // String, number and boolean variables share one dialog, which receives the element as
            // its base type.
            EditSingleVariableDialog dlg = new EditSingleVariableDialog(element);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.Package.Data.Elements[depth] = dlg.Element;
                dataElementsChanged = true;
            }
        }
        else
        {
            // Any other element type ends the edit with a MessageException carrying the localized
            // unknown-type text.
            throw new MessageException(ResourcesHelper.GetValue("MainWindow_UnknownType"));
        }

        // The refresh and the notification use element, the object the dialog was opened on. The
        // notification's property name is that object's Name at this point.
        if (element != null && dataElementsChanged)
        {
            DataflowCascadeRefreshHelper.RefreshDescendantsOf(element);
            this.ViewModel.Package.Data.RaisePropertyChanged(element.Name);
        }
    }

    /// <summary>
    /// Renames a data element chosen in the tree and carries the new name into everything in the
    /// package that refers to it.
    /// </summary>
    private void OnEditDataNameCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            TreeViewBaseItem treeViewBaseItem = e.Item as TreeViewBaseItem;
            DataElementInfo dataElementInfo = this.ViewModel.Package.Data.Elements[treeViewBaseItem.Data];
            // While the dialog is open, the package and the old name are available through
            // ObjectContext, so code running during validation can read them. The scope ends with
            // the using block, after the whole rename has run.
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(this.ViewModel.Package);
                ObjectContext.Set("OriginalElementName", dataElementInfo.Name);

                // The dialog starts with the current name and checks input through
                // ValidateDataName.
                GeneralTextInputDialog dlg = new GeneralTextInputDialog(
                    ResourcesHelper.GetValue("_General_EditName"),
                    dataElementInfo.Name, ResourcesHelper.GetValue("_General_Name"),
                    ValidateDataName,
                    true);
                dlg.Owner = this;

                if (dlg.ShowDialog() == true)
                {
                    // Only an actual change goes on. The invariant-culture comparison is
                    // case-sensitive, so 'Temp' to 'temp' counts as a rename.
                    if (!dlg.NewValue.Equals(treeViewBaseItem.Data, StringComparison.InvariantCulture))
                    {
                        // oldName is taken before the element's Name is overwritten, because the
                        // package-wide updates below need both names.
                        string oldName = dataElementInfo.Name;
                        string newName = dlg.NewValue;
                        // Every occurrence of the old name in the display text is replaced. For
                        // example, renaming 'Temp' to 'Temp2' turns display text 'Temp' into
                        // 'Temp2', and a text holding the name twice changes in both places.
                        treeViewBaseItem.Name = treeViewBaseItem.Name.Replace(dataElementInfo.Name, newName);
                        treeViewBaseItem.Data = newName;
                        dataElementInfo.Name = newName;
                        // Events attached to the element store its name separately, so each one is
                        // updated here.
                        foreach (var info in dataElementInfo.Events)
                        {
                            info.DataElementInfoName = newName;
                        }

                        // References in list elements, query list elements, flows, scripts and
                        // controls are rewritten only after the element itself carries the new
                        // name.
                        this.ViewModel.Package.UpdateDataElementInListElements(oldName, newName);
                        this.ViewModel.Package.UpdateDataElementInQueryListElements(oldName, newName);
                        this.ViewModel.Package.UpdateDataElementInFlows(oldName, newName);
                        this.ViewModel.Package.UpdateDataElementInScripts(oldName, newName, false, null);
                        this.ViewModel.Package.UpdateDataElementInControls(oldName, newName);

                        // Runs last, once every reference updated above holds the new name.
                        UpdateHubflowEditorIfRequired();
                    }
                }
            }
        });
    }
}
