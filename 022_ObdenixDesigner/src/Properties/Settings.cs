using System.Configuration;

namespace Obdenix.Designer.Properties
{
    /// <summary>
    /// The Designer's user settings, kept in the per-user configuration file that
    /// <see cref="ApplicationSettingsBase"/> reads and writes. A window size or position of -1
    /// means "not stored yet".
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AIConsentDontAskAgain
        {
            get => (bool)this[nameof(AIConsentDontAskAgain)];
            set => this[nameof(AIConsentDontAskAgain)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowAi
        {
            get => (bool)this[nameof(AllowAi)];
            set => this[nameof(AllowAi)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AllowEmptyPasswordUsers
        {
            get => (bool)this[nameof(AllowEmptyPasswordUsers)];
            set => this[nameof(AllowEmptyPasswordUsers)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoSaveDebug
        {
            get => (bool)this[nameof(AutoSaveDebug)];
            set => this[nameof(AutoSaveDebug)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BackgroundToggle
        {
            get => (bool)this[nameof(BackgroundToggle)];
            set => this[nameof(BackgroundToggle)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CreateWithAISectionCollapsed
        {
            get => (bool)this[nameof(CreateWithAISectionCollapsed)];
            set => this[nameof(CreateWithAISectionCollapsed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisableInternet
        {
            get => (bool)this[nameof(DisableInternet)];
            set => this[nameof(DisableInternet)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableRuntimeDebugMode
        {
            get => (bool)this[nameof(EnableRuntimeDebugMode)];
            set => this[nameof(EnableRuntimeDebugMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ErrorFeedbackFlag
        {
            get => (bool)this[nameof(ErrorFeedbackFlag)];
            set => this[nameof(ErrorFeedbackFlag)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ErrorFeedbackFlagInitialized
        {
            get => (bool)this[nameof(ErrorFeedbackFlagInitialized)];
            set => this[nameof(ErrorFeedbackFlagInitialized)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ExplorerGridColumnValue
        {
            get => (string)this[nameof(ExplorerGridColumnValue)];
            set => this[nameof(ExplorerGridColumnValue)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FileDialogPath
        {
            get => (string)this[nameof(FileDialogPath)];
            set => this[nameof(FileDialogPath)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FullyDeny40404
        {
            get => (bool)this[nameof(FullyDeny40404)];
            set => this[nameof(FullyDeny40404)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IconDialogColors
        {
            get => (string)this[nameof(IconDialogColors)];
            set => this[nameof(IconDialogColors)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDiscoveredDevices
        {
            get => (string)this[nameof(LastDiscoveredDevices)];
            set => this[nameof(LastDiscoveredDevices)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastLogTempPath
        {
            get => (string)this[nameof(LastLogTempPath)];
            set => this[nameof(LastLogTempPath)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSelectedDevice
        {
            get => (string)this[nameof(LastSelectedDevice)];
            set => this[nameof(LastSelectedDevice)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MinSupportedScreenHeight
        {
            get => (double)this[nameof(MinSupportedScreenHeight)];
            set => this[nameof(MinSupportedScreenHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ObdenixDevices
        {
            get => (string)this[nameof(ObdenixDevices)];
            set => this[nameof(ObdenixDevices)] = value;
        }

        /// <summary>
        /// The recent-file list as the XML of <see cref="Core.RecentFileList"/>.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentFileList
        {
            get => (string)this[nameof(RecentFileList)];
            set => this[nameof(RecentFileList)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ObdenixEdgeDevices
        {
            get => (string)this[nameof(ObdenixEdgeDevices)];
            set => this[nameof(ObdenixEdgeDevices)] = value;
        }

        [UserScopedSetting]
        public System.Collections.Specialized.StringCollection PackageExplorerItemsExpandCollapse
        {
            get => (System.Collections.Specialized.StringCollection)this[nameof(PackageExplorerItemsExpandCollapse)];
            set => this[nameof(PackageExplorerItemsExpandCollapse)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PreferCloudConnection
        {
            get => (bool)this[nameof(PreferCloudConnection)];
            set => this[nameof(PreferCloudConnection)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public int PreviewDataCount
        {
            get => (int)this[nameof(PreviewDataCount)];
            set => this[nameof(PreviewDataCount)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProductVersionForRemovedSettingTabDot
        {
            get => (string)this[nameof(ProductVersionForRemovedSettingTabDot)];
            set => this[nameof(ProductVersionForRemovedSettingTabDot)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PropertiesGridColumnValue
        {
            get => (string)this[nameof(PropertiesGridColumnValue)];
            set => this[nameof(PropertiesGridColumnValue)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyAuthorization
        {
            get => (string)this[nameof(ProxyAuthorization)];
            set => this[nameof(ProxyAuthorization)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentColors
        {
            get => (string)this[nameof(RecentColors)];
            set => this[nameof(RecentColors)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentCreatedDatasources
        {
            get => (string)this[nameof(RecentCreatedDatasources)];
            set => this[nameof(RecentCreatedDatasources)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedBlocks
        {
            get => (string)this[nameof(SavedBlocks)];
            set => this[nameof(SavedBlocks)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ScriptEditorOpenTabs
        {
            get => (string)this[nameof(ScriptEditorOpenTabs)];
            set => this[nameof(ScriptEditorOpenTabs)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double ScriptWindowHeight
        {
            get => (double)this[nameof(ScriptWindowHeight)];
            set => this[nameof(ScriptWindowHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double ScriptWindowLeft
        {
            get => (double)this[nameof(ScriptWindowLeft)];
            set => this[nameof(ScriptWindowLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double ScriptWindowTop
        {
            get => (double)this[nameof(ScriptWindowTop)];
            set => this[nameof(ScriptWindowTop)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double ScriptWindowWidth
        {
            get => (double)this[nameof(ScriptWindowWidth)];
            set => this[nameof(ScriptWindowWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SelectTemplateDialogRunAtStartup
        {
            get => (bool)this[nameof(SelectTemplateDialogRunAtStartup)];
            set => this[nameof(SelectTemplateDialogRunAtStartup)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public string SelectedLanguage
        {
            get => (string)this[nameof(SelectedLanguage)];
            set => this[nameof(SelectedLanguage)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public Obdenix.Designer.Core.SnappingOptions SelectedSnappingOptions
        {
            get => (Obdenix.Designer.Core.SnappingOptions)this[nameof(SelectedSnappingOptions)];
            set => this[nameof(SelectedSnappingOptions)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public Obdenix.Designer.Core.SnappingOptions SelectedSnappingOptionsForTemplate
        {
            get => (Obdenix.Designer.Core.SnappingOptions)this[nameof(SelectedSnappingOptionsForTemplate)];
            set => this[nameof(SelectedSnappingOptionsForTemplate)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SelectedTheme
        {
            get => (string)this[nameof(SelectedTheme)];
            set => this[nameof(SelectedTheme)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDebugFunctions
        {
            get => (bool)this[nameof(ShowDebugFunctions)];
            set => this[nameof(ShowDebugFunctions)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowEdgeNewProductBar
        {
            get => (bool)this[nameof(ShowEdgeNewProductBar)];
            set => this[nameof(ShowEdgeNewProductBar)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowVideosSectionOnStartup
        {
            get => (bool)this[nameof(ShowVideosSectionOnStartup)];
            set => this[nameof(ShowVideosSectionOnStartup)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StartWithBlockMode
        {
            get => (bool)this[nameof(StartWithBlockMode)];
            set => this[nameof(StartWithBlockMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("en-US,zh-CN")]
        public string Supported_Languages
        {
            get => (string)this[nameof(Supported_Languages)];
            set => this[nameof(Supported_Languages)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double SyntaxEditorLuaScriptBoxWidth
        {
            get => (double)this[nameof(SyntaxEditorLuaScriptBoxWidth)];
            set => this[nameof(SyntaxEditorLuaScriptBoxWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double SyntaxEditorScriptBoxWidth
        {
            get => (double)this[nameof(SyntaxEditorScriptBoxWidth)];
            set => this[nameof(SyntaxEditorScriptBoxWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double SyntaxEditorZoomLevel
        {
            get => (double)this[nameof(SyntaxEditorZoomLevel)];
            set => this[nameof(SyntaxEditorZoomLevel)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TouchpadOptimzed
        {
            get => (bool)this[nameof(TouchpadOptimzed)];
            set => this[nameof(TouchpadOptimzed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseDeviceHostNames
        {
            get => (bool)this[nameof(UseDeviceHostNames)];
            set => this[nameof(UseDeviceHostNames)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseProxyAuthorization
        {
            get => (bool)this[nameof(UseProxyAuthorization)];
            set => this[nameof(UseProxyAuthorization)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserDefinedEncryptionKey
        {
            get => (string)this[nameof(UserDefinedEncryptionKey)];
            set => this[nameof(UserDefinedEncryptionKey)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowHeight
        {
            get => (double)this[nameof(WindowHeight)];
            set => this[nameof(WindowHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowLeft
        {
            get => (double)this[nameof(WindowLeft)];
            set => this[nameof(WindowLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowTop
        {
            get => (double)this[nameof(WindowTop)];
            set => this[nameof(WindowTop)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowWidth
        {
            get => (double)this[nameof(WindowWidth)];
            set => this[nameof(WindowWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double WorkspaceZoomLevel
        {
            get => (double)this[nameof(WorkspaceZoomLevel)];
            set => this[nameof(WorkspaceZoomLevel)] = value;
        }
    }
}
