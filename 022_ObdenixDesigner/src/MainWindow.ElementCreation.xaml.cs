/*
 * Creates new data source elements from tree-view add commands, with one handler per source type.
 * Each handler runs inside TryRunWithDispatcher and opens the source's dialog with no element, so
 * it starts without existing data. Only when the dialog returns true does the handler pass the
 * dialog's Element to ViewModel.AddData, together with the tree node the command came from.
 * Cancelling or closing the dialog adds nothing. These are the same dialog types EditData opens
 * for existing elements, where they are constructed with the element to edit.
 */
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
    /// Rockwell source. The clicked item is cast to TreeViewNodeItem with 'as', so AddData receives
    /// null when the item is of another type.
    /// </summary>
    private void OnAddRockwellDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditRockwellDataDialog editRockwellDataDialog = new EditRockwellDataDialog();
            editRockwellDataDialog.Owner = this;
            if (editRockwellDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editRockwellDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Beckhoff source. When edited later, EditData reopens this dialog type on the element and
    /// only flags the change, without replacing the list entry.
    /// </summary>
    private void OnAddBeckhoffDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditBeckhoffDataDialog editBeckhoffDataDialog = new EditBeckhoffDataDialog();
            editBeckhoffDataDialog.Owner = this;
            if (editBeckhoffDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editBeckhoffDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Microsoft Teams source. Owner is set before the dialog is shown, tying it to this window.
    /// </summary>
    private void OnAddMicrosoftTeamsDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMicrosoftTeamsDataDialog editMicrosoftTeamsDataDialog = new EditMicrosoftTeamsDataDialog();
            editMicrosoftTeamsDataDialog.Owner = this;
            if (editMicrosoftTeamsDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editMicrosoftTeamsDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Microsoft Sharepoint source, a separate kind from the SharepointListElementInfo that
    /// EditData handles with EditSharepointListDataDialog.
    /// </summary>
    private void OnAddMicrosoftSharepointDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMicrosoftSharepointDataDialog editMicrosoftSharepointDataDialog = new EditMicrosoftSharepointDataDialog();
            editMicrosoftSharepointDataDialog.Owner = this;
            if (editMicrosoftSharepointDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editMicrosoftSharepointDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Microsoft Outlook source. ShowDialog returns a nullable bool, and only true leads to
    /// AddData.
    /// </summary>
    private void OnAddMicrosoftOutlookDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMicrosoftOutlookDataDialog editMicrosoftOutlookDataDialog = new EditMicrosoftOutlookDataDialog();
            editMicrosoftOutlookDataDialog.Owner = this;
            if (editMicrosoftOutlookDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editMicrosoftOutlookDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Microsoft To Do source. The element reaches AddData exactly as the dialog's Element returns
    /// it.
    /// </summary>
    private void OnAddMicrosoftToDoDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMicrosoftToDoDataDialog editMicrosoftToDoDataDialog = new EditMicrosoftToDoDataDialog();
            editMicrosoftToDoDataDialog.Owner = this;
            if (editMicrosoftToDoDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editMicrosoftToDoDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// Time source. Its counterpart in EditData keeps the same object in the list after editing.
    /// </summary>
    private void OnAddTimeCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditTimeDataDialog editTimeDataDialog = new EditTimeDataDialog();
            editTimeDataDialog.Owner = this;
            if (editTimeDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editTimeDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// MQTT source. When edited later, EditData replaces the list entry with the dialog's returned
    /// Element.
    /// </summary>
    private void OnAddMQTTDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMqttDataDialog editMqttDataDialog = new EditMqttDataDialog();
            editMqttDataDialog.Owner = this;
            if (editMqttDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editMqttDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }
    /// <summary>
    /// OPC UA source. The dialog's Element supplies the object handed to AddData.
    /// </summary>
    private void OnAddOpcUADataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditOpcUaDataDialog editOpcUaDataDialog = new EditOpcUaDataDialog();
            editOpcUaDataDialog.Owner = this;
            if (editOpcUaDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editOpcUaDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }

    /// <summary>
    /// Modbus source, added under the command's tree node.
    /// </summary>
    private void OnAddModbusDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditModbusDataDialog editModbusDataDialog = new EditModbusDataDialog();
            editModbusDataDialog.Owner = this;
            if (editModbusDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editModbusDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }

    /// <summary>
    /// Azure IoT Hub source. The local is named for IoT but holds the IoT Hub dialog.
    /// </summary>
    private void OnAddAzureIoTHubDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditAzureIoTHubDataDialog editAzureIoTDataDialog = new EditAzureIoTHubDataDialog();
            editAzureIoTDataDialog.Owner = this;
            if (editAzureIoTDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editAzureIoTDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }

    /// <summary>
    /// Azure Event Hub source. Like IoT Hub, it belongs to the group EditData writes back by index.
    /// </summary>
    private void OnAddAzureEventHubDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditAzureEventHubDataDialog editAzureEventHubDataDialog = new EditAzureEventHubDataDialog();
            editAzureEventHubDataDialog.Owner = this;
            if (editAzureEventHubDataDialog.ShowDialog() == true)
            {
                this.ViewModel.AddData(editAzureEventHubDataDialog.Element, e.Item as TreeViewNodeItem);
    		}
        });
    }

    /// <summary>
    /// XML source. It follows the same pattern with a short local name.
    /// </summary>
    private void OnAddXmlDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditXmlDataDialog dlg = new EditXmlDataDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            }
        });
    }

    /// <summary>
    /// Microsoft Calendar source. EditData edits the matching element with the same dialog type.
    /// </summary>
    private void OnAddMicrosoftCalendarDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMicrosoftCalendarDataDialog dlg = new EditMicrosoftCalendarDataDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            }
        });
    }

    /// <summary>
    /// Mail source. It is the first of the types whose edits EditData writes back into Elements.
    /// </summary>
    private void OnAddMailDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditMailDataDialog dlg = new EditMailDataDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            }
        });
    }

    /// <summary>
    /// Lua script source. The dialog starts with no element, and nothing is added unless it returns
    /// true.
    /// </summary>
    private void OnAddLuaScriptDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditLuaScriptDataDialog dlg = new EditLuaScriptDataDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            }
        });
    }

    /// <summary>
    /// Webpage source. Like the others, it runs inside TryRunWithDispatcher.
    /// </summary>
    private void OnAddWebpageDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(delegate
        {
            EditWebpageDataDialog dlg = new EditWebpageDataDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                this.ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            }
        });
    }
}
