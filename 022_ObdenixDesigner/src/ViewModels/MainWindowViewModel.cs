/*
 * Part of the main window's view model: it declares the designer's command surface and tracks
 * which document is active. Most ICommand properties sit beside a public delegate field with the
 * same name plus an Executed suffix. A long run of further delegate fields covers explorer actions
 * for hubflows, data sources, queries, timers, screens, controls and resources. SetActiveDocument
 * moves the package handlers from the outgoing document's package to the incoming one, then raises
 * change notification for a fixed list of properties so that bindings re-read them. The tab
 * session and template list properties notify bindings when they are replaced.
 */
using ERPConnect.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Controls.Ribbon;
using static Obdenix.Designer.ViewModels.EditObdenixHubInfoDialogViewModel;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Media;
using System.Windows.Threading;
using WebClient = System.Net.WebClient;
using System.Net.Http;
using System.Security.Principal;
using Color = System.Drawing.Color;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Versioning = Obdenix.Designer.Core.Versioning;

namespace Obdenix.Designer.ViewModels
{
    internal partial class MainWindowViewModel : ViewModelBase 
    {
        private bool _isOsVersionChecked = false;
        private bool _isPreviewAvailable = false;
        private IoTDevicePingCollection _lastDiscoveredDevices;
        /// <summary>
        /// The nested type is written fully qualified here, although the static import above would
        /// also allow the short name.
        /// </summary>
        private EditObdenixHubInfoDialogViewModel.ConnectionActiveState _isHubConnectionActive;

        /// <summary>
        /// Backing field for TabSession; it is written only through SetProperty so that the change
        /// is announced.
        /// </summary>
        private TabSessionViewModel _tabSession;
        public TabSessionViewModel TabSession
        {
            get => _tabSession;
            set
            {
                // ViewModelBase's SetProperty receives the new value first, then the field by ref
                // so it can write it, then the property name; nameof keeps the notified name
                // correct if the property is renamed.
                SetProperty(value, ref _tabSession, nameof(TabSession));
            }
        }

        /// <summary>
        /// These Executed members are public fields of delegate type, not events, so code outside
        /// the class can invoke them as well as subscribe; attaching with += keeps earlier
        /// subscribers, while = replaces all of them.
        /// </summary>
        public System.EventHandler OpenTemplateCommandExecuted;
        /// <summary>
        /// A get-only auto-property can be assigned only in a constructor or initializer, so the
        /// command object is fixed for the view model's lifetime and bindings never need to re-read
        /// it.
        /// </summary>
        public ICommand OpenTemplateCommand { get; }
        /// <summary>
        /// This handler is generic over string, so each invocation carries a string argument
        /// alongside the sender, unlike the plain EventHandler fields around it.
        /// </summary>
        public System.EventHandler<string> NewCommandExecuted;
        public ICommand NewCommand { get; }
        public EventHandler NewDataCommandExecuted;
        public ICommand NewDataCommand { get; }
        public EventHandler OpenFromFileCommandExecuted;
        public ICommand OpenFromFileCommand { get; }
        /// <summary>
        /// These three, and DirectDeployWpfRuntimeCommand further down, have a private setter, so
        /// code in this class can replace them after construction; an auto-property setter raises
        /// no change notification by itself.
        /// </summary>
        public ICommand OpenCommand { get; private set; }
        public ICommand DeployCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        

        public EventHandler ManageCommandExecuted;
        public ICommand ManageCommand { get; }
        public EventHandler ManageEdgeCommandExecuted;
        public ICommand ManageEdgeCommand { get; }
        public EventHandler FontManageCommandExecuted;
        public ICommand FontManageCommand { get; }
        public EventHandler ProjectColorsCommandExecuted;
        public ICommand ProjectColorsCommand { get; }
        public EventHandler RemoveControlFixationsCommandExecuted;
        public ICommand RemoveControlFixationsCommand { get; }
        public EventHandler GroupSelectionCommandExecuted;
        public ICommand GroupSelectionCommand { get; }
        public EventHandler UngroupSelectionCommandExecuted;
        public ICommand UngroupSelectionCommand { get; }
        public EventHandler OpenFromHubCommandExecuted;
        public ICommand OpenFromHubCommand { get; }
        public EventHandler ConnectCommandExecuted;
        public ICommand ConnectCommand { get; }

        /// <summary>
        /// Commands and their Executed fields are paired by name, not by position, as this group
        /// declares two handlers before both commands.
        /// </summary>
        public EventHandler SaveCommandExecuted;
        public EventHandler OpenFolderCommandExecuted;
        public ICommand SaveCommand { get; }
        public ICommand OpenFolderCommand { get; }
        public EventHandler SaveAsCommandExecuted;
        public EventHandler SaveAsNewInstanceCommandExecuted;
        public EventHandler SaveAsToHubCommandExecuted;
        public ICommand SaveAsCommand { get; }
        public ICommand SaveAsNewInstanceCommand { get; }
        public ICommand SaveAsToHubCommand { get; }
        public EventHandler EditManifestCommandExecuted;
        public ICommand EditManifestCommand { get; }
        public EventHandler EditPropertiesCommandExecuted;
        public ICommand EditPropertiesCommand { get; }
        /// <summary>
        /// Unlike its neighbours, this command is declared without an Executed delegate field
        /// beside it.
        /// </summary>
        public ICommand EditTimeServerCommand { get; }
        public EventHandler ManageFlowsCommandExecuted;
        public ICommand ManageFlowsCommand { get; }
        public EventHandler ManageCertificatesCommandExecuted;
        public ICommand ManageCertificatesCommand { get; }
        public EventHandler ScriptEditorCommandExecuted;
        public ICommand ScriptEditorCommand { get; }

        public EventHandler UploadDataCommandExecuted;
        public ICommand UploadDataCommand { get; }
        public EventHandler PreviewCommandExecuted;
        public ICommand PreviewCommand { get; }
        public EventHandler PreviewUwpCommandExecuted;
        public ICommand PreviewUwpCommand { get; }
        public EventHandler PreviewWpfCommandExecuted;
        public ICommand PreviewWpfCommand { get; }
        public EventHandler PreviewPropertiesCommandExecuted;
        public ICommand PreviewPropertiesCommand { get; }
        public EventHandler PreviewPropertiesWpfCommandExecuted;
        public ICommand PreviewPropertiesWpfCommand { get; }
        public EventHandler AboutCommandExecuted;
        public ICommand AboutCommand { get; }
        public EventHandler HelpCommandExecuted;
        public ICommand HelpCommand { get; }
        /// <summary>
        /// Two separate handlers back the two update commands; the second command's visibility is
        /// governed by ShowUpdateToRelease.
        /// </summary>
        public EventHandler UpdateCommandExecuted;
        public EventHandler UpdateToReleaseCommandExecuted;
        public ICommand UpdateCommand { get; }
        public ICommand UpdateToReleaseCommand { get; }

        /// <summary>
        /// Computed on every read from the current version's IsBranchBuild flag and never raised
        /// through change notification here, so a binding sees whatever value it had when first
        /// read.
        /// </summary>
        public bool ShowUpdateToRelease => Versioning.CurrentVersion.IsBranchBuild;

        /// <summary>
        /// Executed field and command for the ObdenixIO action, following the same pairing pattern
        /// as the groups above.
        /// </summary>
        public EventHandler ObdenixIOCommandExecuted;
        public ICommand ObdenixIOCommand { get; }

        /// <summary>
        /// Undo and redo each follow the pairing pattern; the UndoActions and RedoActions
        /// properties are among those re-announced when the active document changes.
        /// </summary>
        public EventHandler UndoCommandExecuted;
        public ICommand UndoCommand { get; }
        public EventHandler RedoCommandExecuted;
        public ICommand RedoCommand { get; }

        public EventHandler InsertScreenCommandExecuted;
        public ICommand InsertScreenCommand { get; }
        public EventHandler InsertImageCommandExecuted;
        public ICommand InsertImageCommand { get; }
        public EventHandler OpenFromDesktopCommandExecuted;
        public ICommand OpenFromDesktopCommand { get; }
        public EventHandler SaveToDesktopCommandExecuted;
        public ICommand SaveToDesktopCommand { get; }
        public EventHandler DirectDeployCommandExecuted;
        public ICommand DirectDeployCommand { get; }
        public EventHandler DirectDeployWpfCommandExecuted;
        public ICommand DirectDeployWpfCommand { get; }
        public EventHandler OpenAppDataFolderCommandExecuted;
        public EventHandler CleanAppDataFolderCommandExecuted;
        public ICommand OpenAppDataFolderCommand { get; }
        public ICommand CleanAppDataFolderCommand { get; }
        public EventHandler ShowScreenControlsCommandExecuted;
        public EventHandler ShowSelectedControlsCommandExecuted;
        public ICommand ShowScreenControlsCommand { get; }
        public ICommand ShowSelectedControlsCommand { get; }
        public ICommand DirectDeployWpfRuntimeCommand { get; private set; }

        /// <summary>
        /// The developer-facing creation commands in this group each pair an Executed delegate with
        /// a get-only command, as elsewhere.
        /// </summary>
        public EventHandler OpenTempFolderCommandExecuted;
        public ICommand OpenTempFolderCommand { get; }
        public EventHandler CreateObdenixJsonCommandExecuted;
        public ICommand CreateObdenixJsonCommand { get; }
        public EventHandler CreateObdenixXmlCommandExecuted;
        public ICommand CreateObdenixXmlCommand { get; }
        public EventHandler OpenDebugElementsDialogCommandExecuted;
        public ICommand OpenDebugElementsDialogCommand { get; }
        public EventHandler CreateScriptFunctionsJsonCommandExecuted;
        public ICommand CreateScriptFunctionsJsonCommand { get; }
        public EventHandler CreateObdenixResxCommandExecuted;
        public ICommand CreateObdenixResxCommand { get; }
        public EventHandler CreateObdenixTemplateXmlCommandExecuted;
        public ICommand CreateObdenixTemplateXmlCommand { get; }
        public EventHandler CreateVisualConnectionsJsonCommandExecuted;
        /// <summary>
        /// Unlike the other commands this one has a public setter, so any code that can reach the
        /// view model may replace the command object.
        /// </summary>
        public ICommand CreateVisualConnectionsJsonCommand { get; set; }
        public EventHandler OpenLogCommandExecuted;
        public ICommand OpenLogCommand { get; }

        /// <summary>
        /// From here on most handlers use TreeViewItemEventHandler, the delegate type these
        /// explorer actions share.
        /// </summary>
        public TreeViewItemEventHandler OpenConditionalFormattingCommandExecuted;
        /// <summary>
        /// These handlers are generic over object, so the argument arrives untyped and each
        /// subscriber must cast it to what it expects.
        /// </summary>
        public System.EventHandler<object> CopyStyleCommandExecuted;
        public System.EventHandler<object> PasteStyleCommandExecuted;
        public System.EventHandler<object> ConvertControlCommandExecuted;      
        public System.EventHandler<object> SaveAsDefaultStyleCommandExecuted;
        public System.EventHandler<object> CopyConditionalFormattingCommandExecuted;
        public System.EventHandler<object> PasteConditionalFormattingCommandExecuted;
        /// <summary>
        /// These plain EventHandler fields have no command property declared next to them.
        /// </summary>
        public EventHandler CopyTileTemplateCommandExecuted;
        public EventHandler PasteTileTemplateCommandExecuted;
        public EventHandler ShowConnectionManagerCommandExecuted;
        public EventHandler EditObdenixHubInfoCommandExecuted;
        public EventHandler OpenQuickSearchCommandExecuted;
        public EventHandler EditProxySettingsCommandExecuted;

        /// <summary>
        /// Of the global event handlers only the swipe add and swiped-up edit entries have a
        /// command property here; the remaining global event handlers are bare delegate fields.
        /// </summary>
        public TreeViewItemEventHandler AddGlobalEventSwipeCommandExecuted;
        public ICommand AddGlobalEventSwipeCommand { get; }
        public TreeViewItemEventHandler EditGlobalEventSwipedUpCommandExecuted;
        public ICommand EditGlobalEventSwipedUpCommand { get; }
        public TreeViewItemEventHandler EditGlobalEventSwipedDownCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSwipedLeftCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSwipedRightCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventKeyPressedCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventKeyInputCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventScreenClickedCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventScriptErrorCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventDataSourceUpdateFailedCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSipCallIncomingCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSipCallStartedCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSipCallEndedCommandExecuted;
        public TreeViewItemEventHandler EditGlobalEventSipCallDtmfSignalReceivedCommandExecuted;

        /// <summary>
        /// hubflows
        /// </summary>
        public TreeViewItemEventHandler AddHubflowCommandExecuted;
        /// <summary>
        /// Clipboard and duplicate variants share the same delegate type as the plain add and
        /// delete handlers.
        /// </summary>
        public TreeViewItemEventHandler AddHubflowFromClipboardCommandExecuted;
        public TreeViewItemEventHandler DeleteHubflowCommandExecuted;
        public TreeViewItemEventHandler DuplicateHubflowCommandExecuted;
        public TreeViewItemEventHandler DuplicateHubflowToClipboardCommandExecuted;
        public TreeViewItemEventHandler ShowUnusedHubflowsCommandExecuted;

        /// <summary>
        /// Datasources
        /// </summary>
        public TreeViewItemEventHandler AddDatasourceCommandExecuted;
        /// <summary>
        /// Each data source kind has its own add handler, so a subscriber attaches to exactly the
        /// kinds it handles.
        /// </summary>
        public TreeViewItemEventHandler AddScriptCommandExecuted;
        public TreeViewItemEventHandler AddSingleVariableDataCommandExecuted;
        public TreeViewItemEventHandler AddListVariableDataCommandExecuted;
        public TreeViewItemEventHandler AddCSVDataCommandExecuted;
        public TreeViewItemEventHandler AddObdenixDataCommandExecuted;
        public TreeViewItemEventHandler AddObdenixHUBDataCommandExecuted;
        public TreeViewItemEventHandler AddObdenixHUBFilesCommandExecuted;
        public TreeViewItemEventHandler AddMitsubishiDataCommandExecuted;
        public TreeViewItemEventHandler AddBacNetDataCommandExecuted;
        public TreeViewItemEventHandler AddEdgeDataCommandExecuted;
        public TreeViewItemEventHandler AddCustomListDataCommandExecuted;
        public TreeViewItemEventHandler AddFeedDataCommandExecuted;
        public TreeViewItemEventHandler AddNetworkFilesDataCommandExecuted;
        public TreeViewItemEventHandler AddJSonDataCommandExecuted;
        public TreeViewItemEventHandler AddExcelDataCommandExecuted;
        public TreeViewItemEventHandler AddGoogleSpreadsheetDataCommandExecuted;
        public TreeViewItemEventHandler AddGoogleSpreadsheet2DataCommandExecuted;
        public TreeViewItemEventHandler AddSharepointListDataCommandExecuted;
        public TreeViewItemEventHandler AddAzureSqlDataCommandExecuted;
        public TreeViewItemEventHandler AddLuaScriptDataCommandExecuted;
        public TreeViewItemEventHandler AddOdataDataCommandExecuted;
        public TreeViewItemEventHandler AddSapDataCommandExecuted;
        public TreeViewItemEventHandler AddS7DataCommandExecuted;
        public TreeViewItemEventHandler AddRockwellDataCommandExecuted;
        public TreeViewItemEventHandler AddBeckhoffDataCommandExecuted;
        public TreeViewItemEventHandler AddMicrosoftTeamsDataCommandExecuted;
        public TreeViewItemEventHandler AddMicrosoftSharepointDataCommandExecuted;
        public TreeViewItemEventHandler AddMicrosoftOutlookDataCommandExecuted;
        public TreeViewItemEventHandler AddMicrosoftToDoDataCommandExecuted;
        public TreeViewItemEventHandler AddSqlServerNativeDataCommandExecuted;
        public TreeViewItemEventHandler AddOracleServerDataCommandExecuted;
        public TreeViewItemEventHandler AddOdbcDataCommandExecuted;
        public TreeViewItemEventHandler AddTimeCommandExecuted;
        public TreeViewItemEventHandler AddUrlDataCommandExecuted;
        public TreeViewItemEventHandler AddNavDataCommandExecuted;
        public TreeViewItemEventHandler AddMQTTDataCommandExecuted;
        public TreeViewItemEventHandler AddOpcUADataCommandExecuted;
        public TreeViewItemEventHandler AddModbusDataCommandExecuted;
        public TreeViewItemEventHandler AddAzureIoTHubDataCommandExecuted;
        public TreeViewItemEventHandler AddAzureEventHubDataCommandExecuted;
        public TreeViewItemEventHandler AddXmlDataCommandExecuted;
        public TreeViewItemEventHandler AddMicrosoftCalendarDataCommandExecuted;
        public TreeViewItemEventHandler AddMailDataCommandExecuted;
        public TreeViewItemEventHandler AddWebpageDataCommandExecuted;
        /// <summary>
        /// Editing, enabling, deleting and folder handling for data elements come after the
        /// per-kind add handlers.
        /// </summary>
        public TreeViewItemEventHandler EditDataCommandExecuted;
        public TreeViewItemEventHandler EditDataNameCommandExecuted;
        public TreeViewItemEventHandler CreateDataflowCommandExecuted;
        public TreeViewItemEventHandler EditDataEventsCommandExecuted;
        public TreeViewItemEventHandler EnableDisableListCommandExecuted;
        public TreeViewItemEventHandler EnableDisableScriptCommandExecuted;
        public TreeViewItemEventHandler EnableDisableScreenCommandExecuted;
        public TreeViewItemEventHandler DeleteDataCommandExecuted;
        public TreeViewItemEventHandler ExpandDataFoldersCommandExecuted;
        public TreeViewItemEventHandler CollapseDataFoldersCommandExecuted;
        public TreeViewItemEventHandler AddDataFolderCommandExecuted;
        public TreeViewItemEventHandler AddVariableFolderCommandExecuted;
        public TreeViewItemEventHandler AddScriptFolderCommandExecuted;
        public TreeViewItemEventHandler DeleteScriptFolderCommandExecuted;
        public TreeViewItemEventHandler PasteDataElementCommandExecuted;
        /// <summary>
        /// The show-unused and show-references handlers form one group covering data elements,
        /// variables, resources, functions and flows.
        /// </summary>
        public TreeViewItemEventHandler ShowUnusedDataElementsCommandExecuted;
        public TreeViewItemEventHandler ShowUnusedVariablesCommandExecuted;
        public TreeViewItemEventHandler ShowUnusedResourcesCommandExecuted;
        public TreeViewItemEventHandler ShowUnusedFunctionsCommandExecuted;
        public TreeViewItemEventHandler ShowAllReferencesCommandExecuted;
        public TreeViewItemEventHandler ShowAllResourceReferencesCommandExecuted;
        public TreeViewItemEventHandler ShowAllFunctionReferencesCommandExecuted;
        public TreeViewItemEventHandler ShowAllFlowReferencesCommandExecuted;

        /// <summary>
        /// Clipboard paste handler for variable elements, kept apart from the other data handlers.
        /// </summary>
        public TreeViewItemEventHandler AddVariableElementFromClipboardCommandExecuted;

        /// <summary>
        /// Folder removal plus the copy and duplicate variants for data elements, including copying
        /// with sub-queries.
        /// </summary>
        public TreeViewItemEventHandler DeleteDataFolderCommandExecuted;
        public TreeViewItemEventHandler DuplicateDataCommandExecuted;
        public TreeViewItemEventHandler CopyDataCommandExecuted;
        public TreeViewItemEventHandler CopyDataWithSubQueriesCommandExecuted;
        public TreeViewItemEventHandler DuplicateVariableToClipboardCommandExecuted;

        /// <summary>
        /// Queries
        /// </summary>
        public TreeViewItemEventHandler AddQueryCommandExecuted;
        /// <summary>
        /// The on-top and clipboard variants sit beside the plain add handler, and the copy
        /// variants mirror those for data elements.
        /// </summary>
        public TreeViewItemEventHandler AddQueryOnTopCommandExecuted;
        public TreeViewItemEventHandler AddQueryElementFromClipboardCommandExecuted;
        public TreeViewItemEventHandler EditQueryCommandExecuted;
        public TreeViewItemEventHandler EditQueryNameCommandExecuted;
        public TreeViewItemEventHandler EditQueryEventsCommandExecuted;
        public TreeViewItemEventHandler DeleteQueryCommandExecuted;
        public TreeViewItemEventHandler DuplicateQueryCommandExecuted;
        public TreeViewItemEventHandler CopyQueryCommandExecuted;
        public TreeViewItemEventHandler CopyQueryWithSubQueriesCommandExecuted;

        /// <summary>
        /// Timers/Scripts
        /// </summary>
        public TreeViewItemEventHandler AddTimerCommandExecuted;
        /// <summary>
        /// Each timer variant has its own add handler, alongside the activation and refreshed
        /// script handlers.
        /// </summary>
        public TreeViewItemEventHandler AddEndlessTimerCommandExecuted;
        public TreeViewItemEventHandler AddOnceAfterDelayTimerCommandExecuted;
        public TreeViewItemEventHandler AddScheduledTimerCommandExecuted;
        public TreeViewItemEventHandler AddManualTimerCommandExecuted;
        public TreeViewItemEventHandler AddActivationScriptCommandExecuted;
        public TreeViewItemEventHandler AddRefreshedScriptCommandExecuted;
        public TreeViewItemEventHandler EditScriptCommandExecuted;
        public TreeViewItemEventHandler EditScriptSettingsCommandExecuted;
        public TreeViewItemEventHandler EditTimerNameCommandExecuted;
        public TreeViewItemEventHandler DeleteScriptCommandExecuted;
        public TreeViewItemEventHandler DuplicateTimerCommandExecuted;

        /// <summary>
        /// Screens
        /// </summary>
        public TreeViewItemEventHandler AddScreenCommandExecuted;
        /// <summary>
        /// Screen size, clipboard, expand/collapse, rename, delete, duplicate and reordering
        /// handlers all take the tree item delegate type.
        /// </summary>
        public TreeViewItemEventHandler EditScreenSizeCommandExecuted;
        public TreeViewItemEventHandler AddScreenElementFromClipboardCommandExecuted;
        public TreeViewItemEventHandler ExpandScreensCommandExecuted;
        public TreeViewItemEventHandler CollapseScreensCommandExecuted;
        public TreeViewItemEventHandler EditScreenNameCommandExecuted;
        public TreeViewItemEventHandler DeleteScreenCommandExecuted;
        public TreeViewItemEventHandler DuplicateScreenToClipboardCommandExecuted;
        public TreeViewItemEventHandler DuplicateScreenCommandExecuted;
        public TreeViewItemEventHandler DuplicateScreenOnlyFixedControlsCommandExecuted;
        public TreeViewItemEventHandler MoveScreenUpCommandExecuted;
        public TreeViewItemEventHandler MoveScreenDownCommandExecuted;
        public TreeViewItemEventHandler ShowAllScreenControlCommandExecuted;
        public TreeViewItemEventHandler UnlockAllScreenControlCommandExecuted;
        public TreeViewItemEventHandler ShowOrHideControlCommandExecuted;
        /// <summary>
        /// These group handlers use plain EventHandler instead of TreeViewItemEventHandler, so they
        /// carry only EventArgs and no tree item argument.
        /// </summary>
        public EventHandler ShowControlGroupCommandExecuted;
        public EventHandler HideControlGroupCommandExecuted;
        public EventHandler FrameControlOrGroupCommandExecuted;
        public TreeViewItemEventHandler GroupControlCommandExecuted;
        public TreeViewItemEventHandler LockControlCommandExecuted;
        public EventHandler LockControlGroupCommandExecuted;
        public TreeViewItemEventHandler CopyControlCommandExecuted;
        public TreeViewItemEventHandler CopyControlGroupCommandExecuted;
        public TreeViewItemEventHandler DeleteControlCommandExecuted;
        public TreeViewItemEventHandler DeleteControlGroupCommandExecuted;
        /// <summary>
        /// The component handlers take a tree item, except CreateComponentFromSelection below,
        /// which uses plain EventHandler.
        /// </summary>
        public TreeViewItemEventHandler CreateComponentCommandExecuted;
        public EventHandler CreateComponentFromSelectionCommandExecuted;
        public TreeViewItemEventHandler ResetComponentToMasterCommandExecuted;
        public TreeViewItemEventHandler DetachComponentCommandExecuted;
        public TreeViewItemEventHandler SetAsMasterComponentCommandExecuted;
        public TreeViewItemEventHandler DeleteComponentCommandExecuted;
        public TreeViewItemEventHandler ShowComponentInstancesCommandExecuted;
        public TreeViewItemEventHandler EditComponentNameCommandExecuted;
        /// <summary>
        /// Z-order handlers: front, forward, backward and back each have a separate delegate.
        /// </summary>
        public TreeViewItemEventHandler BringControlToFrontCommandExecuted;
        public TreeViewItemEventHandler BringControlForwardCommandExecuted;
        public TreeViewItemEventHandler SendControlBackwardCommandExecuted;
        public TreeViewItemEventHandler SendControlToBackCommandExecuted;

        /// <summary>
        /// Resourcen
        /// </summary>
        public TreeViewItemEventHandler OpenResourcesOverviewDialogCommandExecuted;
        /// <summary>
        /// Clipboard, local, hub, network share and URL resources each have their own add handler.
        /// </summary>
        public TreeViewItemEventHandler AddResourceElementFromClipboardCommandExecuted;
        public TreeViewItemEventHandler AddResourceCommandExecuted;
        public TreeViewItemEventHandler AddHubResourceCommandExecuted;
        public TreeViewItemEventHandler AddNetworkShareFileDirectResourceCommandExecuted;
        public TreeViewItemEventHandler AddUrlResourceCommandExecuted;
        public TreeViewItemEventHandler AddFunctionScriptCommandExecuted;
        public TreeViewItemEventHandler PasteFunctionScriptCommandExecuted;
        public TreeViewItemEventHandler ViewResourceCommandExecuted;
        public TreeViewItemEventHandler DuplicateResourceToClipboardCommandExecuted;
        public TreeViewItemEventHandler DownloadResourceCommandExecuted;
        public TreeViewItemEventHandler DeleteResourceCommandExecuted;
        public TreeViewItemEventHandler CopyFunctionScriptCommandExecuted;
        public TreeViewItemEventHandler DuplicateFunctionScriptCommandExecuted;
        public TreeViewItemEventHandler DeleteFunctionScriptCommandExecuted;
        /// <summary>
        /// Folder expand, collapse, add and delete handlers for the resource tree.
        /// </summary>
        public TreeViewItemEventHandler ExpandResourceFoldersCommandExecuted;
        public TreeViewItemEventHandler CollapseResourceFoldersCommandExecuted;
        public TreeViewItemEventHandler AddResourceFolderCommandExecuted;
        public TreeViewItemEventHandler DeleteResourceFolderCommandExecuted;

        /// <summary>
        /// Cloud storage resource handlers, with Office365 and connection reuse following after a
        /// blank line.
        /// </summary>
        public TreeViewItemEventHandler AddDropboxResourceCommandExecuted;
        public TreeViewItemEventHandler AddGoogleDriveResourceCommandExecuted;

        public TreeViewItemEventHandler AddOffice365ResourceCommandExecuted;
        public TreeViewItemEventHandler ReuseCloudResourceConnectionCommandExecuted;
        public TreeViewItemEventHandler AddObdenixIOTableCommandExecuted;
        /// <summary>
        /// The connection copy and paste handlers sit with the resource handlers although their
        /// names refer to data sources.
        /// </summary>
        public TreeViewItemEventHandler CopyDatasourceConnectionCommandExecuted;
        public TreeViewItemEventHandler PasteDatasourceConnectionCommandExecuted;
        public TreeViewItemEventHandler EditActivationScriptCommandExecuted;
        public TreeViewItemEventHandler EditControlEventScriptCommandExecuted;
        public TreeViewItemEventHandler EditControlGroupNameCommandExecuted;

        /// <summary>
        /// Description and folder-name editing handlers for explorer items.
        /// </summary>
        public TreeViewItemEventHandler EditPackageExplorerItemDescriptionCommandExecuted;
        public TreeViewItemEventHandler EditFolderNameCommandExecuted;

        /// <summary>
        /// Handler for adding a list to the hub, declared last among the delegate fields.
        /// </summary>
        public TreeViewItemEventHandler AddListToHubCommandExecuted;

        /// <summary>
        /// A field with no access modifier is private by default, as is _obdenixHubInfo below.
        /// </summary>
        ProductVersion _newProductVersion;

        /// <summary>
        /// The default theme path is built when the instance is created, before any constructor
        /// body runs, so FolderLocator.ResourcesFolder must already resolve at that point; the
        /// result is the resources folder joined with Theme_FlatBlue.xaml.
        /// </summary>
        private string _selectedTheme = Path.Combine(FolderLocator.ResourcesFolder, "Theme_FlatBlue.xaml");

        
        /// <summary>
        /// Hub information held by the view model; like _newProductVersion it has no modifier and
        /// is therefore private.
        /// </summary>
        ObdenixHubInfo _obdenixHubInfo;

        /// <summary>
        /// Read-only; SetActiveDocument is the shown way to swap the document and announce the
        /// change.
        /// </summary>
        public DocumentViewModel ActiveDocument => _activeDocument;

        /// <summary>
        /// Swaps the active document, moves the package handlers across and then notifies bindings
        /// of every dependent property.
        /// </summary>
        public void SetActiveDocument(DocumentViewModel document)
        {
            // A null argument or the already-active document returns at once, so calling this
            // twice with the same document detaches, reattaches and notifies nothing the second
            // time.
            if (document == null || document == _activeDocument) return;

            // Detaching has to happen while _activeDocument still refers to the outgoing document,
            // because the next line replaces the only reference used here to reach its package.
            DetachPackageHandlers(_activeDocument.Package);
            _activeDocument = document;
            // Handlers are attached to the incoming package only after the field is updated, so
            // the package whose handlers are attached is the one now exposed as active.
            AttachPackageHandlers(_activeDocument.Package);

            // Notification comes last, so any binding that re-reads Package or a related property
            // in response already sees the new document with its handlers attached.
            RaiseActiveDocumentChanged();
        }

        /// <summary>
        /// Announces nineteen properties one after another so that bindings refresh after the
        /// active document changes; a new property that depends on the active document must be
        /// added to this list or its bindings will keep showing the old document's value.
        /// </summary>
        private void RaiseActiveDocumentChanged()
        {
            // Package and IsUIPackage come first, followed by the folder and file paths, the title
            // and the auto-save path.
            RaisePropertyChanged(nameof(Package));
            RaisePropertyChanged(nameof(IsUIPackage));
            RaisePropertyChanged(nameof(PackageFolderPath));
            RaisePropertyChanged(nameof(ObdenixHubFilePath));
            RaisePropertyChanged(nameof(ApplicationTitle));
            RaisePropertyChanged(nameof(TempPackageFolderPath));
            RaisePropertyChanged(nameof(TempPackageResourcesFolderPath));
            RaisePropertyChanged(nameof(AutoSaveFilePath));
            // Package explorer state: items, text filter, tags filter and whether tags are
            // present.
            RaisePropertyChanged(nameof(PackageExplorerItems));
            RaisePropertyChanged(nameof(ExplorerCurrentFilter));
            RaisePropertyChanged(nameof(ExplorerCurrentTagsFilter));
            RaisePropertyChanged(nameof(PackageExplorerCurrentHasTags));
            // Screen index, change flag, credential key and runtime flag follow, then the undo and
            // redo lists.
            RaisePropertyChanged(nameof(CurrentScreenIndex));
            RaisePropertyChanged(nameof(HasChanges));
            RaisePropertyChanged(nameof(GlobalCredentialKey));
            RaisePropertyChanged(nameof(UsesWpfRuntimeComponents));
            RaisePropertyChanged(nameof(UndoActions));
            RaisePropertyChanged(nameof(RedoActions));
            // ActiveDocument is announced last, after every property that derives from it.
            RaisePropertyChanged(nameof(ActiveDocument));
        }

        /// <summary>
        /// Replacing the whole collection goes through this setter; adding or removing items inside
        /// the ObservableCollection notifies bindings through the collection itself instead.
        /// </summary>
        public ObservableCollection<ObdenixTemplate> UseCaseTemplatesList
        {
            get { return _useCaseTemplatesList; }
            set
            {
                // The setter assigns and notifies on every call, even when the same instance is
                // assigned again, since it does not compare against the current value as a
                // SetProperty call might.
                _useCaseTemplatesList = value;
                RaisePropertyChanged(nameof(UseCaseTemplatesList));
            }
        }
    }
}
