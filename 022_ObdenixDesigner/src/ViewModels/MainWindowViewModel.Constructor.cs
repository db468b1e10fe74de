/*
 * Builds the main window's view model. The constructor first puts one blank document into the
 * document list. It then wires over two hundred RelayCommand properties; when run, each hands one
 * handler member of this class, plus an optional payload, to RaiseEventHandler. Tree commands wrap
 * their raw command parameter in a new TreeViewItemEventArgs, a few pass the parameter as is or
 * cast it, and the rest pass nothing. Some commands get a can-execute check based on version info,
 * the undo manager, IsPreviewAvailable or the tile template methods. Afterwards the constructor
 * reads the startup template option, subscribes to its own PropertyChanged, starts
 * CheckNewVersionAsync unless settings disable internet access, fills the culture and theme lists,
 * and assigns Current last.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Versioning = Obdenix.Designer.Core.Versioning;

namespace Obdenix.Designer.ViewModels
{
    partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts with exactly the instance held in _activeDocument, which the constructor adds
        /// before anything else. Field initializers run before the constructor body, so that
        /// document already exists when it is added. The property is get-only, so the collection
        /// instance is never replaced and bindings only need to follow changes to its contents.
        /// </summary>
        public ObservableCollection<DocumentViewModel> Documents { get; } = new ObservableCollection<DocumentViewModel>();
        /// <summary>
        /// Created once along with the view model and never replaced, because the property has no
        /// setter. Every consumer that reads FontManager through this view model gets the same
        /// instance.
        /// </summary>
        public Designer.Core.FontManager FontManager { get; } = new Designer.Core.FontManager();

        /// <summary>
        /// Empty when the initializers run. The constructor calls AddCultureResourcesList near its
        /// end, after the commands and the PropertyChanged subscription, so anything that reads
        /// this list earlier during construction sees no entries.
        /// </summary>
        public List<CultureInfo> SupportedCultures { get; } = new List<CultureInfo>();
         
        /// <summary>
        /// The private setter means only this class can assign a new list, though outside code can
        /// still change the contents of the list it receives. Like SupportedCultures, it stays
        /// empty until the constructor reaches AddSupportedThemesList.
        /// </summary>
        public List<string> SupportedThemes { get; private set; } = new List<string>();

        /// <summary>
        /// Holds ObdenixTemplateFile items. The setter is a plain auto-property, so assigning a new
        /// collection raises no PropertyChanged, and a binding that already holds the old
        /// collection keeps showing it. Adding or removing items in the current collection is
        /// reported through the collection's own change notifications.
        /// </summary>
        public ObservableCollection<ObdenixTemplateFile> UseCasesTemplates { get; set; } = new ObservableCollection<ObdenixTemplateFile>();

        /// <summary>
        /// Has the same item type and setter behaviour as UseCasesTemplates: replacing the
        /// collection is silent, while editing its contents is reported.
        /// </summary>
        public ObservableCollection<ObdenixTemplateFile> ScriptTemplates { get; set; } = new ObservableCollection<ObdenixTemplateFile>();

        /// <summary>
        /// Recent templates hold ObdenixTemplate items, not ObdenixTemplateFile items like the
        /// two lists above. Code that moves entries between them has to convert the item type.
        /// </summary>
        public ObservableCollection<ObdenixTemplate> RecentTemplates { get; set; } = new ObservableCollection<ObdenixTemplate>();

        /// <summary>
        /// Holds ObdenixTemplate items like RecentTemplates, not the ObdenixTemplateFile items of
        /// UseCasesTemplates despite the similar name. Values copied between this list and
        /// UseCasesTemplates must be converted.
        /// </summary>
        private ObservableCollection<ObdenixTemplate> _useCaseTemplatesList = new ObservableCollection<ObdenixTemplate>();
        /// <summary>
        /// Created by the field initializer so the constructor can add it to Documents straight
        /// away. At the end of construction, Documents holds this one document and no other.
        /// </summary>
        private DocumentViewModel _activeDocument = new DocumentViewModel();

        /// <summary>
        /// The order of the body matters. The document is added first, then the commands are
        /// created, the startup option is read, the view model subscribes to its own
        /// PropertyChanged, the version check may start, the culture and theme lists are filled,
        /// and Current is assigned last. No command lambda runs here; each only captures this and
        /// runs when a bound control executes it.
        /// </summary>
        public MainWindowViewModel()
        {
            // at start there is one empty document
            Documents.Add(_activeDocument);

            // create commands
            OpenTemplateCommand = new RelayCommand(p => RaiseEventHandler(OpenTemplateCommandExecuted));
            // The parameter is passed on with as string. A string parameter arrives unchanged,
            // while any other type or a missing parameter arrives as null, so the handler has to
            // accept null.
            NewCommand = new RelayCommand(p => RaiseEventHandler(NewCommandExecuted, p as string));
            // Commands that pass only the handler member give RaiseEventHandler no payload, so any
            // command parameter the view supplies is dropped. The handler member is read when the
            // command runs, not when the lambda is created, so whatever is assigned to it by then
            // is what gets passed.
            NewDataCommand = new RelayCommand(p => RaiseEventHandler(NewDataCommandExecuted));
            ManageCommand = new RelayCommand(p => RaiseEventHandler(ManageCommandExecuted));
            ManageEdgeCommand = new RelayCommand(p => RaiseEventHandler(ManageEdgeCommandExecuted));
            FontManageCommand = new RelayCommand(p => RaiseEventHandler(FontManageCommandExecuted));
            ProjectColorsCommand = new RelayCommand(p => RaiseEventHandler(ProjectColorsCommandExecuted));
            RemoveControlFixationsCommand = new RelayCommand(p => RaiseEventHandler(RemoveControlFixationsCommandExecuted));
            GroupSelectionCommand = new RelayCommand(p => RaiseEventHandler(GroupSelectionCommandExecuted));
            UngroupSelectionCommand = new RelayCommand(p => RaiseEventHandler(UngroupSelectionCommandExecuted));
            // The open and save commands forward only their handler member and have no can-execute
            // check, so they stay enabled whatever the state of the active document.
            OpenFromFileCommand = new RelayCommand(p => RaiseEventHandler(OpenFromFileCommandExecuted));
            OpenFromHubCommand = new RelayCommand(p => RaiseEventHandler(OpenFromHubCommandExecuted));
            ConnectCommand = new RelayCommand(p => RaiseEventHandler(ConnectCommandExecuted));
            SaveCommand = new RelayCommand(p => RaiseEventHandler(SaveCommandExecuted));
            OpenFolderCommand = new RelayCommand(p => RaiseEventHandler(OpenFolderCommandExecuted));
            SaveAsCommand = new RelayCommand(p => RaiseEventHandler(SaveAsCommandExecuted));
            SaveAsNewInstanceCommand = new RelayCommand(p => RaiseEventHandler(SaveAsNewInstanceCommandExecuted));
            SaveAsToHubCommand = new RelayCommand(p => RaiseEventHandler(SaveAsToHubCommandExecuted));
            // The manifest, properties, flows, certificates and upload commands are also built
            // without a can-execute check. Only the commands given a second lambda further down
            // can ever be disabled through their check.
            EditManifestCommand = new RelayCommand(p => RaiseEventHandler(EditManifestCommandExecuted));
            EditPropertiesCommand = new RelayCommand(p => RaiseEventHandler(EditPropertiesCommandExecuted));
            ManageFlowsCommand = new RelayCommand(p => RaiseEventHandler(ManageFlowsCommandExecuted));
            ManageCertificatesCommand = new RelayCommand(p => RaiseEventHandler(ManageCertificatesCommandExecuted));
            UploadDataCommand = new RelayCommand(p => RaiseEventHandler(UploadDataCommandExecuted));
            // PreviewCommand, PreviewUwpCommand and PreviewWpfCommand have no check, while the
            // deploy and app data folder commands below depend on IsPreviewAvailable. A change in
            // preview availability does not disable these three.
            PreviewCommand = new RelayCommand(p => RaiseEventHandler(PreviewCommandExecuted));
            PreviewUwpCommand = new RelayCommand(p => RaiseEventHandler(PreviewUwpCommandExecuted));
            PreviewWpfCommand = new RelayCommand(p => RaiseEventHandler(PreviewWpfCommandExecuted));
            PreviewPropertiesCommand = new RelayCommand(p => RaiseEventHandler(PreviewPropertiesCommandExecuted));
            PreviewPropertiesWpfCommand = new RelayCommand(p => RaiseEventHandler(PreviewPropertiesWpfCommandExecuted));
            ScriptEditorCommand = new RelayCommand(p => RaiseEventHandler(ScriptEditorCommandExecuted));
            AboutCommand = new RelayCommand(p => RaiseEventHandler(AboutCommandExecuted));
            HelpCommand = new RelayCommand(p => RaiseEventHandler(HelpCommandExecuted));
            UpdateCommand = new RelayCommand(p => RaiseEventHandler(UpdateCommandExecuted));
            // The second lambda is the can-execute check, so this command is enabled only while
            // Versioning.CurrentVersion.IsBranchBuild is true. Versioning is the using alias for
            // Obdenix.Designer.Core.Versioning, and the flag is read at every check rather than
            // captured here.
            UpdateToReleaseCommand = new RelayCommand(p => RaiseEventHandler(UpdateToReleaseCommandExecuted), c => Versioning.CurrentVersion.IsBranchBuild);
            ObdenixIOCommand = new RelayCommand(p => RaiseEventHandler(ObdenixIOCommandExecuted));
            // Undo and Redo read CanUndo and CanRedo from App.UndoManager each time the command is
            // queried, so this view model stores neither flag. The buttons refresh after an undo
            // step only when the command framework queries the check again.
            UndoCommand = new RelayCommand(p => RaiseEventHandler(UndoCommandExecuted), c => App.UndoManager.CanUndo);
            RedoCommand = new RelayCommand(p => RaiseEventHandler(RedoCommandExecuted), c => App.UndoManager.CanRedo);
            InsertScreenCommand = new RelayCommand(p => RaiseEventHandler(InsertScreenCommandExecuted));
            InsertImageCommand = new RelayCommand(p => RaiseEventHandler(InsertImageCommandExecuted));
            OpenFromDesktopCommand = new RelayCommand(p => RaiseEventHandler(OpenFromDesktopCommandExecuted));
            SaveToDesktopCommand = new RelayCommand(p => RaiseEventHandler(SaveToDesktopCommandExecuted));
            // The six commands from DirectDeployCommand down to ShowSelectedControlsCommand share
            // the IsPreviewAvailable check. They are always enabled or disabled together, and
            // changing that check affects all six.
            DirectDeployCommand = new RelayCommand(p => RaiseEventHandler(DirectDeployCommandExecuted), c => IsPreviewAvailable);
            DirectDeployWpfCommand = new RelayCommand(p => RaiseEventHandler(DirectDeployWpfCommandExecuted), c => IsPreviewAvailable);
            OpenAppDataFolderCommand = new RelayCommand(p => RaiseEventHandler(OpenAppDataFolderCommandExecuted), c => IsPreviewAvailable);
            CleanAppDataFolderCommand = new RelayCommand(p => RaiseEventHandler(CleanAppDataFolderCommandExecuted), c => IsPreviewAvailable);
            ShowScreenControlsCommand = new RelayCommand(p => RaiseEventHandler(ShowScreenControlsCommandExecuted), c => IsPreviewAvailable);
            ShowSelectedControlsCommand = new RelayCommand(p => RaiseEventHandler(ShowSelectedControlsCommandExecuted), c => IsPreviewAvailable);
            // OpenTempFolderCommand and the Create... export commands after it have no check,
            // unlike OpenAppDataFolderCommand just above, so they stay enabled when no preview is
            // available.
            OpenTempFolderCommand = new RelayCommand(p => RaiseEventHandler(OpenTempFolderCommandExecuted));
            CreateObdenixJsonCommand = new RelayCommand(p => RaiseEventHandler(CreateObdenixJsonCommandExecuted));
            CreateObdenixXmlCommand = new RelayCommand(p => RaiseEventHandler(CreateObdenixXmlCommandExecuted));
            OpenDebugElementsDialogCommand = new RelayCommand(p => RaiseEventHandler(OpenDebugElementsDialogCommandExecuted));
            CreateScriptFunctionsJsonCommand = new RelayCommand(p => RaiseEventHandler(CreateScriptFunctionsJsonCommandExecuted));
            CreateObdenixResxCommand = new RelayCommand(p => RaiseEventHandler(CreateObdenixResxCommandExecuted));
            CreateObdenixTemplateXmlCommand = new RelayCommand(p => RaiseEventHandler(CreateObdenixTemplateXmlCommandExecuted));
            CreateVisualConnectionsJsonCommand = new RelayCommand(p => RaiseEventHandler(CreateVisualConnectionsJsonCommandExecuted));
            OpenLogCommand = new RelayCommand(p => RaiseEventHandler(OpenLogCommandExecuted));
            // From here on, tree commands wrap the raw command parameter in a new
            // TreeViewItemEventArgs on every run. The wrapper is created even when the parameter
            // is null, so the handler always receives a non-null args object and must check what
            // it carries.
            AddGlobalEventSwipeCommand = new RelayCommand(p => RaiseEventHandler(AddGlobalEventSwipeCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSwipedUpCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSwipedUpCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSwipedDownCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSwipedDownCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSwipedLeftCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSwipedLeftCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSwipedRightCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSwipedRightCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventKeyPressedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventKeyPressedCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventKeyInputCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventKeyInputCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventScreenClickedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventScreenClickedCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventScriptErrorCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventScriptErrorCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventDataSourceUpdateFailedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventDataSourceUpdateFailedCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSipCallIncomingCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSipCallIncomingCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSipCallStartedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSipCallStartedCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSipCallEndedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSipCallEndedCommandExecuted, new TreeViewItemEventArgs(p)));
            EditGlobalEventSipCallDtmfSignalReceivedCommand = new RelayCommand(p => RaiseEventHandler(EditGlobalEventSipCallDtmfSignalReceivedCommandExecuted, new TreeViewItemEventArgs(p)));
            // The hubflow commands, including the two clipboard variants, follow the same wrapping
            // pattern. Nothing here touches the clipboard; each lambda only forwards to
            // RaiseEventHandler.
            AddHubflowCommand = new RelayCommand(p => RaiseEventHandler(AddHubflowCommandExecuted, new TreeViewItemEventArgs(p)));
            AddHubflowFromClipboardCommand = new RelayCommand(p => RaiseEventHandler(AddHubflowFromClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteHubflowCommand = new RelayCommand(p => RaiseEventHandler(DeleteHubflowCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateHubflowCommand = new RelayCommand(p => RaiseEventHandler(DuplicateHubflowCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateHubflowToClipboardCommand = new RelayCommand(p => RaiseEventHandler(DuplicateHubflowToClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowUnusedHubflowsCommand = new RelayCommand(p => RaiseEventHandler(ShowUnusedHubflowsCommandExecuted, new TreeViewItemEventArgs(p)));
            // The long run of Add...DataCommand lines differs only in which handler member each
            // forwards. Adding another kind means adding a property, its handler member and one
            // matching line; these assignments are independent of one another, so their order has
            // no effect.
            AddDatasourceCommand = new RelayCommand(p => RaiseEventHandler(AddDatasourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddScriptCommand = new RelayCommand(p => RaiseEventHandler(AddScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            AddListVariableDataCommand = new RelayCommand(p => RaiseEventHandler(AddListVariableDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddSingleVariableDataCommand = new RelayCommand(p => RaiseEventHandler(AddSingleVariableDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddCSVDataCommand = new RelayCommand(p => RaiseEventHandler(AddCSVDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddObdenixDataCommand = new RelayCommand(p => RaiseEventHandler(AddObdenixDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddBacNetDataCommand = new RelayCommand(p => RaiseEventHandler(AddBacNetDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddObdenixHUBDataCommand = new RelayCommand(p => RaiseEventHandler(AddObdenixHUBDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddObdenixHUBFilesCommand = new RelayCommand(p => RaiseEventHandler(AddObdenixHUBFilesCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMitsubishiDataCommand = new RelayCommand(p => RaiseEventHandler(AddMitsubishiDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddEdgeDataCommand = new RelayCommand(p => RaiseEventHandler(AddEdgeDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddCustomListDataCommand = new RelayCommand(p => RaiseEventHandler(AddCustomListDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddFeedDataCommand = new RelayCommand(p => RaiseEventHandler(AddFeedDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddNetworkFilesDataCommand = new RelayCommand(p => RaiseEventHandler(AddNetworkFilesDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddJSonDataCommand = new RelayCommand(p => RaiseEventHandler(AddJSonDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddNavDataCommand = new RelayCommand(p => RaiseEventHandler(AddNavDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMQTTDataCommand = new RelayCommand(p => RaiseEventHandler(AddMQTTDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOpcUADataCommand = new RelayCommand(p => RaiseEventHandler(AddOpcUADataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddModbusDataCommand = new RelayCommand(p => RaiseEventHandler(AddModbusDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddAzureIoTHubDataCommand = new RelayCommand(p => RaiseEventHandler(AddAzureIoTHubDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddAzureEventHubDataCommand = new RelayCommand(p => RaiseEventHandler(AddAzureEventHubDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOdataDataCommand = new RelayCommand(p => RaiseEventHandler(AddOdataDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddSapDataCommand = new RelayCommand(p => RaiseEventHandler(AddSapDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddS7DataCommand = new RelayCommand(p => RaiseEventHandler(AddS7DataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddRockwellDataCommand = new RelayCommand(p => RaiseEventHandler(AddRockwellDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddBeckhoffDataCommand = new RelayCommand(p => RaiseEventHandler(AddBeckhoffDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMicrosoftTeamsDataCommand = new RelayCommand(p => RaiseEventHandler(AddMicrosoftTeamsDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMicrosoftSharepointDataCommand = new RelayCommand(p => RaiseEventHandler(AddMicrosoftSharepointDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMicrosoftOutlookDataCommand = new RelayCommand(p => RaiseEventHandler(AddMicrosoftOutlookDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMicrosoftToDoDataCommand = new RelayCommand(p => RaiseEventHandler(AddMicrosoftToDoDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddTimeCommand = new RelayCommand(p => RaiseEventHandler(AddTimeCommandExecuted, new TreeViewItemEventArgs(p)));
            AddUrlDataCommand = new RelayCommand(p => RaiseEventHandler(AddUrlDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddXmlDataCommand = new RelayCommand(p => RaiseEventHandler(AddXmlDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMicrosoftCalendarDataCommand = new RelayCommand(p => RaiseEventHandler(AddMicrosoftCalendarDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddMailDataCommand = new RelayCommand(p => RaiseEventHandler(AddMailDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddWebpageDataCommand = new RelayCommand(p => RaiseEventHandler(AddWebpageDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddExcelDataCommand = new RelayCommand(p => RaiseEventHandler(AddExcelDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddGoogleSpreadsheetDataCommand = new RelayCommand(p => RaiseEventHandler(AddGoogleSpreadsheetDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddGoogleSpreadsheet2DataCommand = new RelayCommand(p => RaiseEventHandler(AddGoogleSpreadsheet2DataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddSharepointListDataCommand = new RelayCommand(p => RaiseEventHandler(AddSharepointListDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddAzureSqlDataCommand = new RelayCommand(p => RaiseEventHandler(AddAzureSqlDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddLuaScriptDataCommand = new RelayCommand(p => RaiseEventHandler(AddLuaScriptDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddSqlServerNativeDataCommand = new RelayCommand(p => RaiseEventHandler(AddSqlServerNativeDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOracleServerDataCommand = new RelayCommand(p => RaiseEventHandler(AddOracleServerDataCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOdbcDataCommand = new RelayCommand(p => RaiseEventHandler(AddOdbcDataCommandExecuted, new TreeViewItemEventArgs(p)));
            // The edit, enable/disable and delete commands for tree items also wrap the parameter.
            // Their handlers therefore get the item's parameter through TreeViewItemEventArgs, not
            // from any field set in this constructor.
            EditDataCommand = new RelayCommand(p => RaiseEventHandler(EditDataCommandExecuted, new TreeViewItemEventArgs(p)));
            EditDataNameCommand = new RelayCommand(p => RaiseEventHandler(EditDataNameCommandExecuted, new TreeViewItemEventArgs(p)));
            EditDataEventsCommand = new RelayCommand(p => RaiseEventHandler(EditDataEventsCommandExecuted, new TreeViewItemEventArgs(p)));
            EnableDisableListCommand = new RelayCommand(p => RaiseEventHandler(EnableDisableListCommandExecuted, new TreeViewItemEventArgs(p)));
            EnableDisableScriptCommand = new RelayCommand(p => RaiseEventHandler(EnableDisableScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            EnableDisableScreenCommand = new RelayCommand(p => RaiseEventHandler(EnableDisableScreenCommandExecuted, new TreeViewItemEventArgs(p)));
            // CreateDataflowCommand and DeleteDataCommand have no can-execute check, so any test
            // of whether the target node is valid happens outside this constructor.
            CreateDataflowCommand = new RelayCommand(p => RaiseEventHandler(CreateDataflowCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteDataCommand = new RelayCommand(p => RaiseEventHandler(DeleteDataCommandExecuted, new TreeViewItemEventArgs(p)));
            ExpandDataFoldersCommand = new RelayCommand(p => RaiseEventHandler(ExpandDataFoldersCommandExecuted, new TreeViewItemEventArgs(p)));
            CollapseDataFoldersCommand = new RelayCommand(p => RaiseEventHandler(CollapseDataFoldersCommandExecuted, new TreeViewItemEventArgs(p)));
            AddDataFolderCommand = new RelayCommand(p => RaiseEventHandler(AddDataFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            AddVariableFolderCommand = new RelayCommand(p => RaiseEventHandler(AddVariableFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            AddScriptFolderCommand = new RelayCommand(p => RaiseEventHandler(AddScriptFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteScriptFolderCommand = new RelayCommand(p => RaiseEventHandler(DeleteScriptFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            // The paste, ShowUnused... and ShowAll...References lines differ only in their handler
            // member. Each run builds its own TreeViewItemEventArgs, so no args object is shared
            // between executions.
            PasteDataElementCommand = new RelayCommand(p => RaiseEventHandler(PasteDataElementCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowUnusedDataElementsCommand = new RelayCommand(p => RaiseEventHandler(ShowUnusedDataElementsCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowUnusedVariablesCommand = new RelayCommand(p => RaiseEventHandler(ShowUnusedVariablesCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowUnusedResourcesCommand = new RelayCommand(p => RaiseEventHandler(ShowUnusedResourcesCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowUnusedFunctionsCommand = new RelayCommand(p => RaiseEventHandler(ShowUnusedFunctionsCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowAllReferencesCommand = new RelayCommand(p => RaiseEventHandler(ShowAllReferencesCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowAllResourceReferencesCommand = new RelayCommand(p => RaiseEventHandler(ShowAllResourceReferencesCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowAllFunctionReferencesCommand = new RelayCommand(p => RaiseEventHandler(ShowAllFunctionReferencesCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowAllFlowReferencesCommand = new RelayCommand(p => RaiseEventHandler(ShowAllFlowReferencesCommandExecuted, new TreeViewItemEventArgs(p)));
            AddVariableElementFromClipboardCommand = new RelayCommand(p => RaiseEventHandler(AddVariableElementFromClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteDataFolderCommand = new RelayCommand(p => RaiseEventHandler(DeleteDataFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateDataCommand = new RelayCommand(p => RaiseEventHandler(DuplicateDataCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyDataCommand = new RelayCommand(p => RaiseEventHandler(CopyDataCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyDataWithSubQueriesCommand = new RelayCommand(p => RaiseEventHandler(CopyDataWithSubQueriesCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateVariableToClipboardCommand = new RelayCommand(p => RaiseEventHandler(DuplicateVariableToClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            // AddQueryCommand and AddQueryOnTopCommand are identical apart from the handler member
            // they forward, so any difference in where the query goes comes from that member.
            AddQueryCommand = new RelayCommand(p => RaiseEventHandler(AddQueryCommandExecuted, new TreeViewItemEventArgs(p)));
            AddQueryOnTopCommand = new RelayCommand(p => RaiseEventHandler(AddQueryOnTopCommandExecuted, new TreeViewItemEventArgs(p)));
            AddQueryElementFromClipboardCommand = new RelayCommand(p => RaiseEventHandler(AddQueryElementFromClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            EditQueryCommand = new RelayCommand(p => RaiseEventHandler(EditQueryCommandExecuted, new TreeViewItemEventArgs(p)));
            EditQueryNameCommand = new RelayCommand(p => RaiseEventHandler(EditQueryNameCommandExecuted, new TreeViewItemEventArgs(p)));
            EditQueryEventsCommand = new RelayCommand(p => RaiseEventHandler(EditQueryEventsCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteQueryCommand = new RelayCommand(p => RaiseEventHandler(DeleteQueryCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateQueryCommand = new RelayCommand(p => RaiseEventHandler(DuplicateQueryCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyQueryCommand = new RelayCommand(p => RaiseEventHandler(CopyQueryCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyQueryWithSubQueriesCommand = new RelayCommand(p => RaiseEventHandler(CopyQueryWithSubQueriesCommandExecuted, new TreeViewItemEventArgs(p)));
            // The five timer commands each map to their own handler member with the wrapped tree
            // parameter. None of these lambdas calls another command.
            AddTimerCommand = new RelayCommand(p => RaiseEventHandler(AddTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            AddEndlessTimerCommand = new RelayCommand(p => RaiseEventHandler(AddEndlessTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOnceAfterDelayTimerCommand = new RelayCommand(p => RaiseEventHandler(AddOnceAfterDelayTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            AddScheduledTimerCommand = new RelayCommand(p => RaiseEventHandler(AddScheduledTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            AddManualTimerCommand = new RelayCommand(p => RaiseEventHandler(AddManualTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            AddActivationScriptCommand = new RelayCommand(p => RaiseEventHandler(AddActivationScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            AddRefreshedScriptCommand = new RelayCommand(p => RaiseEventHandler(AddRefreshedScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            EditScriptCommand = new RelayCommand(p => RaiseEventHandler(EditScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            EditScriptSettingsCommand = new RelayCommand(p => RaiseEventHandler(EditScriptSettingsCommandExecuted, new TreeViewItemEventArgs(p)));
            EditTimerNameCommand = new RelayCommand(p => RaiseEventHandler(EditTimerNameCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteScriptCommand = new RelayCommand(p => RaiseEventHandler(DeleteScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateTimerCommand = new RelayCommand(p => RaiseEventHandler(DuplicateTimerCommandExecuted, new TreeViewItemEventArgs(p)));
            // Screen commands wrap the tree parameter as well. DuplicateScreenCommand and
            // DuplicateScreenOnlyFixedControlsCommand forward different handler members, so their
            // behaviour can diverge only there.
            AddScreenCommand = new RelayCommand(p => RaiseEventHandler(AddScreenCommandExecuted, new TreeViewItemEventArgs(p)));
            EditScreenSizeCommand = new RelayCommand(p => RaiseEventHandler(EditScreenSizeCommandExecuted, new TreeViewItemEventArgs(p)));
            AddScreenElementFromClipboardCommand = new RelayCommand(p => RaiseEventHandler(AddScreenElementFromClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            ExpandScreensCommand = new RelayCommand(p => RaiseEventHandler(ExpandScreensCommandExecuted, new TreeViewItemEventArgs(p)));
            CollapseScreensCommand = new RelayCommand(p => RaiseEventHandler(CollapseScreensCommandExecuted, new TreeViewItemEventArgs(p)));
            EditScreenNameCommand = new RelayCommand(p => RaiseEventHandler(EditScreenNameCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteScreenCommand = new RelayCommand(p => RaiseEventHandler(DeleteScreenCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateScreenToClipboardCommand = new RelayCommand(p => RaiseEventHandler(DuplicateScreenToClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateScreenCommand = new RelayCommand(p => RaiseEventHandler(DuplicateScreenCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateScreenOnlyFixedControlsCommand = new RelayCommand(p => RaiseEventHandler(DuplicateScreenOnlyFixedControlsCommandExecuted, new TreeViewItemEventArgs(p)));
            // MoveScreenUpCommand and MoveScreenDownCommand have no can-execute check, so they are
            // enabled for the first and last screen too. Any bounds test on the screen position
            // happens outside this constructor.
            MoveScreenUpCommand = new RelayCommand(p => RaiseEventHandler(MoveScreenUpCommandExecuted, new TreeViewItemEventArgs(p)));
            MoveScreenDownCommand = new RelayCommand(p => RaiseEventHandler(MoveScreenDownCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowAllScreenControlCommand = new RelayCommand(p => RaiseEventHandler(ShowAllScreenControlCommandExecuted, new TreeViewItemEventArgs(p)));
            UnlockAllScreenControlCommand = new RelayCommand(p => RaiseEventHandler(UnlockAllScreenControlCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowOrHideControlCommand = new RelayCommand(p => RaiseEventHandler(ShowOrHideControlCommandExecuted, new TreeViewItemEventArgs(p)));
            // ShowControlGroupCommand, HideControlGroupCommand and FrameControlOrGroupCommand pass
            // no payload although they sit among tree commands. Their handlers receive nothing
            // from the command parameter, even when the view binds one.
            ShowControlGroupCommand = new RelayCommand(p => RaiseEventHandler(ShowControlGroupCommandExecuted));
            HideControlGroupCommand = new RelayCommand(p => RaiseEventHandler(HideControlGroupCommandExecuted));
            FrameControlOrGroupCommand = new RelayCommand(p => RaiseEventHandler(FrameControlOrGroupCommandExecuted));
            // GroupControlCommand and LockControlCommand wrap the parameter, while
            // LockControlGroupCommand two lines down passes none, like the group commands above.
            GroupControlCommand = new RelayCommand(p => RaiseEventHandler(GroupControlCommandExecuted, new TreeViewItemEventArgs(p)));
            LockControlCommand = new RelayCommand(p => RaiseEventHandler(LockControlCommandExecuted, new TreeViewItemEventArgs(p)));
            LockControlGroupCommand = new RelayCommand(p => RaiseEventHandler(LockControlGroupCommandExecuted));
            CopyControlCommand = new RelayCommand(p => RaiseEventHandler(CopyControlCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyControlGroupCommand = new RelayCommand(p => RaiseEventHandler(CopyControlGroupCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteControlCommand = new RelayCommand(p => RaiseEventHandler(DeleteControlCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteControlGroupCommand = new RelayCommand(p => RaiseEventHandler(DeleteControlGroupCommandExecuted, new TreeViewItemEventArgs(p)));
            // CreateComponentCommand wraps the tree parameter, but
            // CreateComponentFromSelectionCommand on the next line passes none, so it takes no
            // target from the view's command parameter.
            CreateComponentCommand = new RelayCommand(p => RaiseEventHandler(CreateComponentCommandExecuted, new TreeViewItemEventArgs(p)));
            CreateComponentFromSelectionCommand = new RelayCommand(p => RaiseEventHandler(CreateComponentFromSelectionCommandExecuted));
            ResetComponentToMasterCommand = new RelayCommand(p => RaiseEventHandler(ResetComponentToMasterCommandExecuted, new TreeViewItemEventArgs(p)));
            DetachComponentCommand = new RelayCommand(p => RaiseEventHandler(DetachComponentCommandExecuted, new TreeViewItemEventArgs(p)));
            SetAsMasterComponentCommand = new RelayCommand(p => RaiseEventHandler(SetAsMasterComponentCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteComponentCommand = new RelayCommand(p => RaiseEventHandler(DeleteComponentCommandExecuted, new TreeViewItemEventArgs(p)));
            ShowComponentInstancesCommand = new RelayCommand(p => RaiseEventHandler(ShowComponentInstancesCommandExecuted, new TreeViewItemEventArgs(p)));
            EditComponentNameCommand = new RelayCommand(p => RaiseEventHandler(EditComponentNameCommandExecuted, new TreeViewItemEventArgs(p)));

            // The four z-order commands each forward the wrapped parameter to their own handler
            // member and have no check. Bringing the front control further forward is therefore
            // not blocked at the command level.
            BringControlToFrontCommand = new RelayCommand(p => RaiseEventHandler(BringControlToFrontCommandExecuted, new TreeViewItemEventArgs(p)));
            BringControlForwardCommand = new RelayCommand(p => RaiseEventHandler(BringControlForwardCommandExecuted, new TreeViewItemEventArgs(p)));
            SendControlBackwardCommand = new RelayCommand(p => RaiseEventHandler(SendControlBackwardCommandExecuted, new TreeViewItemEventArgs(p)));
            SendControlToBackCommand = new RelayCommand(p => RaiseEventHandler(SendControlToBackCommandExecuted, new TreeViewItemEventArgs(p)));
            // The resource commands start here and keep the wrapping pattern. View, download and
            // delete receive the same kind of args as the Add... lines.
            OpenResourcesOverviewDialogCommand = new RelayCommand(p => RaiseEventHandler(OpenResourcesOverviewDialogCommandExecuted, new TreeViewItemEventArgs(p)));
            AddResourceElementFromClipboardCommand = new RelayCommand(p => RaiseEventHandler(AddResourceElementFromClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            AddResourceCommand = new RelayCommand(p => RaiseEventHandler(AddResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddHubResourceCommand = new RelayCommand(p => RaiseEventHandler(AddHubResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddNetworkShareFileDirectResourceCommand = new RelayCommand(p => RaiseEventHandler(AddNetworkShareFileDirectResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddUrlResourceCommand = new RelayCommand(p => RaiseEventHandler(AddUrlResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddFunctionScriptCommand = new RelayCommand(p => RaiseEventHandler(AddFunctionScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            PasteFunctionScriptCommand = new RelayCommand(p => RaiseEventHandler(PasteFunctionScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            ViewResourceCommand = new RelayCommand(p => RaiseEventHandler(ViewResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteResourceCommand = new RelayCommand(p => RaiseEventHandler(DeleteResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            CopyFunctionScriptCommand = new RelayCommand(p => RaiseEventHandler(CopyFunctionScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateFunctionScriptCommand = new RelayCommand(p => RaiseEventHandler(DuplicateFunctionScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteFunctionScriptCommand = new RelayCommand(p => RaiseEventHandler(DeleteFunctionScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            ExpandResourceFoldersCommand = new RelayCommand(p => RaiseEventHandler(ExpandResourceFoldersCommandExecuted, new TreeViewItemEventArgs(p)));
            CollapseResourceFoldersCommand = new RelayCommand(p => RaiseEventHandler(CollapseResourceFoldersCommandExecuted, new TreeViewItemEventArgs(p)));
            AddResourceFolderCommand = new RelayCommand(p => RaiseEventHandler(AddResourceFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            DuplicateResourceToClipboardCommand = new RelayCommand(p => RaiseEventHandler(DuplicateResourceToClipboardCommandExecuted, new TreeViewItemEventArgs(p)));
            DownloadResourceCommand = new RelayCommand(p => RaiseEventHandler(DownloadResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            DeleteResourceFolderCommand = new RelayCommand(p => RaiseEventHandler(DeleteResourceFolderCommandExecuted, new TreeViewItemEventArgs(p)));
            // The cloud resource commands and ReuseCloudResourceConnectionCommand forward only the
            // wrapped tree parameter; no connection data is built in these lambdas.
            AddDropboxResourceCommand = new RelayCommand(p => RaiseEventHandler(AddDropboxResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddGoogleDriveResourceCommand = new RelayCommand(p => RaiseEventHandler(AddGoogleDriveResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            AddOffice365ResourceCommand = new RelayCommand(p => RaiseEventHandler(AddOffice365ResourceCommandExecuted, new TreeViewItemEventArgs(p)));
            ReuseCloudResourceConnectionCommand = new RelayCommand(p => RaiseEventHandler(ReuseCloudResourceConnectionCommandExecuted, new TreeViewItemEventArgs(p)));
            AddObdenixIOTableCommand = new RelayCommand(p => RaiseEventHandler(AddObdenixIOTableCommandExecuted, new TreeViewItemEventArgs(p)));
            OpenConditionalFormattingCommand = new RelayCommand(p => RaiseEventHandler(OpenConditionalFormattingCommandExecuted, new TreeViewItemEventArgs(p)));
            // Conditional formatting copy and paste and the style commands pass the raw parameter
            // without a wrapper. Their handlers receive whatever object the view bound, possibly
            // null, while OpenConditionalFormattingCommand above still wraps it.
            CopyConditionalFormattingCommand = new RelayCommand(p => RaiseEventHandler(CopyConditionalFormattingCommandExecuted, p));
            PasteConditionalFormattingCommand = new RelayCommand(p => RaiseEventHandler(PasteConditionalFormattingCommandExecuted, p));
            CopyStyleCommand = new RelayCommand(p => RaiseEventHandler(CopyStyleCommandExecuted, p));
            PasteStyleCommand = new RelayCommand(p => RaiseEventHandler(PasteStyleCommandExecuted, p));
            // ConvertControlCommand and SaveAsDefaultStyleCommand also forward the raw parameter
            // unwrapped, so their handlers get the view's object directly.
            ConvertControlCommand = new RelayCommand(p => RaiseEventHandler(ConvertControlCommandExecuted, p));
            SaveAsDefaultStyleCommand = new RelayCommand(p => RaiseEventHandler(SaveAsDefaultStyleCommandExecuted, p));
            // Tile template copy and paste take no payload. Their can-execute checks call
            // CanCopyTemplateCommand and CanPasteTemplateCommand every time enablement is queried.
            CopyTileTemplateCommand = new RelayCommand(p => RaiseEventHandler(CopyTileTemplateCommandExecuted), c => CanCopyTemplateCommand());
            PasteTileTemplateCommand = new RelayCommand(p => RaiseEventHandler(PasteTileTemplateCommandExecuted), c => CanPasteTemplateCommand());

            // ShowConnectionManagerCommand takes no payload, while the datasource connection copy
            // and paste commands below wrap the tree parameter.
            ShowConnectionManagerCommand = new RelayCommand(p => RaiseEventHandler(ShowConnectionManagerCommandExecuted));
            CopyDatasourceConnectionCommand = new RelayCommand(p => RaiseEventHandler(CopyDatasourceConnectionCommandExecuted, new TreeViewItemEventArgs(p)));
            PasteDatasourceConnectionCommand = new RelayCommand(p => RaiseEventHandler(PasteDatasourceConnectionCommandExecuted, new TreeViewItemEventArgs(p)));
            // The hub info and proxy settings commands forward no payload, so any parameter the
            // view supplies is dropped.
            EditObdenixHubInfoCommand = new RelayCommand(p => RaiseEventHandler(EditObdenixHubInfoCommandExecuted));
            EditProxySettingsCommand = new RelayCommand(p => RaiseEventHandler(EditProxySettingsCommandExecuted));
            EditActivationScriptCommand = new RelayCommand(p => RaiseEventHandler(EditActivationScriptCommandExecuted, new TreeViewItemEventArgs(p)));
            // Unlike its neighbours, this command casts the parameter with as instead of wrapping
            // it. The view must already pass a TreeViewItemEventArgs; any other parameter type
            // reaches the handler as null. Using new TreeViewItemEventArgs(p) instead would put an
            // args object inside another whenever the view does pass one.
            EditControlEventScriptCommand = new RelayCommand(p => RaiseEventHandler(EditControlEventScriptCommandExecuted, p as TreeViewItemEventArgs));
            EditControlGroupNameCommand = new RelayCommand(p => RaiseEventHandler(EditControlGroupNameCommandExecuted, new TreeViewItemEventArgs(p)));
            OpenQuickSearchCommand = new RelayCommand(p => RaiseEventHandler(OpenQuickSearchCommandExecuted));

            // The startup option is read from settings once, during construction and before the
            // PropertyChanged subscription below. If assigning it raises PropertyChanged,
            // OnPropertyChanged does not see that first change.
            SelectTemplateDialogRunAtStartupOption = SettingsHelper.ReadSelectTemplateDialogRunAtStartupOption();
            // The description and folder name edits wrap the parameter like the other tree
            // commands. Their position after the settings read has no effect, because neither
            // depends on the other.
            EditPackageExplorerItemDescriptionCommand = new RelayCommand(p => RaiseEventHandler(EditPackageExplorerItemDescriptionCommandExecuted, new TreeViewItemEventArgs(p)));
            EditFolderNameCommand = new RelayCommand(p => RaiseEventHandler(EditFolderNameCommandExecuted, new TreeViewItemEventArgs(p)));

            // This is the last command assigned. Every command property is set before the
            // subscription below, so OnPropertyChanged handles none of these initial assignments
            // even if their setters raise PropertyChanged.
            AddListToHubCommand = new RelayCommand(p => RaiseEventHandler(AddListToHubCommandExecuted, new TreeViewItemEventArgs(p)));

            // From this point the view model reacts to its own property change notifications.
            // Subscribing after all the initial assignments keeps OnPropertyChanged from running
            // for construction-time values.
            PropertyChanged += OnPropertyChanged;

            // update prompt only if internet allowed
            if (!SettingsHelper.ReadDisableInternet())
            {
                // The returned task is discarded, so the constructor neither waits for the check
                // nor observes its failures here; it moves straight on to the culture and theme
                // lists. When ReadDisableInternet returns true, the check is not started at all.
                _ = CheckNewVersionAsync();
            }

            // find all supported languages for later selection
            AddCultureResourcesList();

            //find all supported themes for later selection
            AddSupportedThemesList();

            // Assigned last, so Current refers to this instance only once every command, the
            // subscription and both lists are in place. Code that ran earlier in the constructor,
            // including the synchronous start of CheckNewVersionAsync, sees whatever Current held
            // before. Creating another MainWindowViewModel replaces the value.
            Current = this;
        }
    }
}
