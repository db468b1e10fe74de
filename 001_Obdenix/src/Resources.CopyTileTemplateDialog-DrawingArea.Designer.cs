namespace Obdenix {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string CopyTileTemplateDialog_Tiles {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_Tiles", resourceCulture);
            }
        }
        
        public static string CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_ {
            get {
                return ResourceManager.GetString("CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_", resourceCulture);
            }
        }
        
        public static string CreateComponentDialog_Color {
            get {
                return ResourceManager.GetString("CreateComponentDialog_Color", resourceCulture);
            }
        }
        
        public static string CreateComponentDialog_Name {
            get {
                return ResourceManager.GetString("CreateComponentDialog_Name", resourceCulture);
            }
        }
        
        public static string CreateComponentDialog_NameExists {
            get {
                return ResourceManager.GetString("CreateComponentDialog_NameExists", resourceCulture);
            }
        }
        
        public static string CreateComponentDialog_NameRequired {
            get {
                return ResourceManager.GetString("CreateComponentDialog_NameRequired", resourceCulture);
            }
        }
        
        public static string CreateComponentDialog_Title {
            get {
                return ResourceManager.GetString("CreateComponentDialog_Title", resourceCulture);
            }
        }
        
        public static string CreateDateBlock_CreateSpecificDateAndTime {
            get {
                return ResourceManager.GetString("CreateDateBlock_CreateSpecificDateAndTime", resourceCulture);
            }
        }
        
        public static string CreateDeviceGroupDialog_CreateNewGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_CreateNewGroup", resourceCulture);
            }
        }
        
        public static string CreateDeviceGroupDialog_GroupName {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_GroupName", resourceCulture);
            }
        }
        
        public static string CreateDeviceGroupDialog_RenameGroup {
            get {
                return ResourceManager.GetString("CreateDeviceGroupDialog_RenameGroup", resourceCulture);
            }
        }
        
        public static string CreateWithAI_CancelCreate {
            get {
                return ResourceManager.GetString("CreateWithAI_CancelCreate", resourceCulture);
            }
        }
        
        public static string CreateWithAI_ConfirmCreate {
            get {
                return ResourceManager.GetString("CreateWithAI_ConfirmCreate", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ClickScreenshot {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ClickScreenshot", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ConfirmGenerate {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ConfirmGenerate", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_CopyPrompt {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_CopyPrompt", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ExampleLabel {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ExampleLabel", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ExampleOutcome {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ExampleOutcome", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Generate {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Generate", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Generating {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Generating", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_GiveExample {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_GiveExample", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Height {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Height", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_OpenProject {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_OpenProject", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_PromptLabel {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_PromptLabel", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_PromptRequired {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_PromptRequired", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_PromptWatermark {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_PromptWatermark", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ShowExamples {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ShowExamples", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_ShowNext {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_ShowNext", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Theme {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Theme", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Title {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Title", resourceCulture);
            }
        }
        
        public static string CreateWithAIDialog_Width {
            get {
                return ResourceManager.GetString("CreateWithAIDialog_Width", resourceCulture);
            }
        }
        
        public static string CryptoHelper__0_MustBeGreaterThanOrEqualToZero_ {
            get {
                return ResourceManager.GetString("CryptoHelper__0_MustBeGreaterThanOrEqualToZero_", resourceCulture);
            }
        }
        
        public static string CryptoHelper_GivenStreamIsNotReadable_ {
            get {
                return ResourceManager.GetString("CryptoHelper_GivenStreamIsNotReadable_", resourceCulture);
            }
        }
        
        public static string CsvDataHelper_UnableToReadAndProcessCSVMetadata_ {
            get {
                return ResourceManager.GetString("CsvDataHelper_UnableToReadAndProcessCSVMetadata_", resourceCulture);
            }
        }
        
        public static string CustomAnimationTypes_FadeOut {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_FadeOut", resourceCulture);
            }
        }
        
        public static string CustomAnimationTypes_Nod {
            get {
                return ResourceManager.GetString("CustomAnimationTypes_Nod", resourceCulture);
            }
        }
        
        public static string CustomListElementFunctionDescriptor_BadParameter {
            get {
                return ResourceManager.GetString("CustomListElementFunctionDescriptor_BadParameter", resourceCulture);
            }
        }
        
        public static string CustomListElementFunctionDescriptor_ParameterOfType_Expected {
            get {
                return ResourceManager.GetString("CustomListElementFunctionDescriptor_ParameterOfType_Expected", resourceCulture);
            }
        }
        
        public static string CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }
        
        public static string CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_ {
            get {
                return ResourceManager.GetString("CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_", resourceCulture);
            }
        }
        
        public static string DataElementInfoExtensions_CustomList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_CustomList", resourceCulture);
            }
        }
        
        public static string DataElementInfoExtensions_DataElementMustNotBeNull {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_DataElementMustNotBeNull", resourceCulture);
            }
        }
        
        public static string DataElementInfoExtensions_List {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_List", resourceCulture);
            }
        }
        
        public static string DataElementInfoExtensions_LuaScriptList {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_LuaScriptList", resourceCulture);
            }
        }
        
        public static string DataElementInfoExtensions_Object {
            get {
                return ResourceManager.GetString("DataElementInfoExtensions_Object", resourceCulture);
            }
        }
        
        public static string DataElementPropertyEditor_ClearDataBinding {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_ClearDataBinding", resourceCulture);
            }
        }
        
        public static string DataElementPropertyEditor_EditQueryListElementParameters {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_EditQueryListElementParameters", resourceCulture);
            }
        }
        
        public static string DataElementPropertyEditor_UpdateDatasource {
            get {
                return ResourceManager.GetString("DataElementPropertyEditor_UpdateDatasource", resourceCulture);
            }
        }
        
        public static string DataFormat_Decimal {
            get {
                return ResourceManager.GetString("DataFormat_Decimal", resourceCulture);
            }
        }
        
        public static string DataFormat_FloatingPointNumber {
            get {
                return ResourceManager.GetString("DataFormat_FloatingPointNumber", resourceCulture);
            }
        }
        
        public static string DataInfoExtensions_Add_manageDataSources {
            get {
                return ResourceManager.GetString("DataInfoExtensions_Add_manageDataSources", resourceCulture);
            }
        }
        
        public static string DataInfoExtensions_Add_manageHubflows {
            get {
                return ResourceManager.GetString("DataInfoExtensions_Add_manageHubflows", resourceCulture);
            }
        }
        
        public static string DataInfoExtensions_AddVariables_variableListsToStoreData {
            get {
                return ResourceManager.GetString("DataInfoExtensions_AddVariables_variableListsToStoreData", resourceCulture);
            }
        }
        
        public static string DataInfoExtensions_ManipulateDataWithPredefinedFunctions {
            get {
                return ResourceManager.GetString("DataInfoExtensions_ManipulateDataWithPredefinedFunctions", resourceCulture);
            }
        }
        
        public static string DataRowColumnMock_CellControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_CellControl", resourceCulture);
            }
        }
        
        public static string DataRowColumnMock_ImageControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_ImageControl", resourceCulture);
            }
        }
        
        public static string DataRowColumnMock_TextControl {
            get {
                return ResourceManager.GetString("DataRowColumnMock_TextControl", resourceCulture);
            }
        }
        
        public static string DataRowLoadedRoutedEventArgsMock_DataRow {
            get {
                return ResourceManager.GetString("DataRowLoadedRoutedEventArgsMock_DataRow", resourceCulture);
            }
        }
        
        public static string DatasourceConnectionsButton_CannotFindDatasourceDialog_ {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_CannotFindDatasourceDialog_", resourceCulture);
            }
        }
        
        public static string DatasourceConnectionsButton_ConnectionShared {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_ConnectionShared", resourceCulture);
            }
        }
        
        public static string DatasourceConnectionsButton_RemoveSharedConnection {
            get {
                return ResourceManager.GetString("DatasourceConnectionsButton_RemoveSharedConnection", resourceCulture);
            }
        }
        
        public static string DataSourceSelectorPopup_NoAvaliableDataSourcesFound_ {
            get {
                return ResourceManager.GetString("DataSourceSelectorPopup_NoAvaliableDataSourcesFound_", resourceCulture);
            }
        }
        
        public static string DataSourceSelectorPopup_NoAvaliableDataSourcesOderDataOfType_0_Found_ {
            get {
                return ResourceManager.GetString("DataSourceSelectorPopup_NoAvaliableDataSourcesOderDataOfType_0_Found_", resourceCulture);
            }
        }
        
        public static string DataTabView_PoeSupportEnabled {
            get {
                return ResourceManager.GetString("DataTabView_PoeSupportEnabled", resourceCulture);
            }
        }
        
        public static string DataTabView_Port1 {
            get {
                return ResourceManager.GetString("DataTabView_Port1", resourceCulture);
            }
        }
        
        public static string DataTabView_Port2 {
            get {
                return ResourceManager.GetString("DataTabView_Port2", resourceCulture);
            }
        }
        
        public static string DataTabView_Port3 {
            get {
                return ResourceManager.GetString("DataTabView_Port3", resourceCulture);
            }
        }
        
        public static string DataTabView_Port4 {
            get {
                return ResourceManager.GetString("DataTabView_Port4", resourceCulture);
            }
        }
        
        public static string DateModule_0_IsNotAValidTime {
            get {
                return ResourceManager.GetString("DateModule_0_IsNotAValidTime", resourceCulture);
            }
        }
        
        public static string DateModule_AllIntervalsNeedAMatchingEndTime {
            get {
                return ResourceManager.GetString("DateModule_AllIntervalsNeedAMatchingEndTime", resourceCulture);
            }
        }
        
        public static string DateModule_AtLeastStartAndEndTimeMustBeSet {
            get {
                return ResourceManager.GetString("DateModule_AtLeastStartAndEndTimeMustBeSet", resourceCulture);
            }
        }
        
        public static string DateModule_DurationCannotBeLessThanZero {
            get {
                return ResourceManager.GetString("DateModule_DurationCannotBeLessThanZero", resourceCulture);
            }
        }
        
        public static string DateModule_SpecialInputFormat_0_MustMatchOutputFormat {
            get {
                return ResourceManager.GetString("DateModule_SpecialInputFormat_0_MustMatchOutputFormat", resourceCulture);
            }
        }
        
        public static string DateModule_UnableToConvertDate {
            get {
                return ResourceManager.GetString("DateModule_UnableToConvertDate", resourceCulture);
            }
        }
        
        public static string DateModule_UnableToParseDate {
            get {
                return ResourceManager.GetString("DateModule_UnableToParseDate", resourceCulture);
            }
        }
        
        public static string DateModule_WrongNumberOfArgumentsTo_changedateformat {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_changedateformat", resourceCulture);
            }
        }
        
        public static string DateModule_WrongNumberOfArgumentsTo_changedateformatc {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_changedateformatc", resourceCulture);
            }
        }
        
        public static string DateModule_WrongNumberOfArgumentsTo_formatdatetime {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_formatdatetime", resourceCulture);
            }
        }
        
        public static string DateModule_WrongNumberOfArgumentsTo_parse_ {
            get {
                return ResourceManager.GetString("DateModule_WrongNumberOfArgumentsTo_parse_", resourceCulture);
            }
        }
        
        public static string DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheManifestNecessaryForDecryptionCouldNotBeFound_", resourceCulture);
            }
        }
        
        public static string DecryptPackageDialog_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }
        
        public static string DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_ {
            get {
                return ResourceManager.GetString("DecryptPackageDialog_TheProvidedPasswordWasWrong_ThePackageCouldNotBeDecrypted_", resourceCulture);
            }
        }
        
        public static string DeleteComponent_ConfirmDetach_0_ {
            get {
                return ResourceManager.GetString("DeleteComponent_ConfirmDetach_0_", resourceCulture);
            }
        }
        
        public static string DeleteComponentDialog_DissolveAll {
            get {
                return ResourceManager.GetString("DeleteComponentDialog_DissolveAll", resourceCulture);
            }
        }
        
        public static string DeleteComponentDialog_Message_0_ {
            get {
                return ResourceManager.GetString("DeleteComponentDialog_Message_0_", resourceCulture);
            }
        }
        
        public static string DeleteComponentDialog_PromoteInstance {
            get {
                return ResourceManager.GetString("DeleteComponentDialog_PromoteInstance", resourceCulture);
            }
        }
        
        public static string DeleteComponentDialog_Title {
            get {
                return ResourceManager.GetString("DeleteComponentDialog_Title", resourceCulture);
            }
        }
        
        public static string DeleteLastComponentInstance_Message_0_ {
            get {
                return ResourceManager.GetString("DeleteLastComponentInstance_Message_0_", resourceCulture);
            }
        }
        
        public static string DeleteLastComponentInstance_Title {
            get {
                return ResourceManager.GetString("DeleteLastComponentInstance_Title", resourceCulture);
            }
        }
        
        public static string DeleteMasterComponentInstance_Message_0_ {
            get {
                return ResourceManager.GetString("DeleteMasterComponentInstance_Message_0_", resourceCulture);
            }
        }
        
        public static string DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet {
            get {
                return ResourceManager.GetString("DesignerControl_DependencyPropertyMustBeOfTypeStringOrBooleanToBeUsedWithMet", resourceCulture);
            }
        }
        
        public static string DesignerControl_Group_Ungroup {
            get {
                return ResourceManager.GetString("DesignerControl_Group_Ungroup", resourceCulture);
            }
        }
        
        public static string DesignerControl_Lock {
            get {
                return ResourceManager.GetString("DesignerControl_Lock", resourceCulture);
            }
        }
        
        public static string DesignerControl_OpenConditionalFormattingDialog {
            get {
                return ResourceManager.GetString("DesignerControl_OpenConditionalFormattingDialog", resourceCulture);
            }
        }
        
        public static string DesignerControl_PasteConditionalFormatting {
            get {
                return ResourceManager.GetString("DesignerControl_PasteConditionalFormatting", resourceCulture);
            }
        }
        
        public static string DesignerControl_PasteTemplate {
            get {
                return ResourceManager.GetString("DesignerControl_PasteTemplate", resourceCulture);
            }
        }
        
        public static string DesignerControl_Unlock {
            get {
                return ResourceManager.GetString("DesignerControl_Unlock", resourceCulture);
            }
        }
        
        public static string DesignerHelper_NoUpdateAvailable_ {
            get {
                return ResourceManager.GetString("DesignerHelper_NoUpdateAvailable_", resourceCulture);
            }
        }
        
        public static string DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa {
            get {
                return ResourceManager.GetString("DesignerHelper_TheUpdateWillShutdownYourObdenixDesignerAndPreview_DoYouWa", resourceCulture);
            }
        }
        
        public static string DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateAborted_ConnectionToUpdateServerTimedOut_", resourceCulture);
            }
        }
        
        public static string DesignerHelper_UpdateFailed {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateFailed", resourceCulture);
            }
        }
        
        public static string DesignerHelper_UpdateHasBeenCanceled_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdateHasBeenCanceled_", resourceCulture);
            }
        }
        
        public static string DesignerHelper_UpdatingObdenixDesigner_ {
            get {
                return ResourceManager.GetString("DesignerHelper_UpdatingObdenixDesigner_", resourceCulture);
            }
        }
        
        public static string DeviceGroupDialog_ExistingGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_ExistingGroup", resourceCulture);
            }
        }
        
        public static string DeviceGroupDialog_NewGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_NewGroup", resourceCulture);
            }
        }
        
        public static string DeviceGroupDialog_SetGroup {
            get {
                return ResourceManager.GetString("DeviceGroupDialog_SetGroup", resourceCulture);
            }
        }
        
        public static string DeviceHealthCheckTabView_ConnectionEncrypted {
            get {
                return ResourceManager.GetString("DeviceHealthCheckTabView_ConnectionEncrypted", resourceCulture);
            }
        }
        
        public static string DeviceHealthCheckTabView_ConnectionUnencrypted {
            get {
                return ResourceManager.GetString("DeviceHealthCheckTabView_ConnectionUnencrypted", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Available {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Available", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_BadCertificate {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BadCertificate", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_BoxCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_BoxCheck_", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Can_tCheck_ {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Can_tCheck_", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_CloudConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_CloudConnection", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Connected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Connected", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ConnectionEstablished {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionEstablished", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ConnectionFailed {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionFailed", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ConnectionSecurity {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ConnectionSecurity", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Disabled {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Disabled", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Disconnected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Disconnected", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_HubTrustedAuthorization {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_HubTrustedAuthorization", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_InternetConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_InternetConnection", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_LANConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_LANConnection", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ManagementService {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ManagementService", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Network {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Network", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_NotAvailable {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotAvailable", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_NotConnected {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotConnected", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_NotRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotRunning", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_NotSet {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_NotSet", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ObdenixHub {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ObdenixHub", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_PleaseUpdateTheObdenixBoxToBeAbleToSecureTheConnection {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_PleaseUpdateTheObdenixBoxToBeAbleToSecureTheConnection", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Port40404Certificate {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Port40404Certificate", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ProblemOccured {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ProblemOccured", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Resolution {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Resolution", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_ResolutionWarning_0_1_2_3 {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_ResolutionWarning_0_1_2_3", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_Running {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_Running", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_SoftwareVersion {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_SoftwareVersion", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_System {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_System", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_UpAndRunning {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_UpAndRunning", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_VersionDesigner {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionDesigner", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_VersionRuntime_Box {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_VersionRuntime_Box", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabView_WebServer {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabView_WebServer", resourceCulture);
            }
        }
        
        public static string DeviceHealthyCheckTabViewModel_YouCantSecureTheConnectionBecauseTheCertificateIsInvalid {
            get {
                return ResourceManager.GetString("DeviceHealthyCheckTabViewModel_YouCantSecureTheConnectionBecauseTheCertificateIsInvalid", resourceCulture);
            }
        }
        
        public static string DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtLeastOneBoxIsUpToDateOrNotAvailable_0_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_AtleastOneDataSourceMustBeQueried_ {
            get {
                return ResourceManager.GetString("DeviceHelper_AtleastOneDataSourceMustBeQueried_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_CertificateCouldNotBeenLoaded {
            get {
                return ResourceManager.GetString("DeviceHelper_CertificateCouldNotBeenLoaded", resourceCulture);
            }
        }
        
        public static string DeviceHelper_Device_0_WasNotUpdatedDueToAnError_ {
            get {
                return ResourceManager.GetString("DeviceHelper_Device_0_WasNotUpdatedDueToAnError_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_DeviceNotConnected_0_ {
            get {
                return ResourceManager.GetString("DeviceHelper_DeviceNotConnected_0_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_NoKeyboardLayoutFound {
            get {
                return ResourceManager.GetString("DeviceHelper_NoKeyboardLayoutFound", resourceCulture);
            }
        }
        
        public static string DeviceHelper_PasswordCouldNotBeSet_ {
            get {
                return ResourceManager.GetString("DeviceHelper_PasswordCouldNotBeSet_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ObdenixBox_0_BoxVersionsBelow21700NeedTheOldUpdateSignaturePleaseContactObdenixSupport {
            get {
                return ResourceManager.GetString("DeviceHelper_ObdenixBox_0_BoxVersionsBelow21700NeedTheOldUpdateSignaturePleaseContactObdenixSupport", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ObdenixBox_0_TheUpdateSignatureChangedMessage {
            get {
                return ResourceManager.GetString("DeviceHelper_ObdenixBox_0_TheUpdateSignatureChangedMessage", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ObdenixBox_0_UpdateFileCouldNotBeRead {
            get {
                return ResourceManager.GetString("DeviceHelper_ObdenixBox_0_UpdateFileCouldNotBeRead", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ReceivedInvalidResponseFromTheServer_ {
            get {
                return ResourceManager.GetString("DeviceHelper_ReceivedInvalidResponseFromTheServer_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl {
            get {
                return ResourceManager.GetString("DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl", resourceCulture);
            }
        }
        
        public static string DeviceHelper_ToRecreateTheCloudIdTheObdenixBoxMustBeConnectedOverTheLocalNetwork {
            get {
                return ResourceManager.GetString("DeviceHelper_ToRecreateTheCloudIdTheObdenixBoxMustBeConnectedOverTheLocalNetwork", resourceCulture);
            }
        }
        
        public static string DeviceHelper_UpdateFailedForTheFollowingBoxes {
            get {
                return ResourceManager.GetString("DeviceHelper_UpdateFailedForTheFollowingBoxes", resourceCulture);
            }
        }
        
        public static string DeviceHelper_UpdatingObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_UpdatingObdenixBox_", resourceCulture);
            }
        }
        
        public static string DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_ {
            get {
                return ResourceManager.GetString("DeviceHelper_VisualizationDoesNotExistOnTheSelectedObdenixBox_", resourceCulture);
            }
        }
        
        public static string DrawingArea_ActiviateButton {
            get {
                return ResourceManager.GetString("DrawingArea_ActiviateButton", resourceCulture);
            }
        }
        
        public static string DrawingArea_ClearButton {
            get {
                return ResourceManager.GetString("DrawingArea_ClearButton", resourceCulture);
            }
        }
        
        public static string DrawingArea_Colorsselection {
            get {
                return ResourceManager.GetString("DrawingArea_Colorsselection", resourceCulture);
            }
        }
        
        public static string DrawingArea_SaveOnDevice {
            get {
                return ResourceManager.GetString("DrawingArea_SaveOnDevice", resourceCulture);
            }
        }
    }
}
