/*
 * Builds the block palette tree for two categories of snippets: sending data to external systems,
 * and controlling the box device. Each method creates one colored main group under the node it is
 * given. It fills that group with sub-groups, and fills those with leaf items whose Block comes
 * from a factory method on XmlBlocks. Every visible text is a resource key resolved through the
 * nested Language class. What is added depends on state read during the call: the registered
 * connection types, the project's package type and the configured network-share resources.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using XmlBlocks = Obdenix.BuildingBlocks.XmlBlocks;

namespace Obdenix.Designer.Scripting
{
	partial class SnippetsCollection
	{
		/// <summary>
		/// Appends one main group to node.Children and builds its whole subtree in a single pass.
		/// Nothing is cleared first, so calling it twice on the same node adds a second copy of the
		/// group. The variable subGroupNode is reused for each new category, so each block of code
		/// fills the category created just above it. The categories are added in the order written
		/// here.
		/// </summary>
		public void AddBlockItemsForPublishToExternalSystems(SnippetNodeItem node)
		{
			// The two strings are hex color values for this main group; AddBlockItemsForObdenixBox
			// passes a different pair for its own group. It is the only node here created expanded
			// at the top level.
			var mainGroupNode = new BlockMainGroupSnippetNodeItem(Language.GetString("SnippetsCollection_PublishToExternalSystems"), "#F6EAEE", "#9E284F") {ParentNode = node, IsExpanded = true };
			node.Children.Add(mainGroupNode);

			// The outer email category is always added, even when neither connection type exists,
			// because the server-email group below it is unconditional. The category therefore
			// never ends up empty.
			var subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_Email")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// Any() is true once GetAllOfType yields at least one registered mail connection.
			// Without one, these four mail items are left out, while the server-based and Office
			// 365 items are decided separately.
			if (ConnectionManagerHelper.GetAllOfType(typeof(MailConnectionInfo)).Any())
			{
				// This nested group reuses the same label as its parent category. It is created
				// expanded so its items are visible as soon as the email category is opened.
				var emailSubGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_Email")) { ParentNode = subGroupNode, IsExpanded = true };
				subGroupNode.Children.Add(emailSubGroupNode);

				// The screenshot factories here take true as an argument and the plain and
				// attachment factories take none, so each variant is selected by its own factory
				// call.
				emailSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmail_1")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailBlock() });
				emailSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithScreenshot_1")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithScreenshotBlock(true) });
				emailSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithScreenshotInBody")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithScreenshotInBodyBlock(true) });
				emailSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithAttachment")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithAttachmentBlock() });
			}

			// This group is added with no connection check. With no mail and no Graph connection,
			// it is the only child of the email category.
			var pbEmailSubGroup = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_EmailViaObdenixServer")) { ParentNode = subGroupNode, IsExpanded = true };
			subGroupNode.Children.Add(pbEmailSubGroup);

			// Same four actions and labels as the mail-connection group, but built by the
			// server-specific factories. Only the blocks differ between the two groups.
			pbEmailSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmail_1")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailViaObdenixServerBlock(true) });
			pbEmailSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithScreenshot_1")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithScreenshotViaObdenixServerBlock(true) });
			pbEmailSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithScreenshotInBody")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithScreenshotInBodyViaObdenixServerBlock(true) });
			pbEmailSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithAttachment")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMailWithAttachmentViaObdenixServerBlock() });

			// A third, independent check. With both a mail connection and a Graph connection, the
			// email category holds three groups in this order: mail connection, server, Office
			// 365. With only a Graph connection it holds two: server, then Office 365.
			if (ConnectionManagerHelper.GetAllOfType(typeof(MicrosoftGraphConnectionInfo)).Any())
			{
				// Only one group, created expanded, is added to the email category per registered
				// connection kind; the number of connections does not matter, since Any() only
				// tests for at least one.
				var outlookSubGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_EmailViaOffice365")) { ParentNode = subGroupNode, IsExpanded = true };
				subGroupNode.Children.Add(outlookSubGroupNode);

				// Besides sending, this group offers mail-handling actions (mark as read, move to
				// folder). MoveOutlookMailToFolder is called with true.
				outlookSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Send_Mail")) { ParentNode = subGroupNode, Block = XmlBlocks.SendOutlookMailBlock() });
				outlookSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendEmailWithAttachment")) { ParentNode = subGroupNode, Block = XmlBlocks.SendOutlookMailWithAttachmentBlock() });
				outlookSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Set_Mail_As_Read")) { ParentNode = subGroupNode, Block = XmlBlocks.SetOutlookMailAsReadBlock() });
				outlookSubGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Move_Mail_To_Folder")) { ParentNode = subGroupNode, Block = XmlBlocks.MoveOutlookMailToFolder(true) });
			}

			// From here on, each reassignment of subGroupNode starts a new collapsed category
			// directly under mainGroupNode, and the items added next belong to it.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_Printer")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// A single-item category; its block takes no arguments.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_PrintScreenshot")) { ParentNode = subGroupNode, Block = XmlBlocks.PrintScreenshotBlock() });

			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_Http")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// Both HTTP entries use one factory. The boolean picks the variant: false gives the
			// plain call, and true gives the variant listed as returning a value.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_Http_Call")) { ParentNode = subGroupNode, Block = XmlBlocks.HttpCallBlock(false) });
			// DataType marks an item as producing a value of that type. The same pattern appears
			// on every "with return value" entry in this file, while action-only items leave it
			// unset.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_Http_Call_WithReturn")) { ParentNode = subGroupNode, Block = XmlBlocks.HttpCallBlock(true), DataType = typeof(string) });

			// The publish block is built with no connection argument at this point.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_MQTT")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_Publish_2")) { ParentNode = subGroupNode, Block = XmlBlocks.SendMqttPublish() });

			// All three OPC UA items use connection-based factories. The two method-call entries
			// differ only in that the second has a return-value variant of the block.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_OPCUA")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SetVariable_1")) { ParentNode = subGroupNode, Block = XmlBlocks.OpcUAWriteValueWithConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_CallMethod")) { ParentNode = subGroupNode, Block = XmlBlocks.OpcUACallMethodConnectionBlcok() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_CallMethodWithReturtnValue")) { ParentNode = subGroupNode, Block = XmlBlocks.OpcUACallMethodConnectionWithReturnValueBlcok() });

			// Only a write item is offered for this protocol in this category.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_BacNet")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteData")) { ParentNode = subGroupNode, Block = XmlBlocks.BacNetWriteValueWithConnectionBlock() });

			// The Teams, To Do, SharePoint list, OneDrive and SharePoint categories are each added
			// directly to mainGroupNode with Children.Add. That call decides where each category
			// sits in the tree.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_Teams")) { ParentNode = subGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// Of the three Teams items, only the one with a return value sets DataType, to string.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SendMessage")) { ParentNode = subGroupNode, Block = XmlBlocks.SendTeamsMessageConnectionBlock() });
			// The returning variant has its own factory rather than a flag argument, unlike
			// HttpCallBlock.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SendMessageWithReturnValue")) { ParentNode = subGroupNode, Block = XmlBlocks.SendTeamsMessageWithReturnValueConnectionBlock(), DataType = typeof(string) });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SendReply")) { ParentNode = subGroupNode, Block = XmlBlocks.SendTeamsMessageReplyConnectionBlock() });

			// The four To Do items cover create, create with return value, mark completed and
			// delete. Only the create-with-return item is typed, as string.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_To_Do")) { ParentNode = subGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Create_Task")) { ParentNode = subGroupNode, Block = XmlBlocks.CreateToDoConnectionBlock() });
			// This entry's DataType is string, so it is the one To Do item listed as producing a
			// value.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Create_TaskWihReturnValue")) { ParentNode = subGroupNode, Block = XmlBlocks.CreateToDoWithReturnValueConnectionBlock(), DataType = typeof(string) });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Set_Task_Status")) { ParentNode = subGroupNode, Block = XmlBlocks.SetToDoTaskAsCompletedConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_Delete_Task")) { ParentNode = subGroupNode, Block = XmlBlocks.DeleteToDoTaskConnectionBlock() });

			// The list items here reuse the append and remove labels that the hub category uses
			// further down. Each label lookup goes to the same resource key.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_SharepointList")) { ParentNode = subGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetRowByItemID")) { ParentNode = subGroupNode, Block = XmlBlocks.SetSharepointListItemConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_AppendEntry")) { ParentNode = subGroupNode, Block = XmlBlocks.AddSharepointListItemConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_AppendEntryWithReturnValue")) { ParentNode = subGroupNode, Block = XmlBlocks.AddSharepointListItemWithReturnValueConnectionBlock(), DataType = typeof(string) });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_RemoveEntry")) { ParentNode = subGroupNode, Block = XmlBlocks.RemoveSharepointListConnectionBlock() });

			// Both file-storage categories have the same shape: one screenshot upload item and one
			// item that writes a Base64 string as bytes.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("FileSourceType_OneDrive")) { ParentNode = subGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SendScreenshotToOneDrive")) { ParentNode = subGroupNode, Block = XmlBlocks.SendScreenshotToOneDriveConnectionBlock() });
			// This constructor overload takes a second localized string after the label, also
			// looked up by resource key. The SharePoint, hub, network-share and SIP entries below
			// use the same overload.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SaveBase64ToOneDrive"), Language.GetString("SnippetsCollection_SavesABase64StringAsBytesToTheOneDriveFile_")) { ParentNode = subGroupNode, Block = XmlBlocks.SaveBase64ToOneDriveBlock() });

			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("FileSourceType_SharePoint")) { ParentNode = subGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SendScreenshotToSharePoint")) { ParentNode = subGroupNode, Block = XmlBlocks.SendScreenshotToSharePointConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SaveBase64ToSharePoint"), Language.GetString("SnippetsCollection_SavesABase64StringAsBytesToTheSharePointFile_")) { ParentNode = subGroupNode, Block = XmlBlocks.SaveBase64ToSharePointBlock() });

			// The Modbus, Rockwell and Beckhoff categories each hold write items built from
			// connection-based factories; Beckhoff also offers a read item.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_Modbus")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteSingleCoil")) { ParentNode = subGroupNode, Block = XmlBlocks.ModbusWriteSingleCoilWithConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteSingleRegister")) { ParentNode = subGroupNode, Block = XmlBlocks.ModbusWriteSingleRegisterWithConnectionBlock() });

			// A single write-tag item, built by the EtherNet/IP factory.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_Rockwell")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteTag")) { ParentNode = subGroupNode, Block = XmlBlocks.EthernetIpWriteTagWithConnectionBlock() });

			// Read and write are separate items with separate factories; neither sets DataType.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_Beckhoff")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_ReadVariable")) { ParentNode = subGroupNode, Block = XmlBlocks.BeckhoffReadVariableWithConnectionBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_WriteVariable")) { ParentNode = subGroupNode, Block = XmlBlocks.BeckhoffWriteVariableWithConnectionBlock() });

			// This category holds three nested groups instead of direct items. Each group is
			// created expanded, and each is added to this category before its own items are filled
			// in.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_ExternalObdenixBoxes")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// The five list items cover set by row number, insert at index, append, remove and
			// clear, each with its own factory.
			BlockSubGroupSnippetNodeItem pbSharedListSubGroup = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_SharedVariableLists")) { ParentNode = subGroupNode, IsExpanded = true };
			subGroupNode.Children.Add(pbSharedListSubGroup);

			// These leaves take the shared-list group itself as ParentNode, because they are added
			// to that group's Children.
			pbSharedListSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SetByRowNumber")) { ParentNode = pbSharedListSubGroup, Block = XmlBlocks.PBBoxSetListItemBlock() });
			pbSharedListSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_AddRowAtIndex")) { ParentNode = pbSharedListSubGroup, Block = XmlBlocks.PBBoxInsertListItemBlock() });
			pbSharedListSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_AddRowAtEnd")) { ParentNode = pbSharedListSubGroup, Block = XmlBlocks.PBBoxAddListItemBlock() });
			pbSharedListSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_RemoveRow")) { ParentNode = pbSharedListSubGroup, Block = XmlBlocks.PBBoxRemoveListItemBlock() });
			pbSharedListSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_ClearAllRows")) { ParentNode = pbSharedListSubGroup, Block = XmlBlocks.PBBoxClearListItemsBlock() });

			// The three shared-variable items use one factory with a type name argument: "Number",
			// "String" or "Boolean". Each selects the kind of value the block sets.
			BlockSubGroupSnippetNodeItem pbSharedVariavlesSubGroup = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_SharedVariables")) { ParentNode = subGroupNode, IsExpanded = true };
			subGroupNode.Children.Add(pbSharedVariavlesSubGroup);

			// The argument string is passed to PBBoxSetVariableBlock as is. Adding another value
			// kind means another entry with a different argument here.
			pbSharedVariavlesSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SetNumberValue")) { ParentNode = pbSharedVariavlesSubGroup, Block = XmlBlocks.PBBoxSetVariableBlock("Number") });
			pbSharedVariavlesSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SetStringValue")) { ParentNode = pbSharedVariavlesSubGroup, Block = XmlBlocks.PBBoxSetVariableBlock("String") });
			pbSharedVariavlesSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SetBooleanValue")) { ParentNode = pbSharedVariavlesSubGroup, Block = XmlBlocks.PBBoxSetVariableBlock("Boolean") });

			// This group holds one item that calls a remote function.
			BlockSubGroupSnippetNodeItem pbSharedFunctionSubGroup = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_SharedFunctions")) { ParentNode = subGroupNode, IsExpanded = true };
			subGroupNode.Children.Add(pbSharedFunctionSubGroup);

			pbSharedFunctionSubGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_CallRemoteFunction")) { ParentNode = pbSharedFunctionSubGroup, Block = XmlBlocks.PBBoxRunRemoteFunctionBlock() });

			// Hub category: list operations, an alert, a log entry and a Base64 save are added
			// first. For UI packages the connection group is appended last, inside this same
			// category.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_ObdenixHub")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// The hub list factories end in Fix, which sets them apart from the other hub list
			// blocks named in this file.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetEntry")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListSetListItemFixBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_AppendEntry")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListAddListItemFixBlock() });
			// Unlike the other return-value items in this category, this one is typed as double,
			// not string.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_AppendEntryWithReturnValue")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListAddListItemFixWithReturnBlock(), DataType = typeof(double) });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_AddList")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListAddVariableListBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_RemoveEntry")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListRemoveListItemFixBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_ClearAllRows")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubListClearListBlock() });
			// The alert entry is built by the general TextBlock factory and takes no argument.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_SendAlert")) { ParentNode = subGroupNode, Block = XmlBlocks.TextBlock() });
			// The log block is pre-filled with this sample message. The same default is used by
			// the log item in AddBlockItemsForObdenixBox.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteToLog")) { ParentNode = subGroupNode, Block = XmlBlocks.LogTextBlock("A problem occurred!") });
			// Like the file-storage entries above, this uses the overload with a second localized
			// text.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SaveBase64ToHub"), Language.GetString("SnippetsCollection_SavesABase64StringAsBytesToTheHubFile_")) { ParentNode = subGroupNode, Block = XmlBlocks.SaveBase64ToHubBlock() });

			// The hub connection options are offered only for UI packages. They are
			// nested inside the hub category, not added as a separate category.
			if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
			{
				// This must run while subGroupNode still refers to the hub category; after the
				// reassignment below, the group would land in a different category. It is created
				// collapsed inside the hub category.
				var pbHubOptionGroup = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_Connection")) { ParentNode = subGroupNode, IsExpanded = false };
				subGroupNode.Children.Add(pbHubOptionGroup);

				// Two of the four connection items produce values: the connection check is typed
				// bool and the URL getter string. The two setters leave DataType unset.
				pbHubOptionGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_CheckConnection")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubIsConnectedBlock(), DataType = typeof(bool) });
				pbHubOptionGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetHubUrl")) { ParentNode = subGroupNode, Block = XmlBlocks.PBHubUrlBlock(), DataType = typeof(string) });
				pbHubOptionGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetHubUrl")) { ParentNode = subGroupNode, Block = XmlBlocks.PBSetRuntimeHubUrlBlock() });
				pbHubOptionGroup.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetHubGroupKey")) { ParentNode = subGroupNode, Block = XmlBlocks.PBSetRuntimeHubGroupKeyBlock() });
			}

			// A separate repeat of the package-type test. The edge category is added after the hub
			// category only in UI packages; other package types skip straight to the network-share
			// test.
			if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
			{
				// Reassigning subGroupNode here ends all further additions to the hub category,
				// including its connection group.
				subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_ObdenixEdge")) { ParentNode = mainGroupNode, IsExpanded = false };
				mainGroupNode.Children.Add(subGroupNode);

				subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetOutputPort")) { ParentNode = subGroupNode, Block = XmlBlocks.EdgeSetOutputPinBlock() });
				subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_PlaySound_1")) { ParentNode = subGroupNode, Block = XmlBlocks.EdgePlaySoundBlock() });
			}

			// The && short-circuits, so the network-share resource list is only queried for
			// UI packages. The category is shown only if at least one share resource
			// exists. An empty list hides it entirely.
			if (ObdenixProject.Package.Type == PackageInfoTypes.UI &&
				DataHelper.GetNetworkShareResourceNames().Length > 0)
			{
				// Added only when the condition above holds. Otherwise the next category, Siemens
				// S7, directly follows hub or edge.
				subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_NetworkShare")) { ParentNode = mainGroupNode, IsExpanded = false };
				mainGroupNode.Children.Add(subGroupNode);

				// The only item in this category. Its block writes a Base64 string as bytes to a
				// network-share file, as its second text describes.
				subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_WriteBase64"), Language.GetString("SnippetsCollection_WritesABase64StringAsBytesToTheNetworkShareFile_")) { ParentNode = subGroupNode, Block = XmlBlocks.NetworkShareWriteBase64Block() });
			}

			// The remaining categories are added for every package type and every connection
			// state. They always appear last, in this order: S7, SQL Server, Oracle, ODBC, SIP.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_SiemensS7")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetDatablock_Memory_Input_Output")) { ParentNode = subGroupNode, Block = XmlBlocks.S7SetVariableWithConnectionBlock() });

			// The three database categories share one label for their single item. Only the
			// factory differs: SqlExecuteNonQueryCustomBlock, OracleExecuteNonQueryCustomBlock or
			// OdbcExecuteNonQueryCustomBlock.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_SqlServer")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// None of the three query items sets DataType, so none is listed as returning a value.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_RunSQLQuery_1")) { ParentNode = subGroupNode, Block = XmlBlocks.SqlExecuteNonQueryCustomBlock() });

			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_OracleServer")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_RunSQLQuery_1")) { ParentNode = subGroupNode, Block = XmlBlocks.OracleExecuteNonQueryCustomBlock() });

			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("General_Odbc")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_RunSQLQuery_1")) { ParentNode = subGroupNode, Block = XmlBlocks.OdbcExecuteNonQueryCustomBlock() });

			// The category and its first item use the same resource key as their label. Each of
			// the three items also has its own description key.
			subGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_SIPCall")) { ParentNode = mainGroupNode, IsExpanded = false };
			mainGroupNode.Children.Add(subGroupNode);

			// Call, accept and decline are separate factories. None of them is typed as returning
			// a value.
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SIPCall"), Language.GetString("SnippetsCollection_CallDesc")) { ParentNode = subGroupNode, Block = XmlBlocks.PBSipCallBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_AcceptCall"), Language.GetString("SnippetsCollection_AcceptCallDesc")) { ParentNode = subGroupNode, Block = XmlBlocks.PBSipAcceptCallBlock() });
			subGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_DeclineCall"), Language.GetString("SnippetsCollection_DeclineCallDesc")) { ParentNode = subGroupNode, Block = XmlBlocks.PBSipDeclineCallBlock() });
		}

		/// <summary>
		/// Adds the device-control palette group. For any package type other than UI, the
		/// method adds nothing and leaves the node unchanged.
		/// </summary>
		public void AddBlockItemsForObdenixBox(SnippetNodeItem node)
		{
			// The same package-type test guards parts of AddBlockItemsForPublishToExternalSystems.
			// Here it wraps the whole body, so no group or color is created for other types.
			if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
			{
				// A different color pair from the external-systems group. The group is expanded,
				// and node gains this one group per call.
				var mainGroupNode = new BlockMainGroupSnippetNodeItem(Language.GetString("_General_ObdenixBox"), "#EEEAF6", "#4B289E") { ParentNode = node, IsExpanded = true };
				node.Children.Add(mainGroupNode);

				// The six direct items are added before either sub-group. Restart and shutdown
				// come first, and the box ID item is last and is typed as string.
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_RestartObdenixBox")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBRestartRemoteBoxBlock() });
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_ShutdownObdenixBox")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBShutdownRemoteBoxBlock() });
				// Built with the same factory and the same sample text as the log item in the hub
				// category of AddBlockItemsForPublishToExternalSystems. Changing one text does not
				// change the other.
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("_General_WriteToLog")) { ParentNode = mainGroupNode, Block = XmlBlocks.LogTextBlock("A problem occurred!") });
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_ClearBrowserCache")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBSystemClearBrowserCacheBlock() });
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_ClearBrowserCookies")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBSystemClearBrowserCookiesBlock() });
				// PBHubIdBlock returns a value, so DataType is set to string.
				mainGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_BoxID")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBHubIdBlock(), DataType = typeof(string) });

				// Unlike the groups in the other method, this sub-group is filled before it is
				// attached. Its Children.Add comes after its five items, and the same holds for
				// the proxy group.
				var hubOnlineGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("SnippetsCollection_ObdenixHubOnline")) { ParentNode = mainGroupNode, IsExpanded = false };
				// Three of the five cloud-connection items are typed: the connection ID and hub
				// user as string, the connection state as bool.
				hubOnlineGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetCloudConnectioinId")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBGetCloudConnectionId(), DataType = typeof(string) });
				hubOnlineGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_RecreateCloudConnectioinId")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBRecreateCloudConnectionId() });
				hubOnlineGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetCloudConnectionState")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBGetCloudConnectionStateBlock(), DataType = typeof(bool) });
				hubOnlineGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetCloudConnectionState")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBCloudConnectionSetStateBlock() });
				hubOnlineGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetHubUser")) { ParentNode = mainGroupNode, Block = XmlBlocks.PBGetHubUserBlock(), DataType = typeof(string) });
				// Attaching here puts the cloud group after the six direct items. Moving this line
				// earlier would change that sequence but not the group's contents.
				mainGroupNode.Children.Add(hubOnlineGroupNode);


				// Of the five proxy items, only SetProxyBlock sets a value. The other four read
				// settings and are typed bool or string.
				var proxyGroupNode = new BlockSubGroupSnippetNodeItem(Language.GetString("_General_ProxyServer")) { ParentNode = mainGroupNode, IsExpanded = false };
				proxyGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_SetBoxProxy")) { ParentNode = mainGroupNode, Block = XmlBlocks.SetProxyBlock() });
				proxyGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetProxyState")) { ParentNode = mainGroupNode, Block = XmlBlocks.CheckProxySettings(), DataType = typeof(bool) });
				proxyGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetProxyAddress")) { ParentNode = mainGroupNode, Block = XmlBlocks.ReadProxySettings(), DataType = typeof(string) });
				proxyGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetProxyByPassList")) { ParentNode = mainGroupNode, Block = XmlBlocks.ReadProxyByPassList(), DataType = typeof(string) });
				proxyGroupNode.Children.Add(new BlockSnippetNodeItem(Language.GetString("SnippetsCollection_GetProxyBypassLocal")) { ParentNode = mainGroupNode, Block = XmlBlocks.ReadProxyByPassLocal(), DataType = typeof(bool) });
				// Added last, so in mainGroupNode's Children the proxy group follows the
				// cloud-connection group.
				mainGroupNode.Children.Add(proxyGroupNode);
			}
		}

		/// <summary>Looks up the palette texts by resource key in the current language.</summary>
		private static class Language
		{
			/// <summary>
			/// Every label and description in this class passes through this one method, so any
			/// change to the lookup affects the whole palette. Inside SnippetsCollection, this
			/// nested class takes precedence over any type named Language that a using directive
			/// brings in.
			/// </summary>
			public static string GetString(string resourceKey) => ResourcesHelper.GetValue(resourceKey);
		}
	}
}
