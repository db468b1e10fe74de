#pragma warning disable 1591

namespace Obdenix {
    
    
    public partial class Resources_zh_CN {
        
        public static string _General_Execute {
            get {
                return ResourceManager.GetString("_General_Execute", resourceCulture);
            }
        }
        
        public static string _General_ExecuteASQLNon_selectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecuteASQLNon_selectQuery_", resourceCulture);
            }
        }
        
        public static string _General_ExecuteASQLStoredProcedure_ {
            get {
                return ResourceManager.GetString("_General_ExecuteASQLStoredProcedure_", resourceCulture);
            }
        }
        
        public static string _General_ExecuteNon_query {
            get {
                return ResourceManager.GetString("_General_ExecuteNon_query", resourceCulture);
            }
        }
        
        public static string _General_ExecuteNon_query_1 {
            get {
                return ResourceManager.GetString("_General_ExecuteNon_query_1", resourceCulture);
            }
        }
        
        public static string _General_ExecuteQuery {
            get {
                return ResourceManager.GetString("_General_ExecuteQuery", resourceCulture);
            }
        }
        
        public static string _General_ExecutesASQLNon_selectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecutesASQLNon_selectQuery_", resourceCulture);
            }
        }
        
        public static string _General_ExecutesASQLSelectQuery_ {
            get {
                return ResourceManager.GetString("_General_ExecutesASQLSelectQuery_", resourceCulture);
            }
        }
        
        public static string _General_Explorer {
            get {
                return ResourceManager.GetString("_General_Explorer", resourceCulture);
            }
        }
        
        public static string _General_Export {
            get {
                return ResourceManager.GetString("_General_Export", resourceCulture);
            }
        }
        
        public static string _General_Extended {
            get {
                return ResourceManager.GetString("_General_Extended", resourceCulture);
            }
        }
        
        public static string _General_Extensions {
            get {
                return ResourceManager.GetString("_General_Extensions", resourceCulture);
            }
        }
        
        public static string _General_FadeOut {
            get {
                return ResourceManager.GetString("_General_FadeOut", resourceCulture);
            }
        }
        
        public static string _General_FatalErrorOccurredDuringProcessing_0_Error_1_2_ {
            get {
                return ResourceManager.GetString("_General_FatalErrorOccurredDuringProcessing_0_Error_1_2_", resourceCulture);
            }
        }
        
        public static string _General_Feedback {
            get {
                return ResourceManager.GetString("_General_Feedback", resourceCulture);
            }
        }
        
        public static string _General_FetchingUsersFromBox_ {
            get {
                return ResourceManager.GetString("_General_FetchingUsersFromBox_", resourceCulture);
            }
        }
        
        public static string _General_File {
            get {
                return ResourceManager.GetString("_General_File", resourceCulture);
            }
        }
        
        public static string _General_FilePath {
            get {
                return ResourceManager.GetString("_General_FilePath", resourceCulture);
            }
        }
        
        public static string _General_FilledBarColor {
            get {
                return ResourceManager.GetString("_General_FilledBarColor", resourceCulture);
            }
        }
        
        public static string _General_FilledBarColorIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_FilledBarColorIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_Filter {
            get {
                return ResourceManager.GetString("_General_Filter", resourceCulture);
            }
        }
        
        public static string _General_FilterByDate_timeColumns {
            get {
                return ResourceManager.GetString("_General_FilterByDate_timeColumns", resourceCulture);
            }
        }
        
        public static string _General_Find {
            get {
                return ResourceManager.GetString("_General_Find", resourceCulture);
            }
        }
        
        public static string _General_Find_1 {
            get {
                return ResourceManager.GetString("_General_Find_1", resourceCulture);
            }
        }
        
        public static string _General_FindNext {
            get {
                return ResourceManager.GetString("_General_FindNext", resourceCulture);
            }
        }
        
        public static string _General_FindOptions {
            get {
                return ResourceManager.GetString("_General_FindOptions", resourceCulture);
            }
        }
        
        public static string _General_FindValue {
            get {
                return ResourceManager.GetString("_General_FindValue", resourceCulture);
            }
        }
        
        public static string _General_FindWhat {
            get {
                return ResourceManager.GetString("_General_FindWhat", resourceCulture);
            }
        }
        
        public static string _General_FirstRow {
            get {
                return ResourceManager.GetString("_General_FirstRow", resourceCulture);
            }
        }
        
        public static string _General_Font {
            get {
                return ResourceManager.GetString("_General_Font", resourceCulture);
            }
        }
        
        public static string _General_FontFamily {
            get {
                return ResourceManager.GetString("_General_FontFamily", resourceCulture);
            }
        }
        
        public static string _General_Fonts {
            get {
                return ResourceManager.GetString("_General_Fonts", resourceCulture);
            }
        }
        
        public static string _General_FontStyle {
            get {
                return ResourceManager.GetString("_General_FontStyle", resourceCulture);
            }
        }
        
        public static string _General_For {
            get {
                return ResourceManager.GetString("_General_For", resourceCulture);
            }
        }
        
        public static string _General_ForConnection {
            get {
                return ResourceManager.GetString("_General_ForConnection", resourceCulture);
            }
        }
        
        public static string _General_ForConnectionOfList {
            get {
                return ResourceManager.GetString("_General_ForConnectionOfList", resourceCulture);
            }
        }
        
        public static string _General_ForControls {
            get {
                return ResourceManager.GetString("_General_ForControls", resourceCulture);
            }
        }
        
        public static string _General_Format {
            get {
                return ResourceManager.GetString("_General_Format", resourceCulture);
            }
        }
        
        public static string _General_FormatIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_FormatIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
        
        public static string _General_Formats {
            get {
                return ResourceManager.GetString("_General_Formats", resourceCulture);
            }
        }
        
        public static string _General_Frame {
            get {
                return ResourceManager.GetString("_General_Frame", resourceCulture);
            }
        }
        
        public static string _General_From {
            get {
                return ResourceManager.GetString("_General_From", resourceCulture);
            }
        }
        
        public static string _General_FromFirst_LastRow {
            get {
                return ResourceManager.GetString("_General_FromFirst_LastRow", resourceCulture);
            }
        }
        
        public static string _General_FromFirstRow {
            get {
                return ResourceManager.GetString("_General_FromFirstRow", resourceCulture);
            }
        }
        
        public static string _General_FromLastRow {
            get {
                return ResourceManager.GetString("_General_FromLastRow", resourceCulture);
            }
        }
        
        public static string _General_FromList {
            get {
                return ResourceManager.GetString("_General_FromList", resourceCulture);
            }
        }
        
        public static string _General_Functions_1_2 {
            get {
                return ResourceManager.GetString("_General_Functions_1_2", resourceCulture);
            }
        }
        
        public static string _General_FUNCTIONS_2 {
            get {
                return ResourceManager.GetString("_General_FUNCTIONS_2", resourceCulture);
            }
        }
        
        public static string _General_FunctionScriptParameters {
            get {
                return ResourceManager.GetString("_General_FunctionScriptParameters", resourceCulture);
            }
        }
        
        public static string _General_Funnel {
            get {
                return ResourceManager.GetString("_General_Funnel", resourceCulture);
            }
        }
        
        public static string _General_FürDenDatablockNummer {
            get {
                return ResourceManager.GetString("_General_FürDenDatablockNummer", resourceCulture);
            }
        }
        
        public static string _General_FürsProgramm {
            get {
                return ResourceManager.GetString("_General_FürsProgramm", resourceCulture);
            }
        }
        
        public static string _General_General {
            get {
                return ResourceManager.GetString("_General_General", resourceCulture);
            }
        }
        
        public static string _General_German {
            get {
                return ResourceManager.GetString("_General_German", resourceCulture);
            }
        }
        
        public static string _General_Get_0_Parameter_1_ {
            get {
                return ResourceManager.GetString("_General_Get_0_Parameter_1_", resourceCulture);
            }
        }
        
        public static string _General_Get_0_Variable {
            get {
                return ResourceManager.GetString("_General_Get_0_Variable", resourceCulture);
            }
        }
        
        public static string _General_Get_1 {
            get {
                return ResourceManager.GetString("_General_Get_1", resourceCulture);
            }
        }
        
        public static string _General_Get_2 {
            get {
                return ResourceManager.GetString("_General_Get_2", resourceCulture);
            }
        }
        
        public static string _General_GetActiveIPAddress {
            get {
                return ResourceManager.GetString("_General_GetActiveIPAddress", resourceCulture);
            }
        }
        
        public static string _General_GetActiveIPAddress_1 {
            get {
                return ResourceManager.GetString("_General_GetActiveIPAddress_1", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_Connected {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_Connected", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_Connected_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_Connected_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInListItemOnEdgeBox_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInListItemOnEdgeBox_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanParameter_0_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanValue {
            get {
                return ResourceManager.GetString("_General_GetBooleanValue", resourceCulture);
            }
        }
        
        public static string _General_GetBooleanVariable_ {
            get {
                return ResourceManager.GetString("_General_GetBooleanVariable_", resourceCulture);
            }
        }
        
        public static string _General_GetCellText {
            get {
                return ResourceManager.GetString("_General_GetCellText", resourceCulture);
            }
        }
        
        public static string _General_GetColorFromHEXCode {
            get {
                return ResourceManager.GetString("_General_GetColorFromHEXCode", resourceCulture);
            }
        }
        
        public static string _General_GetColumn {
            get {
                return ResourceManager.GetString("_General_GetColumn", resourceCulture);
            }
        }
        
        public static string _General_GetControl {
            get {
                return ResourceManager.GetString("_General_GetControl", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentRunCount {
            get {
                return ResourceManager.GetString("_General_GetCurrentRunCount", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentScreenIndex {
            get {
                return ResourceManager.GetString("_General_GetCurrentScreenIndex", resourceCulture);
            }
        }
        
        public static string _General_GetCurrentScreenName {
            get {
                return ResourceManager.GetString("_General_GetCurrentScreenName", resourceCulture);
            }
        }
        
        public static string _General_GetDatetime {
            get {
                return ResourceManager.GetString("_General_GetDatetime", resourceCulture);
            }
        }
        
        public static string _General_GetDatetimeInTheGivenFormat_ {
            get {
                return ResourceManager.GetString("_General_GetDatetimeInTheGivenFormat_", resourceCulture);
            }
        }
        
        public static string _General_GetDatetimeWithFormat {
            get {
                return ResourceManager.GetString("_General_GetDatetimeWithFormat", resourceCulture);
            }
        }
        
        public static string _General_GetDefaultPrinter {
            get {
                return ResourceManager.GetString("_General_GetDefaultPrinter", resourceCulture);
            }
        }
        
        public static string _General_GetDefaultPrinterBlock {
            get {
                return ResourceManager.GetString("_General_GetDefaultPrinterBlock", resourceCulture);
            }
        }
        
        public static string _General_GetHelp {
            get {
                return ResourceManager.GetString("_General_GetHelp", resourceCulture);
            }
        }
        
        public static string _General_GetHostname {
            get {
                return ResourceManager.GetString("_General_GetHostname", resourceCulture);
            }
        }
        
        public static string _General_GetHostname_1 {
            get {
                return ResourceManager.GetString("_General_GetHostname_1", resourceCulture);
            }
        }
        
        public static string _General_GetIndex {
            get {
                return ResourceManager.GetString("_General_GetIndex", resourceCulture);
            }
        }
        
        public static string _General_GetIndexOf {
            get {
                return ResourceManager.GetString("_General_GetIndexOf", resourceCulture);
            }
        }
        
        public static string _General_GetInputValue_ {
            get {
                return ResourceManager.GetString("_General_GetInputValue_", resourceCulture);
            }
        }
        
        public static string _General_GetIPAddressLAN {
            get {
                return ResourceManager.GetString("_General_GetIPAddressLAN", resourceCulture);
            }
        }
        
        public static string _General_GetIPAddressWiFi {
            get {
                return ResourceManager.GetString("_General_GetIPAddressWiFi", resourceCulture);
            }
        }
        
        public static string _General_GetLANIPAddress {
            get {
                return ResourceManager.GetString("_General_GetLANIPAddress", resourceCulture);
            }
        }
        
        public static string _General_GetLastIndexOf {
            get {
                return ResourceManager.GetString("_General_GetLastIndexOf", resourceCulture);
            }
        }
        
        public static string _General_GetMessageText {
            get {
                return ResourceManager.GetString("_General_GetMessageText", resourceCulture);
            }
        }
        
        public static string _General_GetMessageTimestamp {
            get {
                return ResourceManager.GetString("_General_GetMessageTimestamp", resourceCulture);
            }
        }
        
        public static string _General_GetMetadata_ {
            get {
                return ResourceManager.GetString("_General_GetMetadata_", resourceCulture);
            }
        }
        
        public static string _General_GetName {
            get {
                return ResourceManager.GetString("_General_GetName", resourceCulture);
            }
        }
        
        public static string _General_GetNumberColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetNumberColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetNumberParameter_0_ {
            get {
                return ResourceManager.GetString("_General_GetNumberParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_GetNumberParameterIndex {
            get {
                return ResourceManager.GetString("_General_GetNumberParameterIndex", resourceCulture);
            }
        }
        
        public static string _General_GetNumberValue {
            get {
                return ResourceManager.GetString("_General_GetNumberValue", resourceCulture);
            }
        }
        
        public static string _General_GetNumberVariable_ {
            get {
                return ResourceManager.GetString("_General_GetNumberVariable_", resourceCulture);
            }
        }
        
        public static string _General_GetPartOfText {
            get {
                return ResourceManager.GetString("_General_GetPartOfText", resourceCulture);
            }
        }
        
        public static string _General_GetPrinters {
            get {
                return ResourceManager.GetString("_General_GetPrinters", resourceCulture);
            }
        }
        
        public static string _General_GetProperty {
            get {
                return ResourceManager.GetString("_General_GetProperty", resourceCulture);
            }
        }
        
        public static string _General_GetRow_ {
            get {
                return ResourceManager.GetString("_General_GetRow_", resourceCulture);
            }
        }
        
        public static string _General_GetRow_1 {
            get {
                return ResourceManager.GetString("_General_GetRow_1", resourceCulture);
            }
        }
        
        public static string _General_GetRowNumber {
            get {
                return ResourceManager.GetString("_General_GetRowNumber", resourceCulture);
            }
        }
        
        public static string _General_GetRowNumber_1 {
            get {
                return ResourceManager.GetString("_General_GetRowNumber_1", resourceCulture);
            }
        }
        
        public static string _General_GetScreenCount {
            get {
                return ResourceManager.GetString("_General_GetScreenCount", resourceCulture);
            }
        }
        
        public static string _General_GetsTheCurrentViewIndexForTheControl_ {
            get {
                return ResourceManager.GetString("_General_GetsTheCurrentViewIndexForTheControl_", resourceCulture);
            }
        }
        
        public static string _General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree {
            get {
                return ResourceManager.GetString("_General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree", resourceCulture);
            }
        }
        
        public static string _General_GetsTheSelectedControl_ {
            get {
                return ResourceManager.GetString("_General_GetsTheSelectedControl_", resourceCulture);
            }
        }
        
        public static string _General_GetsTheSelectedPropertyValueOfTheSpecifiedControlInTheSpecif {
            get {
                return ResourceManager.GetString("_General_GetsTheSelectedPropertyValueOfTheSpecifiedControlInTheSpecif", resourceCulture);
            }
        }
        
        public static string _General_GetsTheVariableValue_ {
            get {
                return ResourceManager.GetString("_General_GetsTheVariableValue_", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInListItemOnEdgeBox_ID_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_ID_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInListItemOnEdgeBox_Name_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Name_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInListItemOnEdgeBox_Text {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Text", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInListItemOnEdgeBox_Text_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Text_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInListItemOnEdgeBox_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetStringColumnInTheSpecifiedList_ {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInTheSpecifiedList_", resourceCulture);
            }
        }
        
        public static string _General_GetStringParameter_0_ {
            get {
                return ResourceManager.GetString("_General_GetStringParameter_0_", resourceCulture);
            }
        }
        
        public static string _General_GetStringValue {
            get {
                return ResourceManager.GetString("_General_GetStringValue", resourceCulture);
            }
        }
        
        public static string _General_GetStringVariable_ {
            get {
                return ResourceManager.GetString("_General_GetStringVariable_", resourceCulture);
            }
        }
        
        public static string _General_GetSubstringFrom {
            get {
                return ResourceManager.GetString("_General_GetSubstringFrom", resourceCulture);
            }
        }
        
        public static string _General_GetTableCellText_ {
            get {
                return ResourceManager.GetString("_General_GetTableCellText_", resourceCulture);
            }
        }
        
        public static string _General_GetTableCellTextForColumnIndex {
            get {
                return ResourceManager.GetString("_General_GetTableCellTextForColumnIndex", resourceCulture);
            }
        }
        
        public static string _General_GetText {
            get {
                return ResourceManager.GetString("_General_GetText", resourceCulture);
            }
        }
        
        public static string _General_GetTheIndexOfTheCurrentItem_ {
            get {
                return ResourceManager.GetString("_General_GetTheIndexOfTheCurrentItem_", resourceCulture);
            }
        }
        
        public static string _General_GetTheRowIndexOfAnValueInTheList_ {
            get {
                return ResourceManager.GetString("_General_GetTheRowIndexOfAnValueInTheList_", resourceCulture);
            }
        }
        
        public static string _General_GetTheSpecifiedListElement_ {
            get {
                return ResourceManager.GetString("_General_GetTheSpecifiedListElement_", resourceCulture);
            }
        }
        
        public static string _General_GetTheSpecifiedListItem_ {
            get {
                return ResourceManager.GetString("_General_GetTheSpecifiedListItem_", resourceCulture);
            }
        }
        
        public static string _General_GetTimestamp {
            get {
                return ResourceManager.GetString("_General_GetTimestamp", resourceCulture);
            }
        }
        
        public static string _General_GetUSBTextInput {
            get {
                return ResourceManager.GetString("_General_GetUSBTextInput", resourceCulture);
            }
        }
        
        public static string _General_GetUSBTextInput_ToolTip {
            get {
                return ResourceManager.GetString("_General_GetUSBTextInput_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_GetValue {
            get {
                return ResourceManager.GetString("_General_GetValue", resourceCulture);
            }
        }
        
        public static string _General_GetVariable {
            get {
                return ResourceManager.GetString("_General_GetVariable", resourceCulture);
            }
        }
        
        public static string _General_GetVariableBlock {
            get {
                return ResourceManager.GetString("_General_GetVariableBlock", resourceCulture);
            }
        }
        
        public static string _General_GetVisibilityValue_ {
            get {
                return ResourceManager.GetString("_General_GetVisibilityValue_", resourceCulture);
            }
        }
        
        public static string _General_GetWiFiIPAddress {
            get {
                return ResourceManager.GetString("_General_GetWiFiIPAddress", resourceCulture);
            }
        }
        
        public static string _General_GHz {
            get {
                return ResourceManager.GetString("_General_GHz", resourceCulture);
            }
        }
        
        public static string _General_GlobalEvents {
            get {
                return ResourceManager.GetString("_General_GlobalEvents", resourceCulture);
            }
        }
        
        public static string _General_GoogleDocs {
            get {
                return ResourceManager.GetString("_General_GoogleDocs", resourceCulture);
            }
        }
        
        public static string _General_Green {
            get {
                return ResourceManager.GetString("_General_Green", resourceCulture);
            }
        }
        
        public static string _General_Group {
            get {
                return ResourceManager.GetString("_General_Group", resourceCulture);
            }
        }
        
        public static string _General_Group0 {
            get {
                return ResourceManager.GetString("_General_Group0", resourceCulture);
            }
        }
        
        public static string _General_GroupKey {
            get {
                return ResourceManager.GetString("_General_GroupKey", resourceCulture);
            }
        }
        
        public static string _General_GroupName {
            get {
                return ResourceManager.GetString("_General_GroupName", resourceCulture);
            }
        }
        
        public static string _General_Header {
            get {
                return ResourceManager.GetString("_General_Header", resourceCulture);
            }
        }
        
        public static string _General_HeaderFont {
            get {
                return ResourceManager.GetString("_General_HeaderFont", resourceCulture);
            }
        }
        
        public static string _General_Height {
            get {
                return ResourceManager.GetString("_General_Height", resourceCulture);
            }
        }
        
        public static string _General_HelpCenter {
            get {
                return ResourceManager.GetString("_General_HelpCenter", resourceCulture);
            }
        }
        
        public static string _General_Hexagon {
            get {
                return ResourceManager.GetString("_General_Hexagon", resourceCulture);
            }
        }
        
        public static string _General_Hide {
            get {
                return ResourceManager.GetString("_General_Hide", resourceCulture);
            }
        }
        
        public static string _General_Hide_Unhide {
            get {
                return ResourceManager.GetString("_General_Hide_Unhide", resourceCulture);
            }
        }
        
        public static string _General_HideLoadingScreen {
            get {
                return ResourceManager.GetString("_General_HideLoadingScreen", resourceCulture);
            }
        }
        
        public static string _General_High {
            get {
                return ResourceManager.GetString("_General_High", resourceCulture);
            }
        }
        
        public static string _General_HighBindingColumn {
            get {
                return ResourceManager.GetString("_General_HighBindingColumn", resourceCulture);
            }
        }
        
        public static string _General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("_General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_HorizontalScroll {
            get {
                return ResourceManager.GetString("_General_HorizontalScroll", resourceCulture);
            }
        }
        
        public static string _General_HorizontalShake {
            get {
                return ResourceManager.GetString("_General_HorizontalShake", resourceCulture);
            }
        }
        
        public static string _General_HTMLCode {
            get {
                return ResourceManager.GetString("_General_HTMLCode", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_ {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_data_sources_en_obdenix_data_sour {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_data_sources_en_obdenix_data_sour", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_data_sources_OPCUA_en_opc_ua_html {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_data_sources_OPCUA_en_opc_ua_html", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_dataflows_01_en_getting_started_htm {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_01_en_getting_started_htm", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha_1 {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha_1", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_dataflows_60_en_restrict_rows_html {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_60_en_restrict_rows_html", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_en_ {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_en_", resourceCulture);
            }
        }
        
        public static string _General_Https_help_obdenix_com_misc_en_reloadflows_html {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_misc_en_reloadflows_html", resourceCulture);
            }
        }
        
        public static string _General_Https_obdenix_com_en_ {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_", resourceCulture);
            }
        }
        
        public static string _General_Https_obdenix_com_en_obdenix_edge_ {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_obdenix_edge_", resourceCulture);
            }
        }
        
        public static string _General_Https_obdenix_com_en_support_ {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_support_", resourceCulture);
            }
        }
        
        public static string _General_Https_obdenix_com_en_tutorials_ {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_tutorials_", resourceCulture);
            }
        }
        
        public static string _General_Https_obdenix_rocks_designer_templates_en {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_rocks_designer_templates_en", resourceCulture);
            }
        }
        
        public static string _General_Icon {
            get {
                return ResourceManager.GetString("_General_Icon", resourceCulture);
            }
        }
        
        public static string _General_ID {
            get {
                return ResourceManager.GetString("_General_ID", resourceCulture);
            }
        }
        
        public static string _General_Identifier {
            get {
                return ResourceManager.GetString("_General_Identifier", resourceCulture);
            }
        }
        
        public static string _General_IdentifierIsNotDefined_ {
            get {
                return ResourceManager.GetString("_General_IdentifierIsNotDefined_", resourceCulture);
            }
        }
        
        public static string _General_If {
            get {
                return ResourceManager.GetString("_General_If", resourceCulture);
            }
        }
        
        public static string _General_If_1 {
            get {
                return ResourceManager.GetString("_General_If_1", resourceCulture);
            }
        }
        
        public static string _General_IfAValueIsTrue_ThenDoSomeStatements_ {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoSomeStatements_", resourceCulture);
            }
        }
        
        public static string _General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT", resourceCulture);
            }
        }
        
        public static string _General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT_1 {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT_1", resourceCulture);
            }
        }
        
        public static string _General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_ {
            get {
                return ResourceManager.GetString("_General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_", resourceCulture);
            }
        }
        
        public static string _General_IfElse {
            get {
                return ResourceManager.GetString("_General_IfElse", resourceCulture);
            }
        }
        
        public static string _General_Image {
            get {
                return ResourceManager.GetString("_General_Image", resourceCulture);
            }
        }
        
        public static string _General_Import {
            get {
                return ResourceManager.GetString("_General_Import", resourceCulture);
            }
        }
        
        public static string _General_In {
            get {
                return ResourceManager.GetString("_General_In", resourceCulture);
            }
        }
        
        public static string _General_InBooleanColumn {
            get {
                return ResourceManager.GetString("_General_InBooleanColumn", resourceCulture);
            }
        }
        
        public static string _General_InColumn {
            get {
                return ResourceManager.GetString("_General_InColumn", resourceCulture);
            }
        }
        
        public static string _General_IncreaseNumberVariable {
            get {
                return ResourceManager.GetString("_General_IncreaseNumberVariable", resourceCulture);
            }
        }
        
        public static string _General_Increment {
            get {
                return ResourceManager.GetString("_General_Increment", resourceCulture);
            }
        }
        
        public static string _General_IncrementANumberAndReturnTheFinalValue_ {
            get {
                return ResourceManager.GetString("_General_IncrementANumberAndReturnTheFinalValue_", resourceCulture);
            }
        }
        
        public static string _General_IncrementOrDecrementANumberAndReturnTheFinalValue_ {
            get {
                return ResourceManager.GetString("_General_IncrementOrDecrementANumberAndReturnTheFinalValue_", resourceCulture);
            }
        }
        
        public static string _General_Index {
            get {
                return ResourceManager.GetString("_General_Index", resourceCulture);
            }
        }
        
        public static string _General_IndexOf {
            get {
                return ResourceManager.GetString("_General_IndexOf", resourceCulture);
            }
        }
        
        public static string _General_IndexOf_ToolTip {
            get {
                return ResourceManager.GetString("_General_IndexOf_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_InHubList {
            get {
                return ResourceManager.GetString("_General_InHubList", resourceCulture);
            }
        }
        
        public static string _General_InitializingDeviceUpdate_ {
            get {
                return ResourceManager.GetString("_General_InitializingDeviceUpdate_", resourceCulture);
            }
        }
        
        public static string _General_InList {
            get {
                return ResourceManager.GetString("_General_InList", resourceCulture);
            }
        }
        
        public static string _General_InList_0_RemoveItemAtIndex {
            get {
                return ResourceManager.GetString("_General_InList_0_RemoveItemAtIndex", resourceCulture);
            }
        }
        
        public static string _General_InMQTTList {
            get {
                return ResourceManager.GetString("_General_InMQTTList", resourceCulture);
            }
        }
        
        public static string _General_InNumberColumn {
            get {
                return ResourceManager.GetString("_General_InNumberColumn", resourceCulture);
            }
        }
        
        public static string _General_InParameterItemGet_0_Column {
            get {
                return ResourceManager.GetString("_General_InParameterItemGet_0_Column", resourceCulture);
            }
        }
        
        public static string _General_Input {
            get {
                return ResourceManager.GetString("_General_Input", resourceCulture);
            }
        }
        
        public static string _General_InputFormats {
            get {
                return ResourceManager.GetString("_General_InputFormats", resourceCulture);
            }
        }}
}
#pragma warning restore 1591
