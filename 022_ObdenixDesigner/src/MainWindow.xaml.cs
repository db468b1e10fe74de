/*
 * Builds the main designer window in a fixed order. It loads the configuration settings first and,
 * if loading throws, offers to delete the per-user config file. It then creates the XAML element
 * tree, attaches the edit-with-AI chat control, opens an undo scope for this window and creates
 * the view model that becomes the DataContext. After that it subscribes a code-behind handler to
 * each command event the view model exposes, and binds the standard keyboard commands to the same
 * undo history and handlers. Later steps rely on earlier ones: the menus and chat control exist
 * only after InitializeComponent, and the undo scope must exist before the view model's document
 * and the Undo/Redo bindings read it.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Opc.Ua;
using Obdenix.Localization;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Created together with the window, so the field holds a token source from construction on
        /// rather than null.
        /// </summary>
        private System.Threading.CancellationTokenSource _updateDevicesStateCts = new();

        /// <summary>
        /// NaN coordinates mark that no drag start point has been recorded yet. NaN compares
        /// unequal to everything, itself included, so a stored value has to be tested with
        /// double.IsNaN rather than with ==.
        /// </summary>
        private Point _dragStartPoint = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// Initial template selection for the use-cases menu. It is held as a plain string, so any
        /// comparison against it depends on exact spelling and case.
        /// </summary>
        string _useCasesMenuSelectedTemplates = "All";

        /// <summary>
        /// The conversation for creating content with AI is kept on the window instance, so it
        /// lasts across requests until something clears it. It is separate from the edit history
        /// further down, which keeps the two conversations from mixing.
        /// </summary>
        private List<AIApiHelper.ChatHistoryItem> _createWithAiHistory = new List<AIApiHelper.ChatHistoryItem>();
        /// <summary>
        /// Starting values for an AI-created design: a Dark theme at 1920 by 1080 pixels. They are
        /// plain fields, so any change made later stays for the rest of the window's lifetime.
        /// </summary>
        private string _createWithAiTheme = "Dark";
        private int _createWithAiWidth = 1920;
        private int _createWithAiHeight = 1080;
        /// <summary>
        /// History for the edit-with-AI chat, kept apart from the create history so that clearing
        /// one conversation leaves the other untouched.
        /// </summary>
        private List<AIApiHelper.ChatHistoryItem> _editWithAiHistory = new List<AIApiHelper.ChatHistoryItem>();

        #region Constructor
        /// <summary>
        /// Runs everything needed before the window can be shown. The order of the steps matters,
        /// because each group of statements uses objects created by an earlier one.
        /// </summary>
        public MainWindow(){
            // Settings are loaded before InitializeComponent, so they are in place before any XAML
            // element is created.
            try {
                SettingsHelper.InitializeConfigurationSettings();
            }
            catch (Exception) {
                var yesno = new YesNoDialog(ResourcesHelper.GetValue("MainWindow_ConfigFileCorrupted"));
                // ShowDialog returns a nullable bool. Only an explicit true leads to deletion;
                // false, or a dialog closed without an answer (null), leaves the file as it is.
                var result = yesno.ShowDialog();

                // This branch deletes the file and nothing more. The settings load is not retried
                // here, so construction goes on after the file is removed.
                if (result == true) {
                    // The path is the local application data folder joined with a fixed relative
                    // path to the per-user config file. That relative part is kept exactly as
                    // written.
                    var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Obdenix\\Obdenix.Designer.exe_StrongName_tkkanz3rreymszgna0ztlekc2zkgddym\\1.0.0.0\\user.config");
                    // The file is deleted only when it exists, so a missing file simply skips the
                    // delete.
                    if (File.Exists(filePath)) {
                        File.Delete(filePath);
                    }
                }
            }
            
            // Creates the named XAML elements, such as EditWithAIChatControl, UndoMenu and
            // RedoMenu. Every statement below that touches a named element depends on this call
            // having run first.
            InitializeComponent();

            // AI chat window attachments
            EditWithAIChatControl.RequestSent += OnEditWithAIRequestSent;
            // The chat control reports sent requests, cleared chats and clicks on element
            // references as events, and this window handles them. The control itself does not act
            // on the design.
            EditWithAIChatControl.ChatCleared += OnEditWithAIChatCleared;
            EditWithAIChatControl.ElementReferenceClicked += OnEditWithAIElementReferenceClicked;
            // Consent is requested through a delegate, so the consent prompt runs only when the
            // control invokes it, with this window passed in as the prompt's owner.
            EditWithAIChatControl.BeforeSubmit = () => Helpers.AIConsentHelper.ConfirmConsent(this);
            // The example prompts are read from localized resources once, at construction. The
            // list holds the strings as they were at that moment.
            EditWithAIChatControl.ExamplePrompts = new List<string>
            {
                ResourcesHelper.GetValue("PbChatControl_EditWithAIExample1"),
                ResourcesHelper.GetValue("PbChatControl_EditWithAIExample2"),
                ResourcesHelper.GetValue("PbChatControl_EditWithAIExample3")
            };

            // Keep chat popups usable while a native modal pump is active.
            System.Windows.Interop.ComponentDispatcher.EnterThreadModal +=
                OnThreadModalStartedKeepChatPopupsUsable;

            // Set here, before the undo scope and the view model are created.
            Current = this;
            // Opens an undo scope tied to this window. The same UndoBlock is handed to the active
            // document and read by the Undo/Redo command bindings further down, so it must be
            // created before both.
            UndoBlock = App.UndoManager.BeginScope(this);
            // The undo and redo menus list this window's history; clicking an entry undoes or
            // redoes up to it.
            UndoMenu.ItemsSource = UndoBlock.UndoActions;
            RedoMenu.ItemsSource = UndoBlock.RedoActions;

            // The view model is created after the undo scope, because the very next statement
            // hands that scope to its active document.
            _viewModel = new MainWindowViewModel();
            // The document shares the window's UndoBlock, so edits made through the document are
            // recorded in the history that the undo and redo menus list.
            _viewModel.ActiveDocument.UndoBlock = UndoBlock;

            // Bindings in the XAML resolve against the view model only from this assignment
            // onward.
            DataContext = _viewModel;
            // The window listens for property changes on the view model, so updates raised by the
            // view model can drive code-behind reactions.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            #region MainWindowViewModel event assignments

            // Each command in the view model raises an event, and the handler subscribed here does
            // the work in code-behind. A command whose event has no subscriber here does nothing
            // when invoked.
            ViewModel.OpenTemplateCommandExecuted += OnOpenTemplateCommandExecuted;
            ViewModel.NewCommandExecuted += OnNewCommandExecuted;
            ViewModel.NewDataCommandExecuted += OnNewDataCommandExecuted;
            ViewModel.ManageCommandExecuted += OnManageCommandExecuted;
            ViewModel.ManageEdgeCommandExecuted += OnManageEdgeCommandExecuted;
            ViewModel.FontManageCommandExecuted += OnFontManageCommandExecuted;
            ViewModel.ProjectColorsCommandExecuted += OnProjectColorsCommandExecuted;
            ViewModel.RemoveControlFixationsCommandExecuted += OnRemoveControlFixationsCommandExecuted;
            ViewModel.GroupSelectionCommandExecuted += OnGroupSelectionCommandExecuted;
            ViewModel.UngroupSelectionCommandExecuted += OnUngroupSelectionCommandExecuted;
            ViewModel.OpenFromFileCommandExecuted += OnOpenFromFileCommandExecuted;
            ViewModel.OpenFromHubCommandExecuted += OnOpenFromHubCommandExecuted;
            ViewModel.ConnectCommandExecuted += OnConnectCommandExecuted;
            ViewModel.SaveCommandExecuted += OnSaveCommandExecuted;
            ViewModel.OpenFolderCommandExecuted += OnOpenFolderCommandExecuted;
            ViewModel.SaveAsCommandExecuted += OnSaveAsCommandExecuted;
            ViewModel.SaveAsNewInstanceCommandExecuted += OnSaveAsNewInstanceCommandExecuted;
            ViewModel.SaveAsToHubCommandExecuted += OnSaveAsToHubCommandExecuted;
            ViewModel.EditManifestCommandExecuted += OnEditManifestCommandExecuted;
            ViewModel.EditPropertiesCommandExecuted += OnEditPropertiesCommandExecuted;
            ViewModel.ManageFlowsCommandExecuted += OnManageFlowsCommandExecuted;
            ViewModel.ManageCertificatesCommandExecuted += OnManageCertificatesCommandExecuted;
            // Handlers whose names end in Async are attached through the same += pattern as the
            // synchronous ones.
            ViewModel.UploadDataCommandExecuted += OnUploadDataCommandExecutedAsync;
            ViewModel.PreviewCommandExecuted += OnPreviewCommandExecutedAsync;
            ViewModel.PreviewPropertiesCommandExecuted += OnPreviewPropertiesCommandExecuted;
            // Window events sit among the view model subscriptions. Moving and resizing share one
            // handler because popups are separate windows and do not follow their owner on their
            // own.
            LocationChanged += OnWindowMovedRepositionChatPopups;
            SizeChanged += OnWindowMovedRepositionChatPopups;
            // Subscriptions continue with the script editor, about, help, update, undo and redo
            // commands. Undo and redo are also raised by the keyboard command bindings below.
            ViewModel.ScriptEditorCommandExecuted += OnScriptEditorCommandExecuted;
            ViewModel.AboutCommandExecuted += OnAboutCommandExecuted;
            ViewModel.HelpCommandExecuted += OnHelpCommandExecuted;
            ViewModel.UpdateCommandExecuted += OnUpdateCommandExecutedAsync;
            ViewModel.UpdateToReleaseCommandExecuted += OnUpdateToReleaseCommandExecutedAsync;
            ViewModel.UndoCommandExecuted += OnUndoCommandExecuted;
            ViewModel.RedoCommandExecuted += OnRedoCommandExecuted;
            ViewModel.InsertScreenCommandExecuted += OnInsertScreenCommandExecuted;
            ViewModel.OpenFromDesktopCommandExecuted += OnOpenFromDesktopCommandExecuted;
            ViewModel.SaveToDesktopCommandExecuted += OnSaveToDesktopCommandExecuted;
            // Direct deploy and the app-data and temp folder commands each get their own handler,
            // like the file commands above.
            ViewModel.DirectDeployCommandExecuted += OnDirectDeployCommandExecuted;
            ViewModel.OpenAppDataFolderCommandExecuted += OnOpenAppDataFolderCommandExecuted;
            ViewModel.CleanAppDataFolderCommandExecuted += OnCleanAppDataFolderCommandExecuted;
            ViewModel.ShowScreenControlsCommandExecuted += OnShowScreenControlsCommandExecuted;
            ViewModel.ShowSelectedControlsCommandExecuted += OnShowSelectedControlsCommandExecuted;
            ViewModel.OpenTempFolderCommandExecuted += OnOpenTempFolderCommandExecuted;
            // Several commands produce JSON, XML or resx files, one event and handler for each
            // format.
            ViewModel.CreateObdenixJsonCommandExecuted += OnCreateObdenixJsonCommandExecuted;
            ViewModel.CreateObdenixXmlCommandExecuted += OnCreateObdenixXmlCommandExecuted;
            ViewModel.OpenDebugElementsDialogCommandExecuted += OpenDebugElementsDialogCommandExecuted;
            ViewModel.CreateScriptFunctionsJsonCommandExecuted += OnCreateScriptFunctionsJsonCommandExecuted;
            ViewModel.CreateObdenixResxCommandExecuted += OnCreateObdenixResxCommandExecuted;
            ViewModel.CreateObdenixTemplateXmlCommandExecuted += OnCreateObdenixTemplateXmlCommandExecuted;
            ViewModel.CreateVisualConnectionsJsonCommandExecuted += OnCreateVisualConnectionsJsonCommandExecuted;
            ViewModel.OpenLogCommandExecuted += OnOpenLogCommandExecuted;



            #endregion

            #region Tree View Events

            // Each global event of the package has its own pair of event and handler: the swipe
            // directions, key pressed, key input, screen clicked, script error, data source update
            // failure and the SIP call events.
            ViewModel.AddGlobalEventSwipeCommandExecuted += OnAddGlobalEventSwipeCommandExecuted;
            ViewModel.EditGlobalEventSwipedUpCommandExecuted += OnEditGlobalEventSwipedUpCommandExecuted;
            ViewModel.EditGlobalEventSwipedDownCommandExecuted += OnEditGlobalEventSwipedDownCommandExecuted;
            ViewModel.EditGlobalEventSwipedLeftCommandExecuted += OnEditGlobalEventSwipedLeftCommandExecuted;
            ViewModel.EditGlobalEventSwipedRightCommandExecuted += OnEditGlobalEventSwipedRightCommandExecuted;
            ViewModel.EditGlobalEventKeyPressedCommandExecuted += OnEditGlobalEventKeyPressedCommandExecuted;
            ViewModel.EditGlobalEventKeyInputCommandExecuted += OnEditGlobalEventKeyInputCommandExecuted;
            ViewModel.EditGlobalEventScreenClickedCommandExecuted += OnEditGlobalEventScreenClickedCommandExecuted;
            ViewModel.EditGlobalEventScriptErrorCommandExecuted += OnEditGlobalEventScriptErrorCommandExecuted;
            ViewModel.EditGlobalEventDataSourceUpdateFailedCommandExecuted += OnEditGlobalEventDataSourceUpdateFailedCommandExecuted;
            ViewModel.EditGlobalEventSipCallIncomingCommandExecuted += OnEditGlobalEventSipCallIncomingCommandExecuted;
            ViewModel.EditGlobalEventSipCallStartedCommandExecuted += OnEditGlobalEventSipCallStartedCommandExecuted;
            ViewModel.EditGlobalEventSipCallEndedCommandExecuted += OnEditGlobalEventSipCallEndedCommandExecuted;
            ViewModel.EditGlobalEventSipCallDtmfSignalReceivedCommandExecuted += OnEditGlobalEventSipCallDtmfSignalReceivedCommandExecuted;
            // Hubflow commands cover add, add from clipboard, delete, duplicate, duplicate to
            // clipboard and listing unused hubflows.
            ViewModel.AddHubflowCommandExecuted += OnAddHubflowCommandExecuted;
            ViewModel.AddHubflowFromClipboardCommandExecuted += OnAddHubflowFromClipboardCommandExecuted;
            ViewModel.DeleteHubflowCommandExecuted += OnDeleteHubflowCommandExecuted;
            ViewModel.DuplicateHubflowCommandExecuted += OnDuplicateHubflowCommandExecuted;
            ViewModel.DuplicateHubflowToClipboardCommandExecuted += OnDuplicateHubflowToClipboardCommandExecuted;
            ViewModel.ShowUnusedHubflowsCommandExecuted += OnShowUnusedHubflowsCommandExecuted;

            // Each kind of data source has its own event and handler. Adding a new kind of source
            // means adding an event in the view model and a subscription in this list.
            ViewModel.AddDatasourceCommandExecuted += OnAddDatasourceCommandExecuted;
            ViewModel.AddScriptCommandExecuted += OnAddScriptCommandExecuted;
            ViewModel.AddSingleVariableDataCommandExecuted += OnAddSingleVariableDataCommandExecuted;
            ViewModel.AddListVariableDataCommandExecuted += OnAddListVariableDataCommandExecuted;
            ViewModel.PasteDataElementCommandExecuted += OnPasteDataElementCommandExecuted;
            // The unused-element and show-references commands search different element kinds, so
            // each kind has its own handler.
            ViewModel.ShowUnusedDataElementsCommandExecuted += OnShowUnusedDataElementsCommandExecuted;
            ViewModel.ShowUnusedVariablesCommandExecuted += OnShowUnusedVariablesCommandExecuted;
            ViewModel.ShowUnusedResourcesCommandExecuted += OnShowUnusedResourcesCommandExecuted;
            ViewModel.ShowUnusedFunctionsCommandExecuted += OnShowUnusedFunctionsCommandExecuted;
            ViewModel.ShowAllReferencesCommandExecuted += OnShowAllReferencesCommandExecuted;
            ViewModel.ShowAllResourceReferencesCommandExecuted += OnShowAllResourceReferencesCommandExecuted;
            ViewModel.ShowAllFunctionReferencesCommandExecuted += OnShowAllFunctionReferencesCommandExecuted;
            ViewModel.ShowAllFlowReferencesCommandExecuted += OnShowAllFlowReferencesCommandExecuted;
            ViewModel.AddVariableElementFromClipboardCommandExecuted += OnAddVariableElementFromClipboardCommandExecuted;
            ViewModel.AddCSVDataCommandExecuted += OnAddCSVDataCommandExecuted;
            ViewModel.AddBacNetDataCommandExecuted += OnAddBacNetDataCommandExecuted;
            ViewModel.AddObdenixDataCommandExecuted += OnAddObdenixDataCommandExecuted;
            ViewModel.AddObdenixHUBDataCommandExecuted += OnAddObdenixHUBDataCommandExecuted;
            ViewModel.AddObdenixHUBFilesCommandExecuted += OnAddObdenixHUBFilesCommandExecuted;
            ViewModel.AddMitsubishiDataCommandExecuted += OnAddMitsubishiDataCommandExecuted;
            ViewModel.AddEdgeDataCommandExecuted += OnAddEdgeDataCommandExecuted;
            ViewModel.AddCustomListDataCommandExecuted += OnAddCustomListDataCommandExecuted;
            ViewModel.AddFeedDataCommandExecuted += OnAddFeedDataCommandExecuted;
            ViewModel.AddNetworkFilesDataCommandExecuted += OnAddNetworkFilesDataCommandExecuted;
            ViewModel.AddJSonDataCommandExecuted += OnAddJSonDataCommandExecuted;
            ViewModel.AddOdataDataCommandExecuted += OnAddOdataDataCommandExecuted;
            ViewModel.AddSapDataCommandExecuted += OnAddSapDataCommandExecuted;
            ViewModel.AddS7DataCommandExecuted += OnAddS7DataCommandExecuted;
            ViewModel.AddRockwellDataCommandExecuted += OnAddRockwellDataCommandExecuted;
            ViewModel.AddBeckhoffDataCommandExecuted += OnAddBeckhoffDataCommandExecuted;
            ViewModel.AddMicrosoftTeamsDataCommandExecuted += OnAddMicrosoftTeamsDataCommandExecuted;
            ViewModel.AddMicrosoftSharepointDataCommandExecuted += OnAddMicrosoftSharepointDataCommandExecuted;
            ViewModel.AddMicrosoftOutlookDataCommandExecuted += OnAddMicrosoftOutlookDataCommandExecuted;
            ViewModel.AddMicrosoftToDoDataCommandExecuted += OnAddMicrosoftToDoDataCommandExecuted;
            // The time source sits among the data source kinds and is wired the same way.
            ViewModel.AddTimeCommandExecuted += OnAddTimeCommandExecuted;
            ViewModel.AddMQTTDataCommandExecuted += OnAddMQTTDataCommandExecuted;
            ViewModel.AddOpcUADataCommandExecuted += OnAddOpcUADataCommandExecuted;
            ViewModel.AddModbusDataCommandExecuted += OnAddModbusDataCommandExecuted;
            ViewModel.AddAzureIoTHubDataCommandExecuted += OnAddAzureIoTHubDataCommandExecuted;
            ViewModel.AddAzureEventHubDataCommandExecuted += OnAddAzureEventHubDataCommandExecuted;
            ViewModel.AddXmlDataCommandExecuted += OnAddXmlDataCommandExecuted;
            ViewModel.AddMicrosoftCalendarDataCommandExecuted += OnAddMicrosoftCalendarDataCommandExecuted;
            ViewModel.AddMailDataCommandExecuted += OnAddMailDataCommandExecuted;
            ViewModel.AddWebpageDataCommandExecuted += OnAddWebpageDataCommandExecuted;
            ViewModel.AddExcelDataCommandExecuted += OnAddExcelDataCommandExecuted;
            ViewModel.AddGoogleSpreadsheetDataCommandExecuted += OnAddGoogleSpreadsheetDataCommandExecuted;
            ViewModel.AddGoogleSpreadsheet2DataCommandExecuted += OnAddGoogleSpreadsheet2DataCommandExecuted;
            ViewModel.AddSharepointListDataCommandExecuted += OnAddSharepointListDataCommandExecuted;
            ViewModel.AddLuaScriptDataCommandExecuted += OnAddLuaScriptDataCommandExecuted;
            ViewModel.AddSqlServerNativeDataCommandExecuted += OnAddSqlServerNativeDataCommandExecuted;
            ViewModel.AddOracleServerDataCommandExecuted += OnAddOracleServerDataCommandExecuted;
            ViewModel.AddOdbcDataCommandExecuted += OnAddOdbcDataCommandExecuted;
            // From here the commands act on an existing data element or folder rather than adding
            // one: edit, rename, events, enable or disable, delete, folders, duplicate and copy.
            ViewModel.EditDataCommandExecuted += OnEditDataCommandExecuted;
            ViewModel.EditDataNameCommandExecuted += OnEditDataNameCommandExecuted;
            ViewModel.CreateDataflowCommandExecuted += OnCreateDataflowCommandExecuted;
            ViewModel.EditDataEventsCommandExecuted += OnEditDataEventsCommandExecuted;
            // Lists, scripts and screens are enabled or disabled through separate handlers.
            ViewModel.EnableDisableListCommandExecuted += OnEnableDisableListCommandExecuted;
            ViewModel.EnableDisableScriptCommandExecuted += OnEnableDisableScriptCommandExecuted;
            ViewModel.EnableDisableScreenCommandExecuted += OnEnableDisableScreenCommandExecuted;
            ViewModel.DeleteDataCommandExecuted += OnDeleteDataCommandExecuted;
            ViewModel.ExpandDataFoldersCommandExecuted += OnExpandDataFoldersCommandExecuted;
            ViewModel.CollapseDataFoldersCommandExecuted += OnCollapseDataFoldersCommandExecuted;
            ViewModel.AddDataFolderCommandExecuted += OnAddDataFolderCommandExecuted;
            ViewModel.DeleteDataFolderCommandExecuted += OnDeleteDataFolderCommandExecuted;
            ViewModel.DuplicateDataCommandExecuted += OnDuplicateDataCommandExecuted;
            ViewModel.CopyDataCommandExecuted += OnCopyDataCommandExecuted;
            // Copy with sub-queries is a separate command from plain copy, so both variants need a
            // subscription.
            ViewModel.CopyDataWithSubQueriesCommandExecuted += OnCopyDataWithSubQueriesCommandExecuted;
            ViewModel.DuplicateVariableToClipboardCommandExecuted += OnDuplicateVariableToClipboardCommandExecuted;

            // Query commands mirror the data element commands: add, add on top, add from
            // clipboard, edit, rename, events, delete, duplicate and copy.
            ViewModel.AddQueryCommandExecuted += OnAddQueryCommandExecuted;
            ViewModel.AddQueryOnTopCommandExecuted += OnAddQueryOnTopCommandExecuted;
            // Variable and script folder commands are wired next to the query commands.
            ViewModel.AddVariableFolderCommandExecuted += OnAddVariableFolderCommandExecuted;
            ViewModel.AddScriptFolderCommandExecuted += OnAddScriptFolderCommandExecuted;
            ViewModel.DeleteScriptFolderCommandExecuted += OnDeleteScriptFolderCommandExecuted;
            ViewModel.AddQueryElementFromClipboardCommandExecuted += OnAddQueryElementFromClipboardCommandExecuted;
            ViewModel.EditQueryCommandExecuted += OnEditQueryCommandExecuted;
            ViewModel.EditQueryNameCommandExecuted += OnEditQueryNameCommandExecuted;
            ViewModel.EditQueryEventsCommandExecuted += OnEditQueryEventsCommandExecuted;
            ViewModel.DeleteQueryCommandExecuted += OnDeleteQueryCommandExecuted;
            ViewModel.DuplicateQueryCommandExecuted += OnDuplicateQueryCommandExecuted;
            ViewModel.CopyQueryCommandExecuted += OnCopyQueryCommandExecuted;
            ViewModel.CopyQueryWithSubQueriesCommandExecuted += OnCopyQueryWithSubQueriesCommandExecuted;

            // Each timer type has its own add command. Editing, renaming, deleting and duplicating
            // are shared with scripts.
            ViewModel.AddTimerCommandExecuted += OnAddTimerCommandExecuted;
            ViewModel.AddEndlessTimerCommandExecuted += OnAddEndlessTimerCommandExecuted;
            ViewModel.AddOnceAfterDelayTimerCommandExecuted += OnAddOnceAfterDelayTimerCommandExecuted;
            ViewModel.AddScheduledTimerCommandExecuted += OnAddScheduledTimerCommandExecuted;
            ViewModel.AddManualTimerCommandExecuted += OnAddManualTimerCommandExecuted;
            // Activation and refreshed scripts are added through their own commands, next to the
            // timer types.
            ViewModel.AddActivationScriptCommandExecuted += OnAddActivationScriptCommandExecuted;
            ViewModel.AddRefreshedScriptCommandExecuted += OnAddRefreshedScriptCommandExecuted;
            ViewModel.EditScriptCommandExecuted += OnEditScriptCommandExecuted;
            ViewModel.EditScriptSettingsCommandExecuted += OnEditScriptSettingsCommandExecuted;
            ViewModel.EditTimerNameCommandExecuted += OnEditTimerNameCommandExecuted;
            ViewModel.DeleteScriptCommandExecuted += OnDeleteScriptCommandExecuted;
            ViewModel.DuplicateTimerCommandExecuted += OnDuplicateTimerCommandExecuted;

            // Screen commands cover adding, size, clipboard paste, expanding and collapsing,
            // renaming, deletion, duplication and reordering.
            ViewModel.AddScreenCommandExecuted += OnAddScreenCommandExecuted;
            ViewModel.EditScreenSizeCommandExecuted += OnEditScreenSizeCommandExecuted;
            ViewModel.AddScreenElementFromClipboardCommandExecuted += OnAddScreenElementFromClipboardCommandExecuted;
            ViewModel.ExpandScreensCommandExecuted += OnExpandScreensCommandExecuted;
            ViewModel.CollapseScreensCommandExecuted += OnCollapseScreensCommandExecuted;
            ViewModel.EditScreenNameCommandExecuted += OnEditScreenNameCommandExecuted;
            ViewModel.DeleteScreenCommandExecuted += OnDeleteScreenCommandExecuted;
            ViewModel.DuplicateScreenToClipboardCommandExecuted += OnDuplicateScreenToClipboardCommandExecuted;
            ViewModel.DuplicateScreenCommandExecuted += OnDuplicateScreenCommandExecuted;
            // This duplicate variant is a separate command, with its own handler, from the full
            // screen duplicate above.
            ViewModel.DuplicateScreenOnlyFixedControlsCommandExecuted += OnDuplicateScreenOnlyFixedControlsCommandExecuted;
            // Moving a screen up or down uses one handler per direction.
            ViewModel.MoveScreenUpCommandExecuted += OnMoveScreenUpCommandExecuted;
            ViewModel.MoveScreenDownCommandExecuted += OnMoveScreenDownCommandExecuted;

            // Control commands cover visibility, locking, framing, grouping, copying and deletion,
            // with separate handlers for a single control and for a group.
            ViewModel.ShowOrHideControlCommandExecuted += OnShowOrHideControlCommandExecuted;
            ViewModel.ShowAllScreenControlCommandExecuted += OnShowAllScreenControlCommandExecuted;
            ViewModel.UnlockAllScreenControlCommandExecuted += OnUnlockAllScreenControlCommandExecuted;
            ViewModel.ShowControlGroupCommandExecuted += OnShowControlGroupCommandExecuted;
            ViewModel.HideControlGroupCommandExecuted += OnHideControlGroupCommandExecuted;
            ViewModel.FrameControlOrGroupCommandExecuted += OnFrameControlOrGroupCommandExecuted;
            ViewModel.GroupControlCommandExecuted += OnGroupControlCommandExecuted;
            ViewModel.LockControlCommandExecuted += OnLockControlCommandExecuted;
            ViewModel.LockControlGroupCommandExecuted += OnLockControlGroupCommandExecuted;
            ViewModel.CopyControlCommandExecuted += OnCopyControlCommandExecuted;
            ViewModel.CopyControlGroupCommandExecuted += OnCopyControlGroupCommandExecuted;
            ViewModel.DeleteControlCommandExecuted += OnDeleteControlCommandExecuted;
            ViewModel.DeleteControlGroupCommandExecuted += OnDeleteControlGroupCommandExecuted;
            // Component commands cover creation, reset to master, detaching, setting as master,
            // deletion, listing instances and renaming.
            ViewModel.CreateComponentCommandExecuted += OnCreateComponentCommandExecuted;
            ViewModel.CreateComponentFromSelectionCommandExecuted += OnCreateComponentFromSelectionCommandExecuted;
            ViewModel.ResetComponentToMasterCommandExecuted += OnResetComponentToMasterCommandExecuted;
            ViewModel.DetachComponentCommandExecuted += OnDetachComponentCommandExecuted;
            ViewModel.SetAsMasterComponentCommandExecuted += OnSetAsMasterComponentCommandExecuted;
            ViewModel.DeleteComponentCommandExecuted += OnDeleteComponentCommandExecuted;
            ViewModel.ShowComponentInstancesCommandExecuted += OnShowComponentInstancesCommandExecuted;
            ViewModel.EditComponentNameCommandExecuted += OnEditComponentNameCommandExecuted;

            // The four z-order commands each have their own handler.
            ViewModel.BringControlToFrontCommandExecuted += OnBringControlToFrontCommandExecuted;
            ViewModel.BringControlForwardCommandExecuted += OnBringControlForwardCommandExecuted;
            ViewModel.SendControlBackwardCommandExecuted += OnSendControlBackwardCommandExecuted;
            ViewModel.SendControlToBackCommandExecuted += OnSendControlToBackCommandExecuted;

            // Resource commands cover the overview dialog, the kinds of resource sources, viewing,
            // download, deletion, folders and cloud connection reuse.
            ViewModel.OpenResourcesOverviewDialogCommandExecuted += OnOpenResourcesOverviewDialogCommandExecuted;
            // The clipboard paste for resources is one of the handlers whose name ends in Async.
            ViewModel.AddResourceElementFromClipboardCommandExecuted += OnAddResourceElementFromClipboardCommandExecutedAsync;
            ViewModel.AddResourceCommandExecuted += OnAddResourceCommandExecuted;
            ViewModel.AddNetworkShareFileDirectResourceCommandExecuted += OnAddNetworkShareFileDirectResourceCommandExecuted;
            ViewModel.AddUrlResourceCommandExecuted += OnAddUrlResourceCommandExecuted;
            ViewModel.AddHubResourceCommandExecuted += OnAddHubResourceCommandExecuted;
            // Function scripts are managed next to resources: add, paste, copy, duplicate and
            // delete.
            ViewModel.AddFunctionScriptCommandExecuted += OnAddFunctionScriptCommandExecuted;
            ViewModel.PasteFunctionScriptCommandExecuted += OnPasteFunctionScriptCommandExecuted;
            ViewModel.ViewResourceCommandExecuted += OnViewResourceCommandExecuted;
            ViewModel.DuplicateResourceToClipboardCommandExecuted += OnDuplicateResourceToClipboardCommandExecuted;
            ViewModel.DownloadResourceCommandExecuted += OnDownloadResourceCommandExecuted;
            ViewModel.DeleteResourceCommandExecuted += OnDeleteResourceCommandExecuted;
            ViewModel.CopyFunctionScriptCommandExecuted += OnCopyFunctionScriptCommandExecuted;
            ViewModel.DuplicateFunctionScriptCommandExecuted += OnDuplicateFunctionScriptCommandExecuted;
            ViewModel.DeleteFunctionScriptCommandExecuted += OnDeleteFunctionScriptCommandExecuted;
            ViewModel.ExpandResourceFoldersCommandExecuted += OnExpandResourceFoldersCommandExecuted;
            ViewModel.CollapseResourceFoldersCommandExecuted += OnCollapseResourceFoldersCommandExecuted;
            ViewModel.AddResourceFolderCommandExecuted += OnAddResourceFolderCommandExecuted;
            ViewModel.DeleteResourceFolderCommandExecuted += OnDeleteResourceFolderCommandExecuted;
            // Each cloud storage source has its own add command, and a separate command reuses an
            // existing cloud connection.
            ViewModel.AddDropboxResourceCommandExecuted += OnAddDropboxResourceCommandExecuted;
            ViewModel.AddGoogleDriveResourceCommandExecuted += OnAddGoogleDriveResourceCommandExecuted;
            ViewModel.AddOffice365ResourceCommandExecuted += OnAddOffice365ResourceCommandExecuted;
            ViewModel.ReuseCloudResourceConnectionCommandExecuted += OnReuseCloudResourceConnectionCommandExecuted;

            // Style and conditional formatting commands cover copying and pasting each one,
            // converting a control and saving a style as the default.
            ViewModel.OpenConditionalFormattingCommandExecuted += OnOpenConditionalFormattingCommandExecuted;
            ViewModel.CopyStyleCommandExecuted += OnCopyStyleCommandExecuted;
            ViewModel.PasteStyleCommandExecuted += OnPasteStyleCommandExecuted;
            ViewModel.ConvertControlCommandExecuted += OnConvertControlCommandExecuted;
            ViewModel.SaveAsDefaultStyleCommandExecuted += OnSaveAsDefaultStyleCommandExecuted;
            ViewModel.CopyConditionalFormattingCommandExecuted += OnCopyConditionalFormattingCommandExecuted;
            ViewModel.PasteConditionalFormattingCommandExecuted += OnPasteConditionalFormattingCommandExecuted;

            ViewModel.CopyTileTemplateCommandExecuted += OnCopyTemplateCommandExecuted;
            ViewModel.CopyTileTemplateCommandExecuted += OnCopyTemplateCommandExecuted;
            ViewModel.PasteTileTemplateCommandExecuted += OnPasteTemplateCommandExecuted;

            // Connection commands cover the connection manager, copying and pasting a data source
            // connection, and editing hub information.
            ViewModel.ShowConnectionManagerCommandExecuted += OnShowConnectionManagerCommandExecuted;
            ViewModel.CopyDatasourceConnectionCommandExecuted += OnCopyDatasourceConnectionCommandExecuted;
            ViewModel.PasteDatasourceConnectionCommandExecuted += OnPasteDatasourceConnectionCommandExecuted;
            ViewModel.EditObdenixHubInfoCommandExecuted += OnEditObdenixHubInfoCommandExecuted;
            // The proxy settings command is handled by the communication settings handler, so the
            // event name and the handler name differ.
            ViewModel.EditProxySettingsCommandExecuted += OnCommunicationSettingsCommandExecuted;
            // Activation scripts, control event scripts and control group names are edited through
            // their own handlers.
            ViewModel.EditActivationScriptCommandExecuted += OnEditActivationScriptCommandExecuted;
            ViewModel.EditControlEventScriptCommandExecuted += OnEditControlEventScriptCommandExecuted;
            ViewModel.EditControlGroupNameCommandExecuted += OnEditControlGroupNameCommandExecuted;




            // Quick search is opened through a view model event like the other commands.
            ViewModel.OpenQuickSearchCommandExecuted += OnOpenQuickSearchCommandExecuted;

            // Descriptions of package explorer items are edited through their own handler.
            ViewModel.EditPackageExplorerItemDescriptionCommandExecuted += OnEditPackageExplorerItemDescriptionCommandExecuted;


            // Renaming a folder and adding a list to the hub are the last view model
            // subscriptions.
            ViewModel.EditFolderNameCommandExecuted += OnEditFolderNameCommandExecuted;
            ViewModel.AddListToHubCommandExecuted += OnAddListToHubCommandExecuted;


            #endregion

            #region CommandBindings

            // Routes the standard Undo gesture into the same event the undo menu command raises,
            // so the keyboard and the menu follow one path. CanExecute reads UndoBlock.CanUndo, so
            // the gesture is disabled while the history is empty.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
                                                   (s, e) => ViewModel.UndoCommandExecuted?.Invoke(this, EventArgs.Empty),
                                                   (s, e) => e.CanExecute = UndoBlock.CanUndo)
                               );
            // Redo works the same way as Undo, with CanExecute tied to UndoBlock.CanRedo.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
                                                   (s, e) => ViewModel.RedoCommandExecuted?.Invoke(this, EventArgs.Empty),
                                                   (s, e) => e.CanExecute = UndoBlock.CanRedo)
                               );
            // Copy has no CanExecute handler, so the binding reports the command as executable and
            // the Executed handler has to cope with an empty selection itself.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopyCommandExecuted));
            // Paste has a CanExecute handler, so it is enabled only when that handler allows it.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPasteCommandExecuted, OnPasteCommandCanExecute));
            // New, Open and Save reuse the same handler methods that the view model events call,
            // so the toolbar or menu command and the keyboard gesture run the same code.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNewCommandExecuted));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OnOpenFromFileCommandExecuted));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSaveCommandExecuted));
            // The preview gesture goes to OnPreviewCommandExecuted, while the view model's preview
            // event goes to OnPreviewCommandExecutedAsync, so the two entry points run different
            // methods.
            CommandBindings.Add(new CommandBinding(DesignerApplicationCommands.Preview, OnPreviewCommandExecuted));
            // Creating a component from the keyboard has its own Executed and CanExecute handlers,
            // separate from the view model's create component command.
            CommandBindings.Add(new CommandBinding(DesignerApplicationCommands.CreateComponent,
                                                   OnCreateComponentShortcutExecuted,
                                                   OnCreateComponentShortcutCanExecute
                                                  ));

            #endregion

            // Captured after all the wiring, so it records the videos section's visibility as it
            // stands once the window has been built.
            _oldIsVideosSectionAvailable = VideosIntroduction.IsVideosSectionVisible;
        }
        #endregion
    }
}
