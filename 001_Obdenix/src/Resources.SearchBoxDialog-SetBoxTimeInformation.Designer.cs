namespace Obdenix {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string SearchBoxDialog_AddGoogleDriveResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddGoogleDriveResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddLocalResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddLocalResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddNetworkShareResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddNetworkShareResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddOffice365Resource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddOffice365Resource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddOneDriveResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddOneDriveResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddScreen {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddScreen", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddSharePointResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddSharePointResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_AddWebResource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_AddWebResource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Copy_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Copy_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_CreateNewVisualization {
            get {
                return ResourceManager.GetString("SearchBoxDialog_CreateNewVisualization", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Delete_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Delete_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Duplicate_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Duplicate_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_DuplicateOnlyLockedControlsFor_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_DuplicateOnlyLockedControlsFor_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Edit_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Edit_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_EditActivationScriptFor_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_EditActivationScriptFor_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_EditProxyAuthenticationSettings {
            get {
                return ResourceManager.GetString("SearchBoxDialog_EditProxyAuthenticationSettings", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_EnableDisable_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_EnableDisable_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Fonts {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Fonts", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ListVariable {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ListVariable", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageCertificates {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageCertificates", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageExtensions {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageExtensions", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageFlows {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageFlows", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageObdenixBox {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageObdenixBox", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageObdenixEdgeBox {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageObdenixEdgeBox", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageObdenixHub {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageObdenixHub", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ManageReloadFlows {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ManageReloadFlows", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_NewControl {
            get {
                return ResourceManager.GetString("SearchBoxDialog_NewControl", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_NewDataSource {
            get {
                return ResourceManager.GetString("SearchBoxDialog_NewDataSource", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_NewScreen {
            get {
                return ResourceManager.GetString("SearchBoxDialog_NewScreen", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_NewVariable {
            get {
                return ResourceManager.GetString("SearchBoxDialog_NewVariable", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_OpenExistingVisualization {
            get {
                return ResourceManager.GetString("SearchBoxDialog_OpenExistingVisualization", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Preview {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Preview", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ProjectColors {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ProjectColors", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Rename_0 {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Rename_0", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_SaveAs {
            get {
                return ResourceManager.GetString("SearchBoxDialog_SaveAs", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_Screen {
            get {
                return ResourceManager.GetString("SearchBoxDialog_Screen", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ShowConnections {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ShowConnections", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ShowProjectInfo {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ShowProjectInfo", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ShowUnusedDataSources {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ShowUnusedDataSources", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ShowUnusedResources {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ShowUnusedResources", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_ShowUnusedVariables {
            get {
                return ResourceManager.GetString("SearchBoxDialog_ShowUnusedVariables", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_SingleVariable {
            get {
                return ResourceManager.GetString("SearchBoxDialog_SingleVariable", resourceCulture);
            }
        }
        
        public static string SearchBoxDialog_UpdateDesigner {
            get {
                return ResourceManager.GetString("SearchBoxDialog_UpdateDesigner", resourceCulture);
            }
        }
        
        public static string SelectAdvancedChartSeries_SelectChartType {
            get {
                return ResourceManager.GetString("SelectAdvancedChartSeries_SelectChartType", resourceCulture);
            }
        }
        
        public static string SelectBacNetSubscriptionDialog_CleanupError {
            get {
                return ResourceManager.GetString("SelectBacNetSubscriptionDialog_CleanupError", resourceCulture);
            }
        }
        
        public static string SelectBacNetSubscriptionDialog_NoDevicesFound {
            get {
                return ResourceManager.GetString("SelectBacNetSubscriptionDialog_NoDevicesFound", resourceCulture);
            }
        }
        
        public static string SelectBacNetSubscriptionDialog_SelectDevice {
            get {
                return ResourceManager.GetString("SelectBacNetSubscriptionDialog_SelectDevice", resourceCulture);
            }
        }
        
        public static string SelectChartSeriesDialog_LabelColumn {
            get {
                return ResourceManager.GetString("SelectChartSeriesDialog_LabelColumn", resourceCulture);
            }
        }
        
        public static string SelectChartSeriesDialog_SelectChartSeries {
            get {
                return ResourceManager.GetString("SelectChartSeriesDialog_SelectChartSeries", resourceCulture);
            }
        }
        
        public static string SelectDataColumnDialog_SelectDataColumnDialog {
            get {
                return ResourceManager.GetString("SelectDataColumnDialog_SelectDataColumnDialog", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_PleaseFirstSelectAnObject_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_PleaseFirstSelectAnObject_", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_SelectData {
            get {
                return ResourceManager.GetString("SelectDataDialog_SelectData", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe", resourceCulture);
            }
        }
        
        public static string SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_ {
            get {
                return ResourceManager.GetString("SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_", resourceCulture);
            }
        }
        
        public static string SelectDeviceCredentialsDialog_Title {
            get {
                return ResourceManager.GetString("SelectDeviceCredentialsDialog_Title", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_ {
            get {
                return ResourceManager.GetString("SelectDeviceDialog__0_OnTheSelectedBox_1_DoYouStillWantToAddTheBox_", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_BadCredentials {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_BadCredentials", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_CheckingUsers {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_CheckingUsers", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_CheckTimeserver {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_CheckTimeserver", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_CongratsOnYourNewObdenixBoxPleaseSetAPasswordForTheDefaultUser {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_CongratsOnYourNewObdenixBoxPleaseSetAPasswordForTheDefaultUser", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_CouldNotAddBox {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_CouldNotAddBox", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_Credentials {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_Credentials", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_DespiteTheSecurityRisk {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_DespiteTheSecurityRisk", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_DiscoveredBoxes {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_DiscoveredBoxes", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_DiscoveredEdge {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_DiscoveredEdge", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_NameOrIPAddress {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_NameOrIPAddress", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_ {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_ObdenixBoxesBelowVersion2_0_0_0AreNoLongerSupported_", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_ObdenixBoxWillBeRestartedTryItAgainInAShortMoment {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_ObdenixBoxWillBeRestartedTryItAgainInAShortMoment", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_SelectBox {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_SelectBox", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_SelectEdge {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_SelectEdge", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_TheObdenixDefaultUserCouldNotBeFoundPleaseContactObdenixSupport {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_TheObdenixDefaultUserCouldNotBeFoundPleaseContactObdenixSupport", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_ThereIsAProblemWithTheUsers {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_ThereIsAProblemWithTheUsers", resourceCulture);
            }
        }
        
        public static string SelectDeviceDialog_ToImproveSecurityPleaseUseAObdenixUserLike_0_WindowsUsersShouldBeUsedForAdministratingPurposesOnly {
            get {
                return ResourceManager.GetString("SelectDeviceDialog_ToImproveSecurityPleaseUseAObdenixUserLike_0_WindowsUsersShouldBeUsedForAdministratingPurposesOnly", resourceCulture);
            }
        }
        
        public static string SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing {
            get {
                return ResourceManager.GetString("SelectElementFromListDialog_PleaseFirstSelectAElementForFurtherProcessing", resourceCulture);
            }
        }
        
        public static string SelectElementFromListDialog_SelectElement {
            get {
                return ResourceManager.GetString("SelectElementFromListDialog_SelectElement", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_FollowedSites {
            get {
                return ResourceManager.GetString("SelectFileDialog_FollowedSites", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_Groups {
            get {
                return ResourceManager.GetString("SelectFileDialog_Groups", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_SelectFile {
            get {
                return ResourceManager.GetString("SelectFileDialog_SelectFile", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_ServerReturnedStatus_0_1_ {
            get {
                return ResourceManager.GetString("SelectFileDialog_ServerReturnedStatus_0_1_", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_SharedWithYou {
            get {
                return ResourceManager.GetString("SelectFileDialog_SharedWithYou", resourceCulture);
            }
        }
        
        public static string SelectFileDialog_SharePoint_Root {
            get {
                return ResourceManager.GetString("SelectFileDialog_SharePoint_Root", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Categories {
            get {
                return ResourceManager.GetString("SelectIconDialog_Categories", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_All {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_All", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Arrows {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Arrows", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Business {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Business", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_ChartsAndDiagrams {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_ChartsAndDiagrams", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_DevicesAndHardware {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_DevicesAndHardware", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_FoodAndNature {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_FoodAndNature", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Household {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Household", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Industry {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Industry", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_MediaAndCommunication {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_MediaAndCommunication", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_MedicalAndHealth {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_MedicalAndHealth", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Money {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Money", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_PeopleAndUsers {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_PeopleAndUsers", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_SCADA {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SCADA", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_SoftwareAndDesign {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SoftwareAndDesign", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_SymbolsAndSigns {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_SymbolsAndSigns", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Time {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Time", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_Tools {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_Tools", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Category_TransportationAndLogistics {
            get {
                return ResourceManager.GetString("SelectIconDialog_Category_TransportationAndLogistics", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Collection {
            get {
                return ResourceManager.GetString("SelectIconDialog_Collection", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Color1 {
            get {
                return ResourceManager.GetString("SelectIconDialog_Color1", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Color2 {
            get {
                return ResourceManager.GetString("SelectIconDialog_Color2", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Icons {
            get {
                return ResourceManager.GetString("SelectIconDialog_Icons", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_LoadingIconCollection_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_LoadingIconCollection_", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Logistics {
            get {
                return ResourceManager.GetString("SelectIconDialog_Logistics", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_SCADA {
            get {
                return ResourceManager.GetString("SelectIconDialog_SCADA", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_Search {
            get {
                return ResourceManager.GetString("SelectIconDialog_Search", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_SomethingWentWrongInTheIconDialog_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_SomethingWentWrongInTheIconDialog_", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_SomethingWentWrongWhenChangingTheColor_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_SomethingWentWrongWhenChangingTheColor_", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_SomethingWentWrongWhenLoadingTheIcons_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_SomethingWentWrongWhenLoadingTheIcons_", resourceCulture);
            }
        }
        
        public static string SelectIconDialog_SomethingWentWrongWhileLoadingTheIconCollection_ {
            get {
                return ResourceManager.GetString("SelectIconDialog_SomethingWentWrongWhileLoadingTheIconCollection_", resourceCulture);
            }
        }
        
        public static string SelectIPv4ConnectionDialog_IPConfiguration {
            get {
                return ResourceManager.GetString("SelectIPv4ConnectionDialog_IPConfiguration", resourceCulture);
            }
        }
        
        public static string SelectIPv4ConnectionDialog_NetworkConnections {
            get {
                return ResourceManager.GetString("SelectIPv4ConnectionDialog_NetworkConnections", resourceCulture);
            }
        }
        
        public static string SelectIPv4ConnectionDialog_NetworkConnectionsDialog {
            get {
                return ResourceManager.GetString("SelectIPv4ConnectionDialog_NetworkConnectionsDialog", resourceCulture);
            }
        }
        
        public static string SelectIPv4ConnectionDialog_PhysicalAddress {
            get {
                return ResourceManager.GetString("SelectIPv4ConnectionDialog_PhysicalAddress", resourceCulture);
            }
        }
        
        public static string SelectIPv4ConnectionDialog_SubnetMask {
            get {
                return ResourceManager.GetString("SelectIPv4ConnectionDialog_SubnetMask", resourceCulture);
            }
        }
        
        public static string SelectJSonElementDialog_PleaseFirstSelectAJSONElementForFurtherProcessing_ {
            get {
                return ResourceManager.GetString("SelectJSonElementDialog_PleaseFirstSelectAJSONElementForFurtherProcessing_", resourceCulture);
            }
        }
        
        public static string SelectJSonElementDialog_SelectJSONPath {
            get {
                return ResourceManager.GetString("SelectJSonElementDialog_SelectJSONPath", resourceCulture);
            }
        }
        
        public static string SelectOpcUAEventTypeDialog_SelectOPCUAEventType {
            get {
                return ResourceManager.GetString("SelectOpcUAEventTypeDialog_SelectOPCUAEventType", resourceCulture);
            }
        }
        
        public static string SelectOpcUAEventTypeDialog_YouHaveBeenDisconnectedFromTheOPCServer_DoYouWantToTryToReco {
            get {
                return ResourceManager.GetString("SelectOpcUAEventTypeDialog_YouHaveBeenDisconnectedFromTheOPCServer_DoYouWantToTryToReco", resourceCulture);
            }
        }
        
        public static string SelectOpcUAEventTypeDialog_YouNeedToSelectAnEventTypeToUseForSubscribing_ {
            get {
                return ResourceManager.GetString("SelectOpcUAEventTypeDialog_YouNeedToSelectAnEventTypeToUseForSubscribing_", resourceCulture);
            }
        }
        
        public static string SelectOpcUAObjectModelNodeMultipleDialog__Cached_ {
            get {
                return ResourceManager.GetString("SelectOpcUAObjectModelNodeMultipleDialog__Cached_", resourceCulture);
            }
        }
        
        public static string SelectOpcUAObjectModelNodeMultipleDialog_LoadingFailed {
            get {
                return ResourceManager.GetString("SelectOpcUAObjectModelNodeMultipleDialog_LoadingFailed", resourceCulture);
            }
        }
        
        public static string SelectOpcUAObjectModelNodeMultipleDialog_SelectOPCUAObjectModelNode {
            get {
                return ResourceManager.GetString("SelectOpcUAObjectModelNodeMultipleDialog_SelectOPCUAObjectModelNode", resourceCulture);
            }
        }
        
        public static string SelectObdeNixDialog_PleaseFirstSelectAVisualizationToOpenInDesigner_ {
            get {
                return ResourceManager.GetString("SelectObdeNixDialog_PleaseFirstSelectAVisualizationToOpenInDesigner_", resourceCulture);
            }
        }
        
        public static string SelectObdeNixDialog_SelectVisualization {
            get {
                return ResourceManager.GetString("SelectObdeNixDialog_SelectVisualization", resourceCulture);
            }
        }
        
        public static string SelectPhotoFrameImagesDialog_AddFirstImage {
            get {
                return ResourceManager.GetString("SelectPhotoFrameImagesDialog_AddFirstImage", resourceCulture);
            }
        }
        
        public static string SelectPhotoFrameImagesDialog_SelectImages {
            get {
                return ResourceManager.GetString("SelectPhotoFrameImagesDialog_SelectImages", resourceCulture);
            }
        }
        
        public static string SelectResourceDialog_AddFirstResource {
            get {
                return ResourceManager.GetString("SelectResourceDialog_AddFirstResource", resourceCulture);
            }
        }
        
        public static string SelectResourceDialog_AddLocalFilesSuchAsDocuments_ImagesOrVideos_ {
            get {
                return ResourceManager.GetString("SelectResourceDialog_AddLocalFilesSuchAsDocuments_ImagesOrVideos_", resourceCulture);
            }
        }
        
        public static string SelectResourceDialog_PleaseFirstSelectAFileForFurtherProcessing_ {
            get {
                return ResourceManager.GetString("SelectResourceDialog_PleaseFirstSelectAFileForFurtherProcessing_", resourceCulture);
            }
        }
        
        public static string SelectResourceDialog_SelectResource {
            get {
                return ResourceManager.GetString("SelectResourceDialog_SelectResource", resourceCulture);
            }
        }
        
        public static string SelectTableElementDialog_FirstRowIsHeader {
            get {
                return ResourceManager.GetString("SelectTableElementDialog_FirstRowIsHeader", resourceCulture);
            }
        }
        
        public static string SelectTableElementDialog_RawData {
            get {
                return ResourceManager.GetString("SelectTableElementDialog_RawData", resourceCulture);
            }
        }
        
        public static string SelectTableElementDialog_SelectTableFromWebpage {
            get {
                return ResourceManager.GetString("SelectTableElementDialog_SelectTableFromWebpage", resourceCulture);
            }
        }
        
        public static string SelectTableElementDialog_Webpage {
            get {
                return ResourceManager.GetString("SelectTableElementDialog_Webpage", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialog_NoPreview {
            get {
                return ResourceManager.GetString("SelectTemplateDialog_NoPreview", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialog_PredefinedTemplates {
            get {
                return ResourceManager.GetString("SelectTemplateDialog_PredefinedTemplates", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialog_SelectTemplate {
            get {
                return ResourceManager.GetString("SelectTemplateDialog_SelectTemplate", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialog_TheXAMLIsSeemsToBeValid_ {
            get {
                return ResourceManager.GetString("SelectTemplateDialog_TheXAMLIsSeemsToBeValid_", resourceCulture);
            }
        }
        
        public static string SelectXmlElementDialog_Elements {
            get {
                return ResourceManager.GetString("SelectXmlElementDialog_Elements", resourceCulture);
            }
        }
        
        public static string SelectXmlElementDialog_PleaseFirstSelectAXMLElementForFurtherProcessing_ {
            get {
                return ResourceManager.GetString("SelectXmlElementDialog_PleaseFirstSelectAXMLElementForFurtherProcessing_", resourceCulture);
            }
        }
        
        public static string SelectXmlElementDialog_SelectXMLElement {
            get {
                return ResourceManager.GetString("SelectXmlElementDialog_SelectXMLElement", resourceCulture);
            }
        }
        
        public static string ServiceResultExceptionExtensions_UnableConnectingToOPCServer_0_PleaseCheckIfTheServerURLIsDef {
            get {
                return ResourceManager.GetString("ServiceResultExceptionExtensions_UnableConnectingToOPCServer_0_PleaseCheckIfTheServerURLIsDef", resourceCulture);
            }
        }
        
        public static string ServiceResultExceptionExtensions_UnableEstablishingAConnectionWithOPCServer_PleaseCheckIfServ {
            get {
                return ResourceManager.GetString("ServiceResultExceptionExtensions_UnableEstablishingAConnectionWithOPCServer_PleaseCheckIfServ", resourceCulture);
            }
        }
        
        public static string SetBoxDisplayResolutionDialog_DisplayResolution {
            get {
                return ResourceManager.GetString("SetBoxDisplayResolutionDialog_DisplayResolution", resourceCulture);
            }
        }
        
        public static string SetBoxDisplayResolutionDialog_FetchResolutions {
            get {
                return ResourceManager.GetString("SetBoxDisplayResolutionDialog_FetchResolutions", resourceCulture);
            }
        }
        
        public static string SetBoxDisplayResolutionDialog_RefreshRate {
            get {
                return ResourceManager.GetString("SetBoxDisplayResolutionDialog_RefreshRate", resourceCulture);
            }
        }
        
        public static string SetBoxDisplayResolutionDialog_SetResolution {
            get {
                return ResourceManager.GetString("SetBoxDisplayResolutionDialog_SetResolution", resourceCulture);
            }
        }
        
        public static string SetBoxDisplayResolutionDialog_SetResolutions {
            get {
                return ResourceManager.GetString("SetBoxDisplayResolutionDialog_SetResolutions", resourceCulture);
            }
        }
        
        public static string SetBoxTimeInformation_FetchSettingsFromBox {
            get {
                return ResourceManager.GetString("SetBoxTimeInformation_FetchSettingsFromBox", resourceCulture);
            }
        }
    }
}
