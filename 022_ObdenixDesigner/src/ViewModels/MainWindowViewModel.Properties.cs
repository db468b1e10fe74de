/*
 * Gathers the main window's command properties and the state properties that views bind to. Most
 * state properties read and write fields of whichever object `_activeDocument` currently refers
 * to, so replacing that object changes what all of them return at once. Setters whose value feeds
 * other properties raise change notifications for those as well; for example, the path setters
 * also notify `ApplicationTitle`, and `ObdenixHubInfo` also notifies both hub flags. The `Package`
 * setter moves the package event handlers from the outgoing package to the incoming one. A few
 * values are cached lazily (the OS preview check and the discovered-device list), and a few go
 * straight through `SettingsHelper` on every access.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Microsoft.Win32;

using CefSharp;

using Obdenix.ExtensionKit;
using Obdenix.Common.Core;
using Obdenix.Common.Core.Versioning;


using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.Designer.ViewModels;

internal partial class MainWindowViewModel : ViewModelBase {

    /// <summary>
    /// Get-only auto-properties like this one can be assigned only in a constructor or initializer,
    /// so every command here without a setter is fixed once the view model is built.
    /// </summary>
    public ICommand EditGlobalEventSwipedDownCommand { get; }

    public ICommand EditGlobalEventSwipedLeftCommand { get; }

    public ICommand EditGlobalEventSwipedRightCommand { get; }

    public ICommand EditGlobalEventKeyPressedCommand { get; }

    public ICommand EditGlobalEventKeyInputCommand { get; }

    public ICommand EditGlobalEventScreenClickedCommand { get; }
    public ICommand EditGlobalEventScriptErrorCommand { get; }
    public ICommand EditGlobalEventDataSourceUpdateFailedCommand { get; }

    public ICommand EditGlobalEventSipCallIncomingCommand { get; }

    public ICommand EditGlobalEventSipCallStartedCommand { get; }

    public ICommand EditGlobalEventSipCallEndedCommand { get; }
    public ICommand EditGlobalEventSipCallDtmfSignalReceivedCommand { get; }

    public ICommand AddHubflowCommand { get; }

    public ICommand AddHubflowFromClipboardCommand { get; }

    public ICommand DeleteHubflowCommand { get; }

    public ICommand DuplicateHubflowCommand { get; }

    public ICommand DuplicateHubflowToClipboardCommand { get; }

    public ICommand ShowUnusedHubflowsCommand { get; }

    public ICommand AddDatasourceCommand { get; }

    public ICommand AddScriptCommand { get; }

    public ICommand AddSingleVariableDataCommand { get; }

    public ICommand AddListVariableDataCommand { get; }

    public ICommand AddCSVDataCommand { get; }

    public ICommand AddObdenixDataCommand { get; }

    public ICommand AddObdenixHUBDataCommand { get; }

    public ICommand AddBacNetDataCommand { get; }

    public ICommand AddObdenixHUBFilesCommand { get; }

    public ICommand AddMitsubishiDataCommand { get; }

    public ICommand AddEdgeDataCommand { get; }

    public ICommand AddCustomListDataCommand { get; }

    public ICommand AddFeedDataCommand { get; }

    public ICommand AddNetworkFilesDataCommand { get; }

    public ICommand AddJSonDataCommand { get; }

    public ICommand AddExcelDataCommand { get; }

    public ICommand AddGoogleSpreadsheetDataCommand { get; }

    public ICommand AddGoogleSpreadsheet2DataCommand { get; }

    public ICommand AddSharepointListDataCommand { get; }

    public ICommand AddAzureSqlDataCommand { get; }

    public ICommand AddLuaScriptDataCommand { get; }

    public ICommand AddOdataDataCommand { get; }

    public ICommand AddSapDataCommand { get; }

    public ICommand AddS7DataCommand { get; }

    public ICommand AddRockwellDataCommand { get; }

    public ICommand AddBeckhoffDataCommand { get; }

    public ICommand AddMicrosoftTeamsDataCommand { get; }

    public ICommand AddMicrosoftSharepointDataCommand { get; }

    public ICommand AddMicrosoftOutlookDataCommand { get; }

    public ICommand AddMicrosoftToDoDataCommand { get; }

    public ICommand AddSqlServerNativeDataCommand { get; }

    public ICommand AddOracleServerDataCommand { get; }
    public ICommand AddOdbcDataCommand { get; }

    public ICommand AddTimeCommand { get; }

    public ICommand AddUrlDataCommand { get; }

    public ICommand AddNavDataCommand { get; }

    public ICommand AddMQTTDataCommand { get; }

    public ICommand AddOpcUADataCommand { get; }

    public ICommand AddModbusDataCommand { get; }

    public ICommand AddAzureIoTHubDataCommand { get; }

    public ICommand AddAzureEventHubDataCommand { get; }

    public ICommand AddXmlDataCommand { get; }

    public ICommand AddMicrosoftCalendarDataCommand { get; }

    public ICommand AddMailDataCommand { get; }

    public ICommand AddWebpageDataCommand { get; }

    /// <summary>
    /// Unlike the other commands, this one has a private setter, so code inside the class can
    /// replace it after construction.
    /// </summary>
    public ICommand AddObdenixIODataCommand { get; private set; }

    public ICommand EditDataCommand { get; }

    public ICommand EditDataNameCommand { get; }

    public ICommand CreateDataflowCommand { get; }

    public ICommand EditDataEventsCommand { get; }

    public ICommand EnableDisableListCommand { get; }

    public ICommand EnableDisableScriptCommand { get; }

    public ICommand EnableDisableScreenCommand { get; }

    public ICommand DeleteDataCommand { get; }

    public ICommand ExpandDataFoldersCommand { get; }

    public ICommand CollapseDataFoldersCommand { get; }

    public ICommand AddDataFolderCommand { get; }

    public ICommand AddVariableFolderCommand { get; }

    public ICommand AddScriptFolderCommand { get; }

    public ICommand DeleteScriptFolderCommand { get; }

    public ICommand PasteDataElementCommand { get; }

    public ICommand ShowUnusedDataElementsCommand { get; }

    public ICommand ShowUnusedVariablesCommand { get; }

    public ICommand ShowUnusedResourcesCommand { get; }

    public ICommand ShowUnusedFunctionsCommand { get; }

    public ICommand ShowAllReferencesCommand { get; }

    public ICommand ShowAllResourceReferencesCommand { get; }

    public ICommand ShowAllFunctionReferencesCommand { get; }

    public ICommand ShowAllFlowReferencesCommand { get; }

    public ICommand AddVariableElementFromClipboardCommand { get; }

    public ICommand DeleteDataFolderCommand { get; }

    public ICommand DuplicateDataCommand { get; }

    public ICommand CopyDataCommand { get; }

    public ICommand CopyDataWithSubQueriesCommand { get; }

    public ICommand DuplicateVariableToClipboardCommand { get; }

    public ICommand AddQueryCommand { get; }

    public ICommand AddQueryOnTopCommand { get; }

    public ICommand AddQueryElementFromClipboardCommand { get; }

    public ICommand EditQueryCommand { get; }

    public ICommand EditQueryNameCommand { get; }

    public ICommand EditQueryEventsCommand { get; }

    public ICommand DeleteQueryCommand { get; }

    public ICommand DuplicateQueryCommand { get; }

    public ICommand CopyQueryCommand { get; }

    public ICommand CopyQueryWithSubQueriesCommand { get; }

    public ICommand AddTimerCommand { get; }

    public ICommand AddEndlessTimerCommand { get; }

    public ICommand AddOnceAfterDelayTimerCommand { get; }

    public ICommand AddScheduledTimerCommand { get; }

    public ICommand AddManualTimerCommand { get; }

    public ICommand AddActivationScriptCommand { get; }

    public ICommand AddRefreshedScriptCommand { get; }

    public ICommand EditScriptCommand { get; }

    public ICommand EditScriptSettingsCommand { get; }

    public ICommand EditTimerNameCommand { get; }

    public ICommand DeleteScriptCommand { get; }

    public ICommand DuplicateTimerCommand { get; }

    public ICommand AddScreenCommand { get; }

    public ICommand EditScreenNameCommand { get; }

    public ICommand DeleteScreenCommand { get; }

    public ICommand EditScreenSizeCommand { get; }

    public ICommand AddScreenElementFromClipboardCommand { get; }

    public ICommand ExpandScreensCommand { get; }

    public ICommand CollapseScreensCommand { get; }

    public ICommand DuplicateScreenToClipboardCommand { get; }

    public ICommand DuplicateScreenCommand { get; }

    public ICommand DuplicateScreenOnlyFixedControlsCommand { get; }
    public ICommand MoveScreenUpCommand { get; }
    public ICommand MoveScreenDownCommand { get; }

    public ICommand ShowAllScreenControlCommand { get; }

    public ICommand UnlockAllScreenControlCommand { get; }

    public ICommand ShowOrHideControlCommand { get; }

    public ICommand ShowControlGroupCommand { get; }

    public ICommand HideControlGroupCommand { get; }

    public ICommand FrameControlOrGroupCommand { get; }

    public ICommand GroupControlCommand { get; }

    public ICommand LockControlCommand { get; }

    public ICommand LockControlGroupCommand { get; }

    public ICommand CopyControlCommand { get; }

    public ICommand CopyControlGroupCommand { get; }

    public ICommand DeleteControlCommand { get; }

    public ICommand DeleteControlGroupCommand { get; }

    public ICommand CreateComponentCommand { get; }

    public ICommand CreateComponentFromSelectionCommand { get; }

    public ICommand ResetComponentToMasterCommand { get; }

    public ICommand DetachComponentCommand { get; }

    public ICommand SetAsMasterComponentCommand { get; }

    public ICommand DeleteComponentCommand { get; }

    public ICommand ShowComponentInstancesCommand { get; }

    public ICommand EditComponentNameCommand { get; }

    public ICommand BringControlToFrontCommand { get; }

    public ICommand BringControlForwardCommand { get; }

    public ICommand SendControlBackwardCommand { get; }

    public ICommand SendControlToBackCommand { get; }

    public ICommand OpenResourcesOverviewDialogCommand { get; }

    public ICommand AddResourceElementFromClipboardCommand { get; }

    public ICommand AddResourceCommand { get; }

    public ICommand AddHubResourceCommand { get; }

    public ICommand AddNetworkShareFileDirectResourceCommand { get; }

    public ICommand AddUrlResourceCommand { get; }

    public ICommand AddFunctionScriptCommand { get; }

    public ICommand PasteFunctionScriptCommand { get; }

    public ICommand ViewResourceCommand { get; }

    public ICommand DuplicateResourceToClipboardCommand { get; }

    public ICommand DownloadResourceCommand { get; }

    public ICommand DeleteResourceCommand { get; }

    public ICommand CopyFunctionScriptCommand { get; }

    public ICommand DuplicateFunctionScriptCommand { get; }

    public ICommand DeleteFunctionScriptCommand { get; }

    public ICommand ExpandResourceFoldersCommand { get; }

    public ICommand CollapseResourceFoldersCommand { get; }

    public ICommand AddResourceFolderCommand { get; }

    public ICommand DeleteResourceFolderCommand { get; }

    public ICommand AddDropboxResourceCommand { get; }

    public ICommand AddGoogleDriveResourceCommand { get; }

    public ICommand AddOffice365ResourceCommand { get; }

    public ICommand ReuseCloudResourceConnectionCommand { get; }

    public ICommand AddObdenixIOTableCommand { get; }

    public ICommand OpenConditionalFormattingCommand { get; }

    public ICommand CopyStyleCommand { get; }

    public ICommand PasteStyleCommand { get; }

    public ICommand ConvertControlCommand { get; }

    public ICommand SaveAsDefaultStyleCommand { get; }

    public ICommand CopyConditionalFormattingCommand { get; }

    public ICommand PasteConditionalFormattingCommand { get; }

    public ICommand CopyTileTemplateCommand { get; }

    public ICommand PasteTileTemplateCommand { get; }

    public ICommand ShowConnectionManagerCommand { get; }

    public ICommand CopyDatasourceConnectionCommand { get; }

    public ICommand PasteDatasourceConnectionCommand { get; }

    public ICommand EditObdenixHubInfoCommand { get; }

    public ICommand EditProxySettingsCommand { get; }

    public ICommand EditActivationScriptCommand { get; }

    public ICommand EditControlEventScriptCommand { get; }

    public ICommand EditControlGroupNameCommand { get; }

    public ICommand OpenQuickSearchCommand { get; }

    public ICommand EditPackageExplorerItemDescriptionCommand { get; }

    public ICommand EditFolderNameCommand { get; }

    public ICommand AddListToHubCommand { get; }

    /// <summary>
    /// Forwards to the active document, so the stream returned depends on which document is active;
    /// the setter is limited to this assembly.
    /// </summary>
    public FileStream AutoSaveFilePathOpenStateStream {
        get => _activeDocument.AutoSaveFilePathOpenStateStream;
        internal set => _activeDocument.AutoSaveFilePathOpenStateStream = value;
    }

    /// <summary>
    /// Only this class can assign the shared instance; other code reads it through this static
    /// property.
    /// </summary>
    internal static MainWindowViewModel Current {
        get;
        private set;
    }

    /// <summary>
    /// Plain auto-property with no change notification, so bindings are not told when it is
    /// reassigned.
    /// </summary>
    public CultureInfo SelectedLanguage {
        get;
        set;
    }

    /// <summary>
    /// `SetProperty` stores the value in `_selectedTheme` and handles the change notification for
    /// this property.
    /// </summary>
    public string SelectedTheme {
        get => _selectedTheme;
        set => SetProperty(value, ref _selectedTheme);
    }

    /// <summary>
    /// Walks the explorer tree to the Scripts root node, takes that node's third child, and returns
    /// the child's own children. The result is null if the tree, the root node or its children are
    /// null, or if the third child is not a `TreeViewNodeItem`. It assumes the Scripts root exists
    /// and has at least three children, because plain indexing past the end still throws.
    /// </summary>
    public ObservableCollection<object> ScriptsPackageExplorerItems =>
        (PackageExplorerItems?[(int)TreeViewRootNode.Scripts]?.Children?[2] as TreeViewNodeItem)?.Children;

    /// <summary>
    /// True only when hub info exists, `HubUrl` is non-empty and `UserGroupKey` is not blank. A
    /// `HubUrl` of only spaces counts as present, while a `UserGroupKey` of only spaces does not.
    /// </summary>
    public bool IsHubConnected {
        get {
            if (ObdenixHubInfo == null)
                return false;
            
            if (!string.IsNullOrEmpty(ObdenixHubInfo.HubUrl) && !string.IsNullOrWhiteSpace(ObdenixHubInfo.UserGroupKey))
                return true;
            
            return false;
        }
    }

    /// <summary>
    /// The `ObdenixHubInfo` setter also raises this notification, so bindings re-read the state
    /// whenever the hub info object is replaced.
    /// </summary>
    public EditObdenixHubInfoDialogViewModel.ConnectionActiveState IsHubConnectionActive {
        get => _isHubConnectionActive;
        set => SetProperty(value, ref _isHubConnectionActive);
    }

    /// <summary>
    /// The OS check runs only on the first read, and the result is cached in `_isPreviewAvailable`
    /// and `_isOsVersionChecked`. Both the major version must be at least 10 and the build number
    /// must be at least 15063. For example, version 10.0.19045 gives true, and 6.3.9600 gives
    /// false.
    /// </summary>
    public bool IsPreviewAvailable {
        get {
            if (!_isOsVersionChecked) {
                var windowsOsVersion = System.Environment.OSVersion;
                if (windowsOsVersion.Version.Major >= 10 && windowsOsVersion.Version.Build >= 15063) {
                    _isPreviewAvailable = true;
                }

                _isOsVersionChecked = true;
            }
            return _isPreviewAvailable;
        }
    }

    /// <summary>
    /// Not cached: each get reads the saved setting again, and each set saves the value first and
    /// then raises the notification, so bindings re-read the stored value.
    /// </summary>
    public SnappingOptions SelectedSnappingOption {
        get => SettingsHelper.ReadSelectedSnappingOption();
        set {
            SettingsHelper.SaveSelectedSnappingOption(value);
            RaisePropertyChanged("SelectedSnappingOption");
        }
    }

    /// <summary>
    /// Also notifies `ApplicationTitle`, because a non-empty hub path takes priority when the title
    /// is built.
    /// </summary>
    public string ObdenixHubFilePath {
        get => _activeDocument.ObdenixHubFilePath;
        set {
            _activeDocument.ObdenixHubFilePath = value;
            RaisePropertyChanged(nameof(ObdenixHubFilePath));
            RaisePropertyChanged(nameof(ApplicationTitle));
        }
    }

    /// <summary>
    /// A value inside the system temp folder that ends in ".tmp" (compared case-insensitively) is
    /// stored as an empty string instead. For example, `&lt;temp&gt;\pkg123.tmp` becomes "", and
    /// the title then falls back to the plain designer name. Null and all other paths are stored
    /// unchanged, and both this property and the title are always notified.
    /// </summary>
    public string PackageFolderPath {
        get => _activeDocument.PackageFolderPath;
        set {
            if (value != null && value.StartsWith(System.IO.Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase) &&
                value.EndsWith(".tmp", StringComparison.InvariantCultureIgnoreCase)) {
                _activeDocument.PackageFolderPath = string.Empty;
            } else {
                _activeDocument.PackageFolderPath = value;
            }

            RaisePropertyChanged(nameof(PackageFolderPath));
            RaisePropertyChanged(nameof(ApplicationTitle));
        }
    }

    /// <summary>
    /// Forwarded to the active document with no change notification; only this class can set it.
    /// </summary>
    public string TempPackageFolderPath {
        get => _activeDocument.TempPackageFolderPath;
        private set => _activeDocument.TempPackageFolderPath = value;
    }

    /// <summary>
    /// Forwarded to the active document without any change notification.
    /// </summary>
    public string AutoSaveFilePath {
        get => _activeDocument.AutoSaveFilePath;
        set => _activeDocument.AutoSaveFilePath = value;
    }

    public string TempPackageResourcesFolderPath {
        get => _activeDocument.TempPackageResourcesFolderPath;
        private set => _activeDocument.TempPackageResourcesFolderPath = value;
    }

    /// <summary>
    /// Passing `ref _activeDocument.Package` requires `Package` to be a field of the document
    /// object. Handlers are detached from the outgoing package before the swap and attached to the
    /// incoming one after it, so only the current package's events reach this view model. Assigning
    /// the same package again still leaves exactly one subscription, because the detach runs first.
    /// The two package-type flags are then re-notified, since both depend on `Package.Type`.
    /// </summary>
    public PackageInfo Package {
        get => _activeDocument.Package;
        set {
            DetachPackageHandlers(_activeDocument.Package);
            SetProperty(value, ref _activeDocument.Package);
            AttachPackageHandlers(_activeDocument.Package);

            RaisePropertyChanged("IsUIPackage");
            RaisePropertyChanged("IsFlowPackage");
        }
    }

    /// <summary>
    /// Does nothing for null. Otherwise it subscribes to the package's property changes and to its
    /// `Connections` collection, so it assumes `Connections` is not null.
    /// </summary>
    private void AttachPackageHandlers(PackageInfo package) {
        if (package == null) return;
        package.PropertyChanged += OnPackagePropertyChanged;
        package.Connections.CollectionChanged += OnConnectionCollectionChanged;
    }

    /// <summary>
    /// Mirrors `AttachPackageHandlers`, removing the same two handlers; a null package is skipped.
    /// </summary>
    private void DetachPackageHandlers(PackageInfo package) {
        if (package == null) return;
        package.PropertyChanged -= OnPackagePropertyChanged;
        package.Connections.CollectionChanged -= OnConnectionCollectionChanged;
    }

    /// <summary>
    /// False when no package is loaded, and the same holds for `IsFlowPackage` below.
    /// </summary>
    public bool IsUIPackage => _activeDocument.Package?.Type == PackageInfoTypes.UI;

    public bool IsFlowPackage => _activeDocument.Package?.Type == PackageInfoTypes.Data;

    /// <summary>
    /// On first read the list is loaded from user data and cached. The setter saves each non-null
    /// value right away, while assigning null clears the cache so the next read loads from user
    /// data again.
    /// </summary>
    public IoTDevicePingCollection LastDiscoveredDevices {
        get => _lastDiscoveredDevices ?? (_lastDiscoveredDevices = IoTDevicePingCollection.CreateFromUserData());
        set {
            _lastDiscoveredDevices = value;
            _lastDiscoveredDevices?.Save();
        }
    }

    /// <summary>
    /// `SetProperty` writes straight into the active document's field by reference and raises this
    /// property's change notification.
    /// </summary>
    public ObservableCollection<TreeViewNodeItem> PackageExplorerItems {
        get => _activeDocument.PackageExplorerItems;
        set => SetProperty(value, ref _activeDocument.PackageExplorerItems);
    }

    /// <summary>
    /// The string equality check skips a refilter when the same text is assigned again. Otherwise
    /// the new text is stored, the notification is raised, and `OnExplorerFilterChanged(true)`
    /// reapplies the explorer filter.
    /// </summary>
    public string ExplorerCurrentFilter {
        get => _activeDocument.ExplorerCurrentFilter;
        set {
            if (_activeDocument.ExplorerCurrentFilter == value) return;
            _activeDocument.ExplorerCurrentFilter = value;
            RaisePropertyChanged("ExplorerCurrentFilter");
            OnExplorerFilterChanged(true);
        }
    }

    /// <summary>
    /// `List` equality compares references, not contents. A new list with the same tags still
    /// triggers a refilter, but changing the current list in place and assigning it back returns
    /// early without refiltering.
    /// </summary>
    public List<string> ExplorerCurrentTagsFilter {
        get => _activeDocument.ExplorerCurrentTagsFilter;
        set {
            if (_activeDocument.ExplorerCurrentTagsFilter == value) return;
            _activeDocument.ExplorerCurrentTagsFilter = value;
            RaisePropertyChanged(nameof(ExplorerCurrentTagsFilter));
            OnExplorerFilterChanged(true);
        }
    }

    public bool PackageExplorerCurrentHasTags {
        get => _activeDocument.PackageExplorerCurrentHasTags;
        set => SetProperty(value, ref _activeDocument.PackageExplorerCurrentHasTags);
    }

    /// <summary>
    /// Forwarded to the active document without a change notification, so bindings are not told
    /// about index changes made here.
    /// </summary>
    public int CurrentScreenIndex {
        get => _activeDocument.CurrentScreenIndex;
        set => _activeDocument.CurrentScreenIndex = value;
    }

    /// <summary>
    /// A hub path wins: the title is its last '/'-separated segment, so "a/b/Plant" gives "Plant".
    /// Otherwise a package folder gives the designer name, " - ", and the last '\'-separated
    /// segment, so "C:\Packages\Line1" gives "&lt;designer name&gt; - Line1". Any exception, and
    /// the case where both paths are empty, yields the plain designer name.
    /// </summary>
    public string ApplicationTitle {
        get {
            try {
                if (!ObdenixHubFilePath.IsNullOrEmpty()) {
                    return ObdenixHubFilePath.Split('/').Last();
                }

                if (!PackageFolderPath.IsNullOrEmpty() && PackageFolderPath.Split('\\').Length > 0) {
                    return $"{ResourcesHelper.GetValue("_General_ObdenixDesigner")} - {PackageFolderPath.Split('\\').Last()}";
                }
            } catch {
                // if it does not work, fall back to the default title.
            }

            return ResourcesHelper.GetValue("_General_ObdenixDesigner");
        }
    }

    /// <summary>
    /// Uses the active document's undo block when it has one, and otherwise falls back to the main
    /// window's undo block; `RedoActions` below follows the same rule.
    /// </summary>
    public IEnumerable<UndoAction> UndoActions =>
        _activeDocument.UndoBlock?.UndoActions ?? MainWindow.Current.UndoBlock.UndoActions;

    public IEnumerable<UndoAction> RedoActions =>
        _activeDocument.UndoBlock?.RedoActions ?? MainWindow.Current.UndoBlock.RedoActions;

    /// <summary>
    /// Plain auto-property with no change notification.
    /// </summary>
    public bool SelectTemplateDialogRunAtStartupOption {
        get;
        set;
    }

    /// <summary>
    /// Raises its notification on every assignment, even when the value has not changed.
    /// </summary>
    public ProductVersion NewProductVersion {
        get => _newProductVersion;
        set {
            _newProductVersion = value;
            RaisePropertyChanged("NewProductVersion");
        }
    }

    /// <summary>
    /// Raises notifications for `IsHubConnected` and `IsHubConnectionActive` as well, since views
    /// bound to those need refreshing when the hub info object changes.
    /// </summary>
    public ObdenixHubInfo ObdenixHubInfo {
        get => _obdenixHubInfo;
        set { 
            _obdenixHubInfo = value;
            RaisePropertyChanged(nameof(ObdenixHubInfo));
            RaisePropertyChanged(nameof(IsHubConnected));
            RaisePropertyChanged(nameof(IsHubConnectionActive));
        }
    }

    /// <summary>
    /// False when no package is loaded; otherwise it mirrors the package's own `HasChanges` flag.
    /// </summary>
    public bool HasChanges {
        get {
            if (Package == null) return false;
            if (Package.HasChanges) return true;
            return false;
        }
    }
    
    /// <summary>
    /// Reads the saved setting on every access, with no caching and no change notification.
    /// </summary>
    public bool EnableRuntimeDebugMode => SettingsHelper.ReadEnableRuntimeDebugMode();

    /// <summary>
    /// Forwarded to the active document; only this class can set it, and no notification is raised.
    /// </summary>
    public bool UsesWpfRuntimeComponents {
        get => _activeDocument.UsesWpfRuntimeComponents;
        private set => _activeDocument.UsesWpfRuntimeComponents = value;
    }

    /// <summary>
    /// Reads and writes the field on whatever object `_activeDocument` refers to, so switching the
    /// active document changes the key returned.
    /// </summary>
    public byte[] GlobalCredentialKey {
        get => _activeDocument.GlobalCredentialKey;
        set => _activeDocument.GlobalCredentialKey = value;
    }

    /// <summary>
    /// Forwarded to the active document in the same way, with no change notification.
    /// </summary>
    public string OldCertificatePassword {
        get => _activeDocument.OldCertificatePassword;
        set => _activeDocument.OldCertificatePassword = value;
    }
}
