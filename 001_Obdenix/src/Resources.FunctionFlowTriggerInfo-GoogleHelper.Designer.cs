namespace Obdenix {
    public partial class Resources {

        /// <summary>
        ///   Looks up a localized string similar to The function {0} is not available on box..
        /// </summary>
        public static string FunctionFlowTriggerInfo_FunctionNotAvailable_0_ {
            get {
                return Resources.ResourceManager.GetString("FunctionFlowTriggerInfo_FunctionNotAvailable_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The name must be defined.
        /// </summary>
        public static string FunctionFlowTriggerInfo_NameMustBeDefined_0_ {
            get {
                return Resources.ResourceManager.GetString("FunctionFlowTriggerInfo_NameMustBeDefined_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GlobalizationNeutralResources_FunctionFlowTriggerUserControlTitle: The function flow triggered by {0}.
        /// </summary>
        public static string FunctionFlowTriggerUserControl_Title {
            get {
                return Resources.ResourceManager.GetString("FunctionFlowTriggerUserControl_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The description of a custom function must be defined if UseInChatBot is true..
        /// </summary>
        public static string FunctionScript_DescriptionMustBeDefinedIfUseInChatBotIsUsed {
            get {
                return Resources.ResourceManager.GetString("FunctionScript_DescriptionMustBeDefinedIfUseInChatBotIsUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameters of function {0}:
        /// </summary>
        public static string FunctionScriptInfo_Parameters {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptInfo_Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The MinLimit ({1}) and the MaxLimit ({2}) of parameter {0} must be different..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_MinEqMax {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_MinEqMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The MinLimit ({1}) of parameter {0} must be smaller than the MaxLimit ({2})..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_MinGtMax {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_MinGtMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Constraint must be a valid regular expression: {0}..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_NoRegexDefined {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_NoRegexDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The string values must be defined to use an input choice..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_NoStringValuesDefined {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_NoStringValuesDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The TickSize ({1}) of parameter {0} must be positive and not null..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_TickSizeMustBePositiveAndNotNull {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_TickSizeMustBePositiveAndNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The TickSize ({1}) of parameter {0} must be a multiple of the difference between MaxLimit ({2}) and MinLimit ({3})..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_Constraint_TickSizeNotValid {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_Constraint_TickSizeNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The name of a param must be alphanumeric..
        /// </summary>
        public static string FunctionScriptParameterInfo__0_IsNotAValidParameterName_ {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo__0_IsNotAValidParameterName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The description of a param must be defined if UseInChatBot is true..
        /// </summary>
        public static string FunctionScriptParameterInfo_DescriptionMustBeDefinedIfUseInChatBotIsUsedFor_0_ {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterInfo_DescriptionMustBeDefinedIfUseInChatBotIsUsedFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to undefined.
        /// </summary>
        public static string FunctionScriptParameterType_Undefined {
            get {
                return Resources.ResourceManager.GetString("FunctionScriptParameterType_Undefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The needle color is not valid for screen {0}: {1}..
        /// </summary>
        public static string GaugeInfo_NeedleColorIsNotValid_ {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_NeedleColorIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outer scale tick color.
        /// </summary>
        public static string GaugeInfo_OuterTickColor {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_OuterTickColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The outer color is not valid for screen {0}: {1}..
        /// </summary>
        public static string GaugeInfo_OuterTickColorIsNotValid_ {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_OuterTickColorIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tick color is not valid for screen {0}: {1}..
        /// </summary>
        public static string GaugeInfo_TickColorIsNotValid_ {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_TickColorIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Font of unit text.
        /// </summary>
        public static string GaugeInfo_UnitFont {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_UnitFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The unit is not valid for screen {0} : {1}..
        /// </summary>
        public static string GaugeInfo_UnitFontIsNotValid_ {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_UnitFontIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to How to display the value (color is used from value setup).
        /// </summary>
        public static string GaugeInfo_ValueFormat {
            get {
                return Resources.ResourceManager.GetString("GaugeInfo_ValueFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of the scale text.
        /// </summary>
        public static string GaugeMock_SacleColor {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_SacleColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of ticks between the text values.
        /// </summary>
        public static string GaugeMock_ScaleTickColor {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_ScaleTickColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In pixel.
        /// </summary>
        public static string GaugeMock_ScaleWidth {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_ScaleWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of the needle.
        /// </summary>
        public static string GaugeMock_TailColor {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_TailColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color of the unit text.
        /// </summary>
        public static string GaugeMock_UnitColor {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_UnitColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The format sting of the value (e.g. 0 or 0.00).
        /// </summary>
        public static string GaugeMock_ValueStringFormat {
            get {
                return Resources.ResourceManager.GetString("GaugeMock_ValueStringFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access denied.
        /// </summary>
        public static string General_AccessDenied {
            get {
                return Resources.ResourceManager.GetString("General_AccessDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        public static string General_Add {
            get {
                return Resources.ResourceManager.GetString("General_Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to BACnet.
        /// </summary>
        public static string General_BacNet {
            get {
                return Resources.ResourceManager.GetString("General_BacNet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Beckhoff.
        /// </summary>
        public static string General_Beckhoff {
            get {
                return Resources.ResourceManager.GetString("General_Beckhoff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar.
        /// </summary>
        public static string General_Calendar {
            get {
                return Resources.ResourceManager.GetString("General_Calendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change.
        /// </summary>
        public static string General_Change {
            get {
                return Resources.ResourceManager.GetString("General_Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chatbot.
        /// </summary>
        public static string General_Chatbot {
            get {
                return Resources.ResourceManager.GetString("General_Chatbot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection failed.
        /// </summary>
        public static string General_ConnectionFailed {
            get {
                return Resources.ResourceManager.GetString("General_ConnectionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Working.
        /// </summary>
        public static string General_ConnectionWorking {
            get {
                return Resources.ResourceManager.GetString("General_ConnectionWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Country.
        /// </summary>
        public static string General_Country {
            get {
                return Resources.ResourceManager.GetString("General_Country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CSV.
        /// </summary>
        public static string General_Csv {
            get {
                return Resources.ResourceManager.GetString("General_Csv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password is still default password. You should change it..
        /// </summary>
        public static string General_DefaultPasswordShouldBeChanged {
            get {
                return Resources.ResourceManager.GetString("General_DefaultPasswordShouldBeChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to deactivated.
        /// </summary>
        public static string General_Disabled {
            get {
                return Resources.ResourceManager.GetString("General_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable / Disable.
        /// </summary>
        public static string General_Enable_DisableScreen {
            get {
                return Resources.ResourceManager.GetString("General_Enable_DisableScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to activated.
        /// </summary>
        public static string General_Enabled {
            get {
                return Resources.ResourceManager.GetString("General_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Excel.
        /// </summary>
        public static string General_Excel {
            get {
                return Resources.ResourceManager.GetString("General_Excel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button: GlobalizationNeutralResources_PBJsonGetValueFromTextblock.
        /// </summary>
        public static string General_GetValueFromJSONText {
            get {
                return Resources.ResourceManager.GetString("General_GetValueFromJSONText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Google Drive.
        /// </summary>
        public static string General_GoogleDrive {
            get {
                return Resources.ResourceManager.GetString("General_GoogleDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Google Drive File-Picker.
        /// </summary>
        public static string General_GoogleDriveFilePicker {
            get {
                return Resources.ResourceManager.GetString("General_GoogleDriveFilePicker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Google spreadsheets.
        /// </summary>
        public static string General_GoogleSheet {
            get {
                return Resources.ResourceManager.GetString("General_GoogleSheet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to JSON.
        /// </summary>
        public static string General_Json {
            get {
                return Resources.ResourceManager.GetString("General_Json", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Later.
        /// </summary>
        public static string General_Later {
            get {
                return Resources.ResourceManager.GetString("General_Later", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading extensions..
        /// </summary>
        public static string General_LoadingExtensions {
            get {
                return Resources.ResourceManager.GetString("General_LoadingExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Method {0} is deprecated and will be removed in future versions. Use {1} instead..
        /// </summary>
        public static string General_Method_0_DeprecatedUse_1_Instead {
            get {
                return Resources.ResourceManager.GetString("General_Method_0_DeprecatedUse_1_Instead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Microsoft Graph (Office 365).
        /// </summary>
        public static string General_MicrosoftGraph {
            get {
                return Resources.ResourceManager.GetString("General_MicrosoftGraph", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mitsubishi.
        /// </summary>
        public static string General_Mitsubishi {
            get {
                return Resources.ResourceManager.GetString("General_Mitsubishi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modbus.
        /// </summary>
        public static string General_Modbus {
            get {
                return Resources.ResourceManager.GetString("General_Modbus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OData.
        /// </summary>
        public static string General_OData {
            get {
                return Resources.ResourceManager.GetString("General_OData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ODBC.
        /// </summary>
        public static string General_Odbc {
            get {
                return Resources.ResourceManager.GetString("General_Odbc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Microsoft Graph.
        /// </summary>
        public static string General_Office_365 {
            get {
                return Resources.ResourceManager.GetString("General_Office_365", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OPC-UA.
        /// </summary>
        public static string General_OpcUa {
            get {
                return Resources.ResourceManager.GetString("General_OpcUa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oracle Server.
        /// </summary>
        public static string General_OracleServer {
            get {
                return Resources.ResourceManager.GetString("General_OracleServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outlook.
        /// </summary>
        public static string General_Outlook {
            get {
                return Resources.ResourceManager.GetString("General_Outlook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The extension name must be defined..
        /// </summary>
        public static string General_PackageNameMustBeDefined {
            get {
                return Resources.ResourceManager.GetString("General_PackageNameMustBeDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The extension name has to contain only digits, lower case characters and points..
        /// </summary>
        public static string General_PackageNameMustBeValidName {
            get {
                return Resources.ResourceManager.GetString("General_PackageNameMustBeValidName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button: GlobalizationNeutralTooltip_PBJsonGetValueFromTextblock.
        /// </summary>
        public static string General_PBJsonGetValueFromPathBlock_Tooltip {
            get {
                return Resources.ResourceManager.GetString("General_PBJsonGetValueFromPathBlock_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If the changes you made were uploaded successfully to the Obdenix Box, and you are the Obdenix Box developer, you can restart your Obdenix Box..
        /// </summary>
        public static string General_ObdenixBoxWillBeRestarted {
            get {
                return Resources.ResourceManager.GetString("General_ObdenixBoxWillBeRestarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub Files.
        /// </summary>
        public static string General_ObdenixHubFiles {
            get {
                return Resources.ResourceManager.GetString("General_ObdenixHubFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub List.
        /// </summary>
        public static string General_ObdenixHubList {
            get {
                return Resources.ResourceManager.GetString("General_ObdenixHubList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Querying the device....
        /// </summary>
        public static string General_QueringDevice {
            get {
                return Resources.ResourceManager.GetString("General_QueringDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh script.
        /// </summary>
        public static string General_RefreshScript {
            get {
                return Resources.ResourceManager.GetString("General_RefreshScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Returns the length of a shift without pauses in seconds. The time of the shift can be overwritten..
        /// </summary>
        public static string General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds {
            get {
                return Resources.ResourceManager.GetString("General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rockwell.
        /// </summary>
        public static string General_Rockwell {
            get {
                return Resources.ResourceManager.GetString("General_Rockwell", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SAP.
        /// </summary>
        public static string General_Sap {
            get {
                return Resources.ResourceManager.GetString("General_Sap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flows.
        /// </summary>
        public static string General_SectionFlowReferences {
            get {
                return Resources.ResourceManager.GetString("General_SectionFlowReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference summary of all flows in this solution.
        /// </summary>
        public static string General_SectionFlowReferencesDesc {
            get {
                return Resources.ResourceManager.GetString("General_SectionFlowReferencesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No flows referenced..
        /// </summary>
        public static string General_SectionFlowReferencesDesc_0 {
            get {
                return Resources.ResourceManager.GetString("General_SectionFlowReferencesDesc_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Functions.
        /// </summary>
        public static string General_SectionFunctionReferences {
            get {
                return Resources.ResourceManager.GetString("General_SectionFunctionReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference summary of all functions in this solution.
        /// </summary>
        public static string General_SectionFunctionReferencesDesc {
            get {
                return Resources.ResourceManager.GetString("General_SectionFunctionReferencesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No functions referenced..
        /// </summary>
        public static string General_SectionFunctionReferencesDesc_0 {
            get {
                return Resources.ResourceManager.GetString("General_SectionFunctionReferencesDesc_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to References.
        /// </summary>
        public static string General_SectionReferences {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conditional formattings.
        /// </summary>
        public static string General_SectionReferencesConditionalFormatting {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesConditionalFormatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controls.
        /// </summary>
        public static string General_SectionReferencesControls {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesControls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dataflows.
        /// </summary>
        public static string General_SectionReferencesDataflows {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesDataflows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Datasources.
        /// </summary>
        public static string General_SectionReferencesDatasources {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesDatasources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference summary of all used items.
        /// </summary>
        public static string General_SectionReferencesDesc {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No references..
        /// </summary>
        public static string General_SectionReferencesDesc_0 {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesDesc_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scripts.
        /// </summary>
        public static string General_SectionReferencesFlows {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesFlows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom Scripts.
        /// </summary>
        public static string General_SectionReferencesScripts {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesScripts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Styles.
        /// </summary>
        public static string General_SectionReferencesStyles {
            get {
                return Resources.ResourceManager.GetString("General_SectionReferencesStyles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resources.
        /// </summary>
        public static string General_SectionResourceReferences {
            get {
                return Resources.ResourceManager.GetString("General_SectionResourceReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference summary of all resources in this solution.
        /// </summary>
        public static string General_SectionResourceReferencesDesc {
            get {
                return Resources.ResourceManager.GetString("General_SectionResourceReferencesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No resources referenced..
        /// </summary>
        public static string General_SectionResourceReferencesDesc_0 {
            get {
                return Resources.ResourceManager.GetString("General_SectionResourceReferencesDesc_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set.
        /// </summary>
        public static string General_Set {
            get {
                return Resources.ResourceManager.GetString("General_Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint.
        /// </summary>
        public static string General_Sharepoint {
            get {
                return Resources.ResourceManager.GetString("General_Sharepoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Lists.
        /// </summary>
        public static string General_SharepointList {
            get {
                return Resources.ResourceManager.GetString("General_SharepointList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display final generated XQL..
        /// </summary>
        public static string General_ShowFinalXQLStatement {
            get {
                return Resources.ResourceManager.GetString("General_ShowFinalXQLStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flow references.
        /// </summary>
        public static string General_ShowFlowReferences {
            get {
                return Resources.ResourceManager.GetString("General_ShowFlowReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Function references.
        /// </summary>
        public static string General_ShowFunctionReferences {
            get {
                return Resources.ResourceManager.GetString("General_ShowFunctionReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to References.
        /// </summary>
        public static string General_ShowReferences {
            get {
                return Resources.ResourceManager.GetString("General_ShowReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resource references.
        /// </summary>
        public static string General_ShowResourceReferences {
            get {
                return Resources.ResourceManager.GetString("General_ShowResourceReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Siemens S7.
        /// </summary>
        public static string General_SiemensS7 {
            get {
                return Resources.ResourceManager.GetString("General_SiemensS7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The source does not contain any data..
        /// </summary>
        public static string General_SourceDoesNotContainAnyData {
            get {
                return Resources.ResourceManager.GetString("General_SourceDoesNotContainAnyData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQLServer.
        /// </summary>
        public static string General_SqlServer {
            get {
                return Resources.ResourceManager.GetString("General_SqlServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Microsoft Teams.
        /// </summary>
        public static string General_Teams {
            get {
                return Resources.ResourceManager.GetString("General_Teams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Proceed the box will be restarted and the changes will take effect.
        /// </summary>
        public static string General_TheDeviceNeedsToBeRestartedForTheChangesToTakeEffect_Restart {
            get {
                return Resources.ResourceManager.GetString("General_TheDeviceNeedsToBeRestartedForTheChangesToTakeEffect_Restart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no row {0}, the first row is at index 0..
        /// </summary>
        public static string General_ThereIsNoRow_0_FirstRowIsAtIndex0 {
            get {
                return Resources.ResourceManager.GetString("General_ThereIsNoRow_0_FirstRowIsAtIndex0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The resource name is already used.
        /// </summary>
        public static string General_TheResourceNameIsAlreadyUsed {
            get {
                return Resources.ResourceManager.GetString("General_TheResourceNameIsAlreadyUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The runtime version does not support User management, please update the runtime via Info.</br>.
        /// </summary>
        public static string General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT {
            get {
                return Resources.ResourceManager.GetString("General_ThisRuntimeVersionDoesNotSupportUserManagement_PleaseUpdateT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To do.
        /// </summary>
        public static string General_To_Do {
            get {
                return Resources.ResourceManager.GetString("General_To_Do", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To use the Hub connection the BoxId must be registered in the Obdenix Hub first. Please use the Cloud Edit section and check in the box tab on Obdenix Hub Online..
        /// </summary>
        public static string General_ToUseTheCloudConnectionObdenixDesignerMustBeConnectedWithObdenixHubOnline {
            get {
                return Resources.ResourceManager.GetString("General_ToUseTheCloudConnectionObdenixDesignerMustBeConnectedWithObdenixHubOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twitter.
        /// </summary>
        public static string General_Twitter {
            get {
                return Resources.ResourceManager.GetString("General_Twitter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unauthorized.
        /// </summary>
        public static string General_Unauthorized {
            get {
                return Resources.ResourceManager.GetString("General_Unauthorized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unknown error occurred during processing the request. HTTP-Status: {0}.
        /// </summary>
        public static string General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_ {
            get {
                return Resources.ResourceManager.GetString("General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Using JSONPath.
        /// </summary>
        public static string General_UsingJSONPath {
            get {
                return Resources.ResourceManager.GetString("General_UsingJSONPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value in case of error.
        /// </summary>
        public static string General_ValueInCaseOfError {
            get {
                return Resources.ResourceManager.GetString("General_ValueInCaseOfError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable lists.
        /// </summary>
        public static string General_VariableLists {
            get {
                return Resources.ResourceManager.GetString("General_VariableLists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XML.
        /// </summary>
        public static string General_Xml {
            get {
                return Resources.ResourceManager.GetString("General_Xml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are using an invalid data source name. Please use only letters and numbers..
        /// </summary>
        public static string General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu {
            get {
                return Resources.ResourceManager.GetString("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reading logs ....
        /// </summary>
        public static string GeneralEdge1TabView_ReadingLogs {
            get {
                return Resources.ResourceManager.GetString("GeneralEdge1TabView_ReadingLogs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} (valid until {1}).
        /// </summary>
        public static string GeneralTabView_0_ValidUntil_1_ {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_0_ValidUntil_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot change the cloud settings while connected over the cloud with the box..
        /// </summary>
        public static string GeneralTabView_CannotChangeCloudSettingsWhileConnectedOverTheCloud {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CannotChangeCloudSettingsWhileConnectedOverTheCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected certificate file could not be found!.
        /// </summary>
        public static string GeneralTabView_CertificateFileNotFound {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CertificateFileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud.
        /// </summary>
        public static string GeneralTabView_Cloud {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_Cloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud connection.
        /// </summary>
        public static string GeneralTabView_CloudConnection {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CloudConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud connection status.
        /// </summary>
        public static string GeneralTabView_CloudConnectionStatus {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CloudConnectionStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud Hub URL.
        /// </summary>
        public static string GeneralTabView_CloudHubUrl {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CloudHubUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud ID.
        /// </summary>
        public static string GeneralTabView_CloudId {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CloudId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Box Key.
        /// </summary>
        public static string GeneralTabView_CloudKey {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CloudKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating new certificate ....
        /// </summary>
        public static string GeneralTabView_CreatingNewCertificate {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_CreatingNewCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data signing certificate.
        /// </summary>
        public static string GeneralTabView_DataSigningCertificate {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DataSigningCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Debug Functions.
        /// </summary>
        public static string GeneralTabView_DebugFunctions {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DebugFunctions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable or disable debug functions (e.g. where the function received data).
        /// </summary>
        public static string GeneralTabView_DebugFunctionsTip {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DebugFunctionsTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub Address.
        /// </summary>
        public static string GeneralTabView_DevHub {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DevHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to change the cloud hubl URL? The box will only connect to the selected HUB after the change..
        /// </summary>
        public static string GeneralTabView_DoYouReallyWantToChangeTheCloudHubUrlTheBoxWillOnlyConnectToTheSelectedHubAfterwards {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DoYouReallyWantToChangeTheCloudHubUrlTheBoxWillOnlyConnectToTheSelectedHubAfterwards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub Address.
        /// </summary>
        public static string GeneralTabView_DoYouReallyWantToChangeTheHubCloudUrl {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DoYouReallyWantToChangeTheHubCloudUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to change the Box ID?.
        /// </summary>
        public static string GeneralTabView_DoYouReallyWantToChangeTheObdenixBoxID {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DoYouReallyWantToChangeTheObdenixBoxID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to recreate the Cloud ID? It must be manually transferred to Obdenix Hub online..
        /// </summary>
        public static string GeneralTabView_DoYouReallyWantToRecreateTheCloudIdItMustBeManuallyTransferredToObdenixHubOnline {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DoYouReallyWantToRecreateTheCloudIdItMustBeManuallyTransferredToObdenixHubOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to renew transfer ID? It must be manualy transferred to Obdenix Hub online..
        /// </summary>
        public static string GeneralTabView_DoYouReallyWantToRenewTheCloudId {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_DoYouReallyWantToRenewTheCloudId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub online.
        /// </summary>
        public static string GeneralTabView_HubOnline {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_HubOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obdenix Hub online URL.
        /// </summary>
        public static string GeneralTabView_HubOnlineToolTip {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_HubOnlineToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input device.
        /// </summary>
        public static string GeneralTabView_InputDevice {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_InputDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to It is not possible to start the box from the designer again. Do you want to start the box by hand, or restart it via front lever?.
        /// </summary>
        public static string GeneralTabView_ItIsNotPossibleToStartTheBoxFromTheDesignerAgain_DoYouReally {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_ItIsNotPossibleToStartTheBoxFromTheDesignerAgain_DoYouReally", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Join box in Obdenix Hub.
        /// </summary>
        public static string GeneralTabView_JoinObdenixHub {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_JoinObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are currently connected to the Obdenix Hub Online. Do you want to connect the device to online?.
        /// </summary>
        public static string GeneralTabView_JoinObdenixHubConfirm {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_JoinObdenixHubConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Box has been joined the Obdenix Hub.
        /// </summary>
        public static string GeneralTabView_JoinObdenixHubSuccessfully {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_JoinObdenixHubSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keyboard layout on the box.
        /// </summary>
        public static string GeneralTabView_KeyboardLayout {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_KeyboardLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave Obdenix Hub.
        /// </summary>
        public static string GeneralTabView_LeaveObdenixHub {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_LeaveObdenixHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to leave current Obdenix Hub?.
        /// </summary>
        public static string GeneralTabView_leaveObdenixHubConfirm {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_leaveObdenixHubConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Box has been left the Obdenix Hub.
        /// </summary>
        public static string GeneralTabView_LeftObdenixHubSuccessfully {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_LeftObdenixHubSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License key.
        /// </summary>
        public static string GeneralTabView_LicenseKey {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_LicenseKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No certificate availabled! Please import one!.
        /// </summary>
        public static string GeneralTabView_NoCertificateAvailable {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_NoCertificateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output device.
        /// </summary>
        public static string GeneralTabView_OutputDevice {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_OutputDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot reach hub url!.
        /// </summary>
        public static string GeneralTabView_ObdenixHubUrlNotFound {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_ObdenixHubUrlNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Runtime version.
        /// </summary>
        public static string GeneralTabView_RuntimeVersion {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_RuntimeVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sending information ....
        /// </summary>
        public static string GeneralTabView_SendingInformation {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_SendingInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Swagger.
        /// </summary>
        public static string GeneralTabView_Swagger {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_Swagger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens the swagger documentation in the browser.
        /// </summary>
        public static string GeneralTabView_SwaggerToolTip {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_SwaggerToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visualizations on box.
        /// </summary>
        public static string GeneralTabView_VisualizationsOnBox {
            get {
                return Resources.ResourceManager.GetString("GeneralTabView_VisualizationsOnBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output.
        /// </summary>
        public static string GeneralTextOutputDialog_Title {
            get {
                return Resources.ResourceManager.GetString("GeneralTextOutputDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot load extension file for {0}..
        /// </summary>
        public static string GitHubExtensionHelper_CannotProcessConfigurationFileExtensionXmlFor_0_ {
            get {
                return Resources.ResourceManager.GetString("GitHubExtensionHelper_CannotProcessConfigurationFileExtensionXmlFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The configuration file &quot;extension.xml&quot; is not available for extension {0}..
        /// </summary>
        public static string GitHubExtensionHelper_TheConfigurationFileExtensionXmlIsNotAvialableFor_0_ {
            get {
                return Resources.ResourceManager.GetString("GitHubExtensionHelper_TheConfigurationFileExtensionXmlIsNotAvialableFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to fetch extensions..
        /// </summary>
        public static string GitHubExtensionHelper_UnableToReadExtensionList {
            get {
                return Resources.ResourceManager.GetString("GitHubExtensionHelper_UnableToReadExtensionList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decrypt personal connections.
        /// </summary>
        public static string GlobalConnectionsAskPasswordDialog_DecryptPersonalAndHubConnections {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_DecryptPersonalAndHubConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your password.
        /// </summary>
        public static string GlobalConnectionsAskPasswordDialog_EnterPassword {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_EnterPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password was wrong, could not decrypt personal and Obdenix Hub connections..
        /// </summary>
        public static string GlobalConnectionsAskPasswordDialog_PasswordWasWrong_CouldNotDecryptPersonalAndHubConnections_ {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsAskPasswordDialog_PasswordWasWrong_CouldNotDecryptPersonalAndHubConnections_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create new password.
        /// </summary>
        public static string GlobalConnectionsChangePasswordDialog_CreateNewPassword {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_CreateNewPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a password to secure your personal and Obdenix Hub connection data.
        ///
        ///Please make a note of your password and do not loose it, as it is needed to decrypt and access your personal and Obdenix HUB connections..
        /// </summary>
        public static string GlobalConnectionsChangePasswordDialog_PleaseEnterAPasswordToSecureYourPersonalAndHubConnectionDeta {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_PleaseEnterAPasswordToSecureYourPersonalAndHubConnectionDeta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The entered password is not correct..
        /// </summary>
        public static string GlobalConnectionsChangePasswordDialog_TheEnteredPasswordIsNotCorrect_ {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_TheEnteredPasswordIsNotCorrect_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The new password must not be empty. To unlock the automatically generated password, please use the reset password button..
        /// </summary>
        public static string GlobalConnectionsChangePasswordDialog_TheNewPasswordMustNotBeEmpty_ {
            get {
                return Resources.ResourceManager.GetString("GlobalConnectionsChangePasswordDialog_TheNewPasswordMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document.
        /// </summary>
        public static string GoogleDocsInfo_Data_Document {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsInfo_Data_Document", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Details of the Google Drive file:.
        /// </summary>
        public static string GoogleDocsInfo_DetailsOfTheGoogleFile {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsInfo_DetailsOfTheGoogleFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorized.
        /// </summary>
        public static string GoogleDocsModelDialog_Authorized {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsModelDialog_Authorized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a Google sheet to use as the data source..
        /// </summary>
        public static string GoogleDocsModelDialog_ChooseAValidFile {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsModelDialog_ChooseAValidFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filetype.
        /// </summary>
        public static string GoogleDocsModelDialog_FileType {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsModelDialog_FileType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your file: {0} The file must be a document, spreadsheet, or presentation (Google Docs/Sheets/Slides)..
        /// </summary>
        public static string GoogleDocsModelDialog_UnableToHandleMimeType_0_MustBeADocument_SpreadsheetOrPresen {
            get {
                return Resources.ResourceManager.GetString("GoogleDocsModelDialog_UnableToHandleMimeType_0_MustBeADocument_SpreadsheetOrPresen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication error occurred: {0}.
        /// </summary>
        public static string GoogleDriveAuthAndPickerDialog_CommunicationError_0_ {
            get {
                return Resources.ResourceManager.GetString("GoogleDriveAuthAndPickerDialog_CommunicationError_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select a Google spreadsheet..
        /// </summary>
        public static string GoogleDriveAuthAndPickerDialog_PleaseSelectGoogleSpreadsheet {
            get {
                return Resources.ResourceManager.GetString("GoogleDriveAuthAndPickerDialog_PleaseSelectGoogleSpreadsheet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Google refresh token missing. Please try to re-authenticate Google connection..
        /// </summary>
        public static string GoogleHelper_GoogleRefreshTokenMissing {
            get {
                return Resources.ResourceManager.GetString("GoogleHelper_GoogleRefreshTokenMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed during refresh of the google token. StatusCode: {0}, Message: {1}.
        /// </summary>
        public static string GoogleHelper_GoogleTokenRefreshFailed_0_1_ {
            get {
                return Resources.ResourceManager.GetString("GoogleHelper_GoogleTokenRefreshFailed_0_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The google token is missing. Please try to re-authenticate Google connection..
        /// </summary>
        public static string GoogleHelper_NoGoogleTokenAvailable {
            get {
                return Resources.ResourceManager.GetString("GoogleHelper_NoGoogleTokenAvailable", resourceCulture);
            }
        }
    }
}
