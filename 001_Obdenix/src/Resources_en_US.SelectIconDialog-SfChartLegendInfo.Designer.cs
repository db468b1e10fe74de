namespace Obdenix {
    public partial class Resources_en_US {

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

        public static string SetBoxTimeInformation_FetchSettingsFromBox {
            get {
                return ResourceManager.GetString("SetBoxTimeInformation_FetchSettingsFromBox", resourceCulture);
            }
        }

        public static string SetBoxTimeInformation_TimeserverMustNotBeEmpty {
            get {
                return ResourceManager.GetString("SetBoxTimeInformation_TimeserverMustNotBeEmpty", resourceCulture);
            }
        }

        public static string SetBoxTimeInformationDialog_SetTimeInformation {
            get {
                return ResourceManager.GetString("SetBoxTimeInformationDialog_SetTimeInformation", resourceCulture);
            }
        }

        public static string SetBoxTimeInformationDialog_TimeServer {
            get {
                return ResourceManager.GetString("SetBoxTimeInformationDialog_TimeServer", resourceCulture);
            }
        }

        public static string SetBoxTimeInformationDialog_TimeServerToolTip {
            get {
                return ResourceManager.GetString("SetBoxTimeInformationDialog_TimeServerToolTip", resourceCulture);
            }
        }

        public static string SetBoxTimeInformationDialog_TimeZone {
            get {
                return ResourceManager.GetString("SetBoxTimeInformationDialog_TimeZone", resourceCulture);
            }
        }

        public static string SetBoxTimeInformationDialog_TimeZoneToolTip {
            get {
                return ResourceManager.GetString("SetBoxTimeInformationDialog_TimeZoneToolTip", resourceCulture);
            }
        }

        public static string SetDataOnUploadDialog_HelpUrl {
            get {
                return ResourceManager.GetString("SetDataOnUploadDialog_HelpUrl", resourceCulture);
            }
        }

        public static string SetDataOnUploadDialog_SetValues {
            get {
                return ResourceManager.GetString("SetDataOnUploadDialog_SetValues", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_ChangingBoxPassword_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_ChangingBoxPassword_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_ChangingTheAdminUserPasswordCannotBeRevertedChangeNow {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_ChangingTheAdminUserPasswordCannotBeRevertedChangeNow", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_ConfirmPassword {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_ConfirmPassword", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_NewAndOldPasswordAreTheSame_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_NewAndOldPasswordAreTheSame_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_NewPasswordIsNotDefined_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_NewPasswordIsNotDefined_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_OldPassword {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_OldPassword", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_OldPasswordIsIncorrect_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_OldPasswordIsIncorrect_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_OldPasswordIsNotDefined_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_OldPasswordIsNotDefined_", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_PasswordChangeCannotBeUndoneChangePasswordNow {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_PasswordChangeCannotBeUndoneChangePasswordNow", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_PasswordMustBeAtLeast8Characters {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_PasswordMustBeAtLeast8Characters", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_PasswordMustContainTwoOfTheFollowingUpperCaseLowerCaseNumbersSpecialCharacters {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_PasswordMustContainTwoOfTheFollowingUpperCaseLowerCaseNumbersSpecialCharacters", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_PromptForPasswordChange {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_PromptForPasswordChange", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_PromptForPasswordChangeToolTip {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_PromptForPasswordChangeToolTip", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_SetBoxPassword {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_SetBoxPassword", resourceCulture);
            }
        }

        public static string SetDevicePasswordDialog_TheConfirmationOfTheNewPasswordIsNotDefined_ {
            get {
                return ResourceManager.GetString("SetDevicePasswordDialog_TheConfirmationOfTheNewPasswordIsNotDefined_", resourceCulture);
            }
        }

        public static string SetDeviceResolutionDialog_ChangingBoxResolution_ {
            get {
                return ResourceManager.GetString("SetDeviceResolutionDialog_ChangingBoxResolution_", resourceCulture);
            }
        }

        public static string SetDeviceResolutionDialog_Orientation_Angle0 {
            get {
                return ResourceManager.GetString("SetDeviceResolutionDialog_Orientation_Angle0", resourceCulture);
            }
        }

        public static string SetDeviceResolutionDialog_Orientation_Angle180 {
            get {
                return ResourceManager.GetString("SetDeviceResolutionDialog_Orientation_Angle180", resourceCulture);
            }
        }

        public static string SetDeviceResolutionDialog_Orientation_Angle90 {
            get {
                return ResourceManager.GetString("SetDeviceResolutionDialog_Orientation_Angle90", resourceCulture);
            }
        }

        public static string SetDeviceResolutionDialog_TheSelectedResolutionIsTheSameAsTheCurrentResolution_ {
            get {
                return ResourceManager.GetString("SetDeviceResolutionDialog_TheSelectedResolutionIsTheSameAsTheCurrentResolution_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_IPAddressDialog {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_IPAddressDialog", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_ObtainAnIPAddressAutomatically {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_ObtainAnIPAddressAutomatically", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_ObtainDNSServerAddressesAutomatically {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_ObtainDNSServerAddressesAutomatically", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_SubnetMask {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_SubnetMask", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheAlternateDNSIsNotValid_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheAlternateDNSIsNotValid_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheAlternateDNSMustBeDefined_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheAlternateDNSMustBeDefined_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheDefaultGatewayIsNotValid_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheDefaultGatewayIsNotValid_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheDefaultGatewayMustBeDefined_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheDefaultGatewayMustBeDefined_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheIPAddressIsNotValid_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheIPAddressIsNotValid_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheIPAddressMustBeDefined_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheIPAddressMustBeDefined_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_ThePreferredDNSIsNotValid_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_ThePreferredDNSIsNotValid_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_ThePreferredDNSMustBeDefined_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_ThePreferredDNSMustBeDefined_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheSubnetMaskIsNotValid_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheSubnetMaskIsNotValid_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_TheSubnetMaskMustBeDefined_ {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_TheSubnetMaskMustBeDefined_", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_UseTheFollowingDNSServerAddresses {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_UseTheFollowingDNSServerAddresses", resourceCulture);
            }
        }

        public static string SetIPv4AddressDialog_UseTheFollowingIPAddress {
            get {
                return ResourceManager.GetString("SetIPv4AddressDialog_UseTheFollowingIPAddress", resourceCulture);
            }
        }

        public static string SetProxyDialog_SetProxyDialog {
            get {
                return ResourceManager.GetString("SetProxyDialog_SetProxyDialog", resourceCulture);
            }
        }

        public static string SetProxyDialog_TryingToChangeProxyServerSettings_ {
            get {
                return ResourceManager.GetString("SetProxyDialog_TryingToChangeProxyServerSettings_", resourceCulture);
            }
        }

        public static string SettingsHelper_Couldn_tLoadTheCurrentUserSettings_BecauseTheSettingsFileMig {
            get {
                return ResourceManager.GetString("SettingsHelper_Couldn_tLoadTheCurrentUserSettings_BecauseTheSettingsFileMig", resourceCulture);
            }
        }

        public static string SettingsHelper_Couldn_tLoadTheCurrentUserSettings_YouMayNeedToCheckOrDelete {
            get {
                return ResourceManager.GetString("SettingsHelper_Couldn_tLoadTheCurrentUserSettings_YouMayNeedToCheckOrDelete", resourceCulture);
            }
        }

        public static string SfChartAccumulationSeriesInfo_ExplodeAll {
            get {
                return ResourceManager.GetString("SfChartAccumulationSeriesInfo_ExplodeAll", resourceCulture);
            }
        }

        public static string SfChartAccumulationSeriesInfo_ExplodeIndex {
            get {
                return ResourceManager.GetString("SfChartAccumulationSeriesInfo_ExplodeIndex", resourceCulture);
            }
        }

        public static string SfChartAccumulationSeriesInfo_YAxisIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartAccumulationSeriesInfo_YAxisIsNotValid_", resourceCulture);
            }
        }

        public static string SfChartAdornmentLabelInfo_AdornmentPosition {
            get {
                return ResourceManager.GetString("SfChartAdornmentLabelInfo_AdornmentPosition", resourceCulture);
            }
        }

        public static string SfChartAdornmentLabelInfo_BorderCornerRadius {
            get {
                return ResourceManager.GetString("SfChartAdornmentLabelInfo_BorderCornerRadius", resourceCulture);
            }
        }

        public static string SfChartAdornmentLabelInfo_BorderPadding {
            get {
                return ResourceManager.GetString("SfChartAdornmentLabelInfo_BorderPadding", resourceCulture);
            }
        }

        public static string SfChartAdornmentLabelInfo_ConnectorHeight {
            get {
                return ResourceManager.GetString("SfChartAdornmentLabelInfo_ConnectorHeight", resourceCulture);
            }
        }

        public static string SfChartAdornmentLabelInfo_ShowConnectorLine {
            get {
                return ResourceManager.GetString("SfChartAdornmentLabelInfo_ShowConnectorLine", resourceCulture);
            }
        }

        public static string SfChartAdornmentMarkerInfo_Symbol {
            get {
                return ResourceManager.GetString("SfChartAdornmentMarkerInfo_Symbol", resourceCulture);
            }
        }

        public static string SfChartAdornmentMarkerInfo_SymbolHeight {
            get {
                return ResourceManager.GetString("SfChartAdornmentMarkerInfo_SymbolHeight", resourceCulture);
            }
        }

        public static string SfChartAdornmentMarkerInfo_SymbolInterior {
            get {
                return ResourceManager.GetString("SfChartAdornmentMarkerInfo_SymbolInterior", resourceCulture);
            }
        }

        public static string SfChartAdornmentMarkerInfo_SymbolStroke {
            get {
                return ResourceManager.GetString("SfChartAdornmentMarkerInfo_SymbolStroke", resourceCulture);
            }
        }

        public static string SfChartAdornmentMarkerInfo_SymbolWidth {
            get {
                return ResourceManager.GetString("SfChartAdornmentMarkerInfo_SymbolWidth", resourceCulture);
            }
        }

        public static string SfChartAreaSeriesInfo_Closed {
            get {
                return ResourceManager.GetString("SfChartAreaSeriesInfo_Closed", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_CategoryAxisSettings {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_CategoryAxisSettings", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_GridlinesStroke {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_GridlinesStroke", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_GridlinesStrokeThickness {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_GridlinesStrokeThickness", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_Header {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_Header", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_LabelExtend {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_LabelExtend", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_LabelIntersectAction {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_LabelIntersectAction", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_LabelMargin {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_LabelMargin", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_LabelWrapping {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_LabelWrapping", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_OpposedPosition {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_OpposedPosition", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_PlotOffset {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_PlotOffset", resourceCulture);
            }
        }

        public static string SfChartAxisInfo_ShowGridlines {
            get {
                return ResourceManager.GetString("SfChartAxisInfo_ShowGridlines", resourceCulture);
            }
        }

        public static string SfChartBubbleSeriesInfo_MaximumRadius {
            get {
                return ResourceManager.GetString("SfChartBubbleSeriesInfo_MaximumRadius", resourceCulture);
            }
        }

        public static string SfChartBubbleSeriesInfo_MinimumRadius {
            get {
                return ResourceManager.GetString("SfChartBubbleSeriesInfo_MinimumRadius", resourceCulture);
            }
        }

        public static string SfChartBubbleSeriesInfo_ShowZeroBubbles {
            get {
                return ResourceManager.GetString("SfChartBubbleSeriesInfo_ShowZeroBubbles", resourceCulture);
            }
        }

        public static string SfChartBubbleSeriesInfo_SizeColumn {
            get {
                return ResourceManager.GetString("SfChartBubbleSeriesInfo_SizeColumn", resourceCulture);
            }
        }

        public static string SfChartBubbleSeriesInfo_SizeColumnOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartBubbleSeriesInfo_SizeColumnOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }

        public static string SfChartCartesianSeriesInfo_FlipAxis {
            get {
                return ResourceManager.GetString("SfChartCartesianSeriesInfo_FlipAxis", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_Coefficient {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_Coefficient", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_ConnectorMode {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_ConnectorMode", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_EnableSmartLabels {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_EnableSmartLabels", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_EndAngle {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_EndAngle", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_ExplodeRadius {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_ExplodeRadius", resourceCulture);
            }
        }

        public static string SfChartCircularSeriesInfo_StartAngle {
            get {
                return ResourceManager.GetString("SfChartCircularSeriesInfo_StartAngle", resourceCulture);
            }
        }

        public static string SfChartCustomColorsPropertyEditor__0_ColorsDefined {
            get {
                return ResourceManager.GetString("SfChartCustomColorsPropertyEditor__0_ColorsDefined", resourceCulture);
            }
        }

        public static string SfChartCustomColorsPropertyEditor_DefineColors_ {
            get {
                return ResourceManager.GetString("SfChartCustomColorsPropertyEditor_DefineColors_", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_BearFillColor {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_BearFillColor", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_BullFillColor {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_BullFillColor", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_CloseBindingColumn {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_CloseBindingColumn", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_CloseBindingColumnPropertyOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_CloseBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_ComparisonMode {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_ComparisonMode", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_OpenBindingColumnPropertyOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_OpenBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }

        public static string SfChartFinancialSeriesInfo_OpenBindingPath {
            get {
                return ResourceManager.GetString("SfChartFinancialSeriesInfo_OpenBindingPath", resourceCulture);
            }
        }

        public static string SfChartFunnelSeriesInfo_MinimumWidth {
            get {
                return ResourceManager.GetString("SfChartFunnelSeriesInfo_MinimumWidth", resourceCulture);
            }
        }

        public static string SfChartInfo_ClipToBounds {
            get {
                return ResourceManager.GetString("SfChartInfo_ClipToBounds", resourceCulture);
            }
        }

        public static string SfChartInfo_Data_Series {
            get {
                return ResourceManager.GetString("SfChartInfo_Data_Series", resourceCulture);
            }
        }

        public static string SfChartInfo_PrimaryAxisType {
            get {
                return ResourceManager.GetString("SfChartInfo_PrimaryAxisType", resourceCulture);
            }
        }

        public static string SfChartInfo_SecondaryAxisType {
            get {
                return ResourceManager.GetString("SfChartInfo_SecondaryAxisType", resourceCulture);
            }
        }

        public static string SfChartItem_AnErrorOccurredDuringProcessingSeriesData_UnableToAddSeriesT {
            get {
                return ResourceManager.GetString("SfChartItem_AnErrorOccurredDuringProcessingSeriesData_UnableToAddSeriesT", resourceCulture);
            }
        }

        public static string SfChartLegendInfo_BorderThicknessPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_BorderThicknessPropertyIsNotValid_", resourceCulture);
            }
        }

        public static string SfChartLegendInfo_CornerRadiusPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_CornerRadiusPropertyIsNotValid_", resourceCulture);
            }
        }

        public static string SfChartLegendInfo_IconHeight {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_IconHeight", resourceCulture);
            }
        }

        public static string SfChartLegendInfo_IconHeightPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_IconHeightPropertyIsNotValid_", resourceCulture);
            }
        }

        public static string SfChartLegendInfo_IconWidth {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_IconWidth", resourceCulture);
            }
        }
    }
}
