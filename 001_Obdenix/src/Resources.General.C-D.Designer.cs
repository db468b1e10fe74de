namespace Obdenix {
    public partial class Resources {
        
        public static string _General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI {
            get {
                return ResourceManager.GetString("_General_CannotFindCurrentMQTTPreviewData_DataTableOfLastPreviewDataI", resourceCulture);
            }
        }
        
        public static string _General_CannotFindDataTableForPreviewData {
            get {
                return ResourceManager.GetString("_General_CannotFindDataTableForPreviewData", resourceCulture);
            }
        }
        
        public static string _General_CaptureDevice {
            get {
                return ResourceManager.GetString("_General_CaptureDevice", resourceCulture);
            }
        }
        
        public static string _General_Case {
            get {
                return ResourceManager.GetString("_General_Case", resourceCulture);
            }
        }
        
        public static string _General_CellPadding {
            get {
                return ResourceManager.GetString("_General_CellPadding", resourceCulture);
            }
        }
        
        public static string _General_Center {
            get {
                return ResourceManager.GetString("_General_Center", resourceCulture);
            }
        }
        
        public static string _General_Certificate {
            get {
                return ResourceManager.GetString("_General_Certificate", resourceCulture);
            }
        }
        
        public static string _General_Change {
            get {
                return ResourceManager.GetString("_General_Change", resourceCulture);
            }
        }
        
        public static string _General_Change_2 {
            get {
                return ResourceManager.GetString("_General_Change_2", resourceCulture);
            }
        }
        
        public static string _General_ChangeColumnDataType {
            get {
                return ResourceManager.GetString("_General_ChangeColumnDataType", resourceCulture);
            }
        }
        
        public static string _General_ChangeLimit {
            get {
                return ResourceManager.GetString("_General_ChangeLimit", resourceCulture);
            }
        }
        
        public static string _General_ChangeNumberVariable {
            get {
                return ResourceManager.GetString("_General_ChangeNumberVariable", resourceCulture);
            }
        }
        
        public static string _General_ChangePassword {
            get {
                return ResourceManager.GetString("_General_ChangePassword", resourceCulture);
            }
        }
        
        public static string _General_ChangeScreen {
            get {
                return ResourceManager.GetString("_General_ChangeScreen", resourceCulture);
            }
        }
        
        public static string _General_ChangeStringFormat {
            get {
                return ResourceManager.GetString("_General_ChangeStringFormat", resourceCulture);
            }
        }
        
        public static string _General_Char {
            get {
                return ResourceManager.GetString("_General_Char", resourceCulture);
            }
        }
        
        public static string _General_Chart {
            get {
                return ResourceManager.GetString("_General_Chart", resourceCulture);
            }
        }
        
        public static string _General_ChartSeriesTitle {
            get {
                return ResourceManager.GetString("_General_ChartSeriesTitle", resourceCulture);
            }
        }
        
        public static string _General_CheckBox {
            get {
                return ResourceManager.GetString("_General_CheckBox", resourceCulture);
            }
        }
        
        public static string _General_CheckIfANumberIsAnEven_Odd_Whole_Positive_OrNegativeNumber_R {
            get {
                return ResourceManager.GetString("_General_CheckIfANumberIsAnEven_Odd_Whole_Positive_OrNegativeNumber_R", resourceCulture);
            }
        }
        
        public static string _General_CheckingBox_ {
            get {
                return ResourceManager.GetString("_General_CheckingBox_", resourceCulture);
            }
        }
        
        public static string _General_CheckPressedKey {
            get {
                return ResourceManager.GetString("_General_CheckPressedKey", resourceCulture);
            }
        }
        
        public static string _General_CheckPressedKeyModifier {
            get {
                return ResourceManager.GetString("_General_CheckPressedKeyModifier", resourceCulture);
            }
        }
        
        public static string _General_ChooseAColourAtRandom_ {
            get {
                return ResourceManager.GetString("_General_ChooseAColourAtRandom_", resourceCulture);
            }
        }
        
        public static string _General_ChooseADate_ {
            get {
                return ResourceManager.GetString("_General_ChooseADate_", resourceCulture);
            }
        }
        
        public static string _General_CircularGauge {
            get {
                return ResourceManager.GetString("_General_CircularGauge", resourceCulture);
            }
        }
        
        public static string _General_CleaningUpTemporaryFiles_ {
            get {
                return ResourceManager.GetString("_General_CleaningUpTemporaryFiles_", resourceCulture);
            }
        }
        
        public static string _General_Clear {
            get {
                return ResourceManager.GetString("_General_Clear", resourceCulture);
            }
        }
        
        public static string _General_ClearAll {
            get {
                return ResourceManager.GetString("_General_ClearAll", resourceCulture);
            }
        }
        
        public static string _General_ClearAllItems {
            get {
                return ResourceManager.GetString("_General_ClearAllItems", resourceCulture);
            }
        }
        
        public static string _General_ClearAllRows {
            get {
                return ResourceManager.GetString("_General_ClearAllRows", resourceCulture);
            }
        }
        
        public static string _General_ClickToCopyTheLink {
            get {
                return ResourceManager.GetString("_General_ClickToCopyTheLink", resourceCulture);
            }
        }
        
        public static string _General_Client {
            get {
                return ResourceManager.GetString("_General_Client", resourceCulture);
            }
        }
        
        public static string _General_ClientID {
            get {
                return ResourceManager.GetString("_General_ClientID", resourceCulture);
            }
        }
        
        public static string _General_ClipboardEmpty_ {
            get {
                return ResourceManager.GetString("_General_ClipboardEmpty_", resourceCulture);
            }
        }
        
        public static string _General_Close {
            get {
                return ResourceManager.GetString("_General_Close", resourceCulture);
            }
        }
        
        public static string _General_CloseConnection {
            get {
                return ResourceManager.GetString("_General_CloseConnection", resourceCulture);
            }
        }
        
        public static string _General_Cloud {
            get {
                return ResourceManager.GetString("_General_Cloud", resourceCulture);
            }
        }
        
        public static string _General_Code {
            get {
                return ResourceManager.GetString("_General_Code", resourceCulture);
            }
        }
        
        public static string _General_Color {
            get {
                return ResourceManager.GetString("_General_Color", resourceCulture);
            }
        }
        
        public static string _General_Color_1 {
            get {
                return ResourceManager.GetString("_General_Color_1", resourceCulture);
            }
        }
        
        public static string _General_ColorFromHexValue {
            get {
                return ResourceManager.GetString("_General_ColorFromHexValue", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackground_ {
            get {
                return ResourceManager.GetString("_General_ColorRowBackground_", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackground_1 {
            get {
                return ResourceManager.GetString("_General_ColorRowBackground_1", resourceCulture);
            }
        }
        
        public static string _General_ColorRowBackgroundWithColor {
            get {
                return ResourceManager.GetString("_General_ColorRowBackgroundWithColor", resourceCulture);
            }
        }
        
        public static string _General_ColorRowText_ {
            get {
                return ResourceManager.GetString("_General_ColorRowText_", resourceCulture);
            }
        }
        
        public static string _General_ColorRowText_1 {
            get {
                return ResourceManager.GetString("_General_ColorRowText_1", resourceCulture);
            }
        }
        
        public static string _General_ColorRowTextWithColor {
            get {
                return ResourceManager.GetString("_General_ColorRowTextWithColor", resourceCulture);
            }
        }
        
        public static string _General_Colors {
            get {
                return ResourceManager.GetString("_General_Colors", resourceCulture);
            }
        }
        
        public static string _General_ColourWithRed {
            get {
                return ResourceManager.GetString("_General_ColourWithRed", resourceCulture);
            }
        }
        
        public static string _General_Column {
            get {
                return ResourceManager.GetString("_General_Column", resourceCulture);
            }
        }
        
        public static string _General_ColumnChart {
            get {
                return ResourceManager.GetString("_General_ColumnChart", resourceCulture);
            }
        }
        
        public static string _General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
        
        public static string _General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_ {
            get {
                return ResourceManager.GetString("_General_ColumnDefaultValueIsNotValidForStep_0_OfDataflowElement_1_", resourceCulture);
            }
        }
        
        public static string _General_ColumnDefinitionsAreNotValid_ {
            get {
                return ResourceManager.GetString("_General_ColumnDefinitionsAreNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ColumnName {
            get {
                return ResourceManager.GetString("_General_ColumnName", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameAlreadyExistsInCurrentList_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameAlreadyExistsInCurrentList_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameIsMissing_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameIsMissing_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNameIsNotValid_ {
            get {
                return ResourceManager.GetString("_General_ColumnNameIsNotValid_", resourceCulture);
            }
        }
        
        public static string _General_ColumnNamesInFirstRow {
            get {
                return ResourceManager.GetString("_General_ColumnNamesInFirstRow", resourceCulture);
            }
        }
        
        public static string _General_ColumnRangeChart {
            get {
                return ResourceManager.GetString("_General_ColumnRangeChart", resourceCulture);
            }
        }
        
        public static string _General_Columns {
            get {
                return ResourceManager.GetString("_General_Columns", resourceCulture);
            }
        }
        
        public static string _General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_ {
            get {
                return ResourceManager.GetString("_General_ColumnsMustNotBeEmpty_HaveYouLoadedDataFromTheSource_", resourceCulture);
            }
        }
        
        public static string _General_ColumnThreshold {
            get {
                return ResourceManager.GetString("_General_ColumnThreshold", resourceCulture);
            }
        }
        
        public static string _General_Common {
            get {
                return ResourceManager.GetString("_General_Common", resourceCulture);
            }
        }
        
        public static string _General_CompletedWithErrors_ {
            get {
                return ResourceManager.GetString("_General_CompletedWithErrors_", resourceCulture);
            }
        }
        
        public static string _General_ComponentName {
            get {
                return ResourceManager.GetString("_General_ComponentName", resourceCulture);
            }
        }
        
        public static string _General_ConditionalFormatting {
            get {
                return ResourceManager.GetString("_General_ConditionalFormatting", resourceCulture);
            }
        }
        
        public static string _General_ConectionSecuritySettings {
            get {
                return ResourceManager.GetString("_General_ConectionSecuritySettings", resourceCulture);
            }
        }
        
        public static string _General_ConectionSettings {
            get {
                return ResourceManager.GetString("_General_ConectionSettings", resourceCulture);
            }
        }
        
        public static string _General_ConfirmPassword {
            get {
                return ResourceManager.GetString("_General_ConfirmPassword", resourceCulture);
            }
        }
        
        public static string _General_Connect {
            get {
                return ResourceManager.GetString("_General_Connect", resourceCulture);
            }
        }
        
        public static string _General_Connect_1_2_3 {
            get {
                return ResourceManager.GetString("_General_Connect_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_Connected {
            get {
                return ResourceManager.GetString("_General_Connected", resourceCulture);
            }
        }
        
        public static string _General_Connecting_ {
            get {
                return ResourceManager.GetString("_General_Connecting_", resourceCulture);
            }
        }
        
        public static string _General_Connection {
            get {
                return ResourceManager.GetString("_General_Connection", resourceCulture);
            }
        }
        
        public static string _General_Connection_ID {
            get {
                return ResourceManager.GetString("_General_Connection_ID", resourceCulture);
            }
        }
        
        public static string _General_Connections {
            get {
                return ResourceManager.GetString("_General_Connections", resourceCulture);
            }
        }
        
        public static string _General_ConnectionString {
            get {
                return ResourceManager.GetString("_General_ConnectionString", resourceCulture);
            }
        }
        
        public static string _General_ConnectionTest {
            get {
                return ResourceManager.GetString("_General_ConnectionTest", resourceCulture);
            }
        }
        
        public static string _General_ConnectionTo_0_HasFailed {
            get {
                return ResourceManager.GetString("_General_ConnectionTo_0_HasFailed", resourceCulture);
            }
        }
        
        public static string _General_ConnectToADataSource {
            get {
                return ResourceManager.GetString("_General_ConnectToADataSource", resourceCulture);
            }
        }
        
        public static string _General_ConstrainANumberToBeBetweenTheSpecifiedLimits_inclusive_ {
            get {
                return ResourceManager.GetString("_General_ConstrainANumberToBeBetweenTheSpecifiedLimits_inclusive_", resourceCulture);
            }
        }
        
        public static string _General_Constrains {
            get {
                return ResourceManager.GetString("_General_Constrains", resourceCulture);
            }
        }
        
        public static string _General_ConstrainVariableToCertainValues {
            get {
                return ResourceManager.GetString("_General_ConstrainVariableToCertainValues", resourceCulture);
            }
        }
        
        public static string _General_Contain {
            get {
                return ResourceManager.GetString("_General_Contain", resourceCulture);
            }
        }
        
        public static string _General_Contains {
            get {
                return ResourceManager.GetString("_General_Contains", resourceCulture);
            }
        }
        
        public static string _General_Contains_1 {
            get {
                return ResourceManager.GetString("_General_Contains_1", resourceCulture);
            }
        }
        
        public static string _General_Contains_ToolTip {
            get {
                return ResourceManager.GetString("_General_Contains_ToolTip", resourceCulture);
            }
        }
        
        public static string _General_Continue {
            get {
                return ResourceManager.GetString("_General_Continue", resourceCulture);
            }
        }
        
        public static string _General_Contrain {
            get {
                return ResourceManager.GetString("_General_Contrain", resourceCulture);
            }
        }
        
        public static string _General_Control0 {
            get {
                return ResourceManager.GetString("_General_Control0", resourceCulture);
            }
        }
        
        public static string _General_CONTROLS {
            get {
                return ResourceManager.GetString("_General_CONTROLS", resourceCulture);
            }
        }
        
        public static string _General_CONTROLS_1 {
            get {
                return ResourceManager.GetString("_General_CONTROLS_1", resourceCulture);
            }
        }
        
        public static string _General_Controls_1_2 {
            get {
                return ResourceManager.GetString("_General_Controls_1_2", resourceCulture);
            }
        }
        
        public static string _General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort {
            get {
                return ResourceManager.GetString("_General_ControlWhetherVoltageShouldBeAppliedToVoutOfThePort", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValue_numberOrBoolean_ToString_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValue_numberOrBoolean_ToString_", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValue_stringOrBoolean_ToNumber_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValue_stringOrBoolean_ToNumber_", resourceCulture);
            }
        }
        
        public static string _General_ConvertInputValueToString_ {
            get {
                return ResourceManager.GetString("_General_ConvertInputValueToString_", resourceCulture);
            }
        }
        
        public static string _General_ConvertToCheckBox {
            get {
                return ResourceManager.GetString("_General_ConvertToCheckBox", resourceCulture);
            }
        }
        
        public static string _General_ConvertToCircularGauge {
            get {
                return ResourceManager.GetString("_General_ConvertToCircularGauge", resourceCulture);
            }
        }
        
        public static string _General_ConvertToLinearGauge {
            get {
                return ResourceManager.GetString("_General_ConvertToLinearGauge", resourceCulture);
            }
        }
        
        public static string _General_ConvertToNumber {
            get {
                return ResourceManager.GetString("_General_ConvertToNumber", resourceCulture);
            }
        }
        
        public static string _General_ConvertToString {
            get {
                return ResourceManager.GetString("_General_ConvertToString", resourceCulture);
            }
        }
        
        public static string _General_ConvertToStyledList {
            get {
                return ResourceManager.GetString("_General_ConvertToStyledList", resourceCulture);
            }
        }
        
        public static string _General_ConvertToStyledTile {
            get {
                return ResourceManager.GetString("_General_ConvertToStyledTile", resourceCulture);
            }
        }
        
        public static string _General_ConvertToText {
            get {
                return ResourceManager.GetString("_General_ConvertToText", resourceCulture);
            }
        }
        
        public static string _General_ConvertToToggleSwitch {
            get {
                return ResourceManager.GetString("_General_ConvertToToggleSwitch", resourceCulture);
            }
        }
        
        public static string _General_Copy {
            get {
                return ResourceManager.GetString("_General_Copy", resourceCulture);
            }
        }
        
        public static string _General_CopyConditionalFormatting {
            get {
                return ResourceManager.GetString("_General_CopyConditionalFormatting", resourceCulture);
            }
        }
        
        public static string _General_CopyForDescription {
            get {
                return ResourceManager.GetString("_General_CopyForDescription", resourceCulture);
            }
        }
        
        public static string _General_CopyingUsersAndRolesTo_0_ {
            get {
                return ResourceManager.GetString("_General_CopyingUsersAndRolesTo_0_", resourceCulture);
            }
        }
        
        public static string _General_CopyStyle {
            get {
                return ResourceManager.GetString("_General_CopyStyle", resourceCulture);
            }
        }
        
        public static string _General_CopyTemplate {
            get {
                return ResourceManager.GetString("_General_CopyTemplate", resourceCulture);
            }
        }
        
        public static string _General_CopyToClipboard {
            get {
                return ResourceManager.GetString("_General_CopyToClipboard", resourceCulture);
            }
        }
        
        public static string _General_CopyWithQueries {
            get {
                return ResourceManager.GetString("_General_CopyWithQueries", resourceCulture);
            }
        }
        
        public static string _General_CornerRadius {
            get {
                return ResourceManager.GetString("_General_CornerRadius", resourceCulture);
            }
        }
        
        public static string _General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou {
            get {
                return ResourceManager.GetString("_General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou", resourceCulture);
            }
        }
        
        public static string _General_CouldNotConnect_ {
            get {
                return ResourceManager.GetString("_General_CouldNotConnect_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_ {
            get {
                return ResourceManager.GetString("_General_CouldNotGenerateUniqueTitle_MaxAmountOfTitles_0_Reached_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotInsert_ClipboardDidNotContainUsefulData_ {
            get {
                return ResourceManager.GetString("_General_CouldNotInsert_ClipboardDidNotContainUsefulData_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadConnection_ConnectionNotFound_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadConnection_ConnectionNotFound_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotLoadTheConnection_ {
            get {
                return ResourceManager.GetString("_General_CouldNotLoadTheConnection_", resourceCulture);
            }
        }
        
        public static string _General_CouldNotPasteData_ {
            get {
                return ResourceManager.GetString("_General_CouldNotPasteData_", resourceCulture);
            }
        }
        
        public static string _General_Count {
            get {
                return ResourceManager.GetString("_General_Count", resourceCulture);
            }
        }
        
        public static string _General_Count_1 {
            get {
                return ResourceManager.GetString("_General_Count_1", resourceCulture);
            }
        }
        
        public static string _General_CountDistinct {
            get {
                return ResourceManager.GetString("_General_CountDistinct", resourceCulture);
            }
        }
        
        public static string _General_CountHowManyTimesSomeTextOccursWithinSomeOtherText_ {
            get {
                return ResourceManager.GetString("_General_CountHowManyTimesSomeTextOccursWithinSomeOtherText_", resourceCulture);
            }
        }
        
        public static string _General_CountItemsInList {
            get {
                return ResourceManager.GetString("_General_CountItemsInList", resourceCulture);
            }
        }
        
        public static string _General_CountItemsOf {
            get {
                return ResourceManager.GetString("_General_CountItemsOf", resourceCulture);
            }
        }
        
        public static string _General_CountWith {
            get {
                return ResourceManager.GetString("_General_CountWith", resourceCulture);
            }
        }
        
        public static string _General_Create {
            get {
                return ResourceManager.GetString("_General_Create", resourceCulture);
            }
        }
        
        public static string _General_Create_boolean_ {
            get {
                return ResourceManager.GetString("_General_Create_boolean_", resourceCulture);
            }
        }
        
        public static string _General_Create_Get_0_ {
            get {
                return ResourceManager.GetString("_General_Create_Get_0_", resourceCulture);
            }
        }
        
        public static string _General_Create_getVariable_ {
            get {
                return ResourceManager.GetString("_General_Create_getVariable_", resourceCulture);
            }
        }
        
        public static string _General_Create_number_ {
            get {
                return ResourceManager.GetString("_General_Create_number_", resourceCulture);
            }
        }
        
        public static string _General_Create_Set_0_ {
            get {
                return ResourceManager.GetString("_General_Create_Set_0_", resourceCulture);
            }
        }
        
        public static string _General_Create_setVariable_ {
            get {
                return ResourceManager.GetString("_General_Create_setVariable_", resourceCulture);
            }
        }
        
        public static string _General_Create_string_ {
            get {
                return ResourceManager.GetString("_General_Create_string_", resourceCulture);
            }
        }
        
        public static string _General_CreateAColourWithTheSpecifiedAmountOfRed_Green_AndBlue_AllVa {
            get {
                return ResourceManager.GetString("_General_CreateAColourWithTheSpecifiedAmountOfRed_Green_AndBlue_AllVa", resourceCulture);
            }
        }
        
        public static string _General_CreateANumberByJoiningTogetherAnyNumberOfItems_ {
            get {
                return ResourceManager.GetString("_General_CreateANumberByJoiningTogetherAnyNumberOfItems_", resourceCulture);
            }
        }
        
        public static string _General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_ {
            get {
                return ResourceManager.GetString("_General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_", resourceCulture);
            }
        }
        
        public static string _General_CreateBrushFromHexValue_AACCFF_ {
            get {
                return ResourceManager.GetString("_General_CreateBrushFromHexValue_AACCFF_", resourceCulture);
            }
        }
        
        public static string _General_CreateBrushFromSelectedColor_ {
            get {
                return ResourceManager.GetString("_General_CreateBrushFromSelectedColor_", resourceCulture);
            }
        }
        
        public static string _General_CreateComponent {
            get {
                return ResourceManager.GetString("_General_CreateComponent", resourceCulture);
            }
        }
        
        public static string _General_CreateConnection {
            get {
                return ResourceManager.GetString("_General_CreateConnection", resourceCulture);
            }
        }
        
        public static string _General_CreateDate {
            get {
                return ResourceManager.GetString("_General_CreateDate", resourceCulture);
            }
        }
        
        public static string _General_CreateNew {
            get {
                return ResourceManager.GetString("_General_CreateNew", resourceCulture);
            }
        }
        
        public static string _General_CreateNumber {
            get {
                return ResourceManager.GetString("_General_CreateNumber", resourceCulture);
            }
        }
        
        public static string _General_CreateNumberWith {
            get {
                return ResourceManager.GetString("_General_CreateNumberWith", resourceCulture);
            }
        }
        
        public static string _General_CreateOppositeBlock {
            get {
                return ResourceManager.GetString("_General_CreateOppositeBlock", resourceCulture);
            }
        }
        
        public static string _General_CreateTextWith {
            get {
                return ResourceManager.GetString("_General_CreateTextWith", resourceCulture);
            }
        }
        
        public static string _General_CreatingVisualization_ {
            get {
                return ResourceManager.GetString("_General_CreatingVisualization_", resourceCulture);
            }
        }
        
        public static string _General_CurrentPassword {
            get {
                return ResourceManager.GetString("_General_CurrentPassword", resourceCulture);
            }
        }
        
        public static string _General_CurrentViewItemAndItsControls_ {
            get {
                return ResourceManager.GetString("_General_CurrentViewItemAndItsControls_", resourceCulture);
            }
        }
        
        public static string _General_Custom {
            get {
                return ResourceManager.GetString("_General_Custom", resourceCulture);
            }
        }
        
        public static string _General_Customize {
            get {
                return ResourceManager.GetString("_General_Customize", resourceCulture);
            }
        }
        
        public static string _General_Data {
            get {
                return ResourceManager.GetString("_General_Data", resourceCulture);
            }
        }
        
        public static string _General_Data_1_2 {
            get {
                return ResourceManager.GetString("_General_Data_1_2", resourceCulture);
            }
        }
        
        public static string _General_DATA_1_2_3 {
            get {
                return ResourceManager.GetString("_General_DATA_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_Data_Resource {
            get {
                return ResourceManager.GetString("_General_Data_Resource", resourceCulture);
            }
        }
        
        public static string _General_Data_Text {
            get {
                return ResourceManager.GetString("_General_Data_Text", resourceCulture);
            }
        }
        
        public static string _General_Data_Value {
            get {
                return ResourceManager.GetString("_General_Data_Value", resourceCulture);
            }
        }
        
        public static string _General_DataAggregation {
            get {
                return ResourceManager.GetString("_General_DataAggregation", resourceCulture);
            }
        }
        
        public static string _General_Database {
            get {
                return ResourceManager.GetString("_General_Database", resourceCulture);
            }
        }
        
        public static string _General_DataBlock {
            get {
                return ResourceManager.GetString("_General_DataBlock", resourceCulture);
            }
        }
        
        public static string _General_Dataflow {
            get {
                return ResourceManager.GetString("_General_Dataflow", resourceCulture);
            }
        }
        
        public static string _General_DataflowName {
            get {
                return ResourceManager.GetString("_General_DataflowName", resourceCulture);
            }
        }
        
        public static string _General_DataflowParameter {
            get {
                return ResourceManager.GetString("_General_DataflowParameter", resourceCulture);
            }
        }
        
        public static string _General_Dataflows {
            get {
                return ResourceManager.GetString("_General_Dataflows", resourceCulture);
            }
        }
        
        public static string _General_DataFormat {
            get {
                return ResourceManager.GetString("_General_DataFormat", resourceCulture);
            }
        }
        
        public static string _General_DataOfTheCurrentMessage_ {
            get {
                return ResourceManager.GetString("_General_DataOfTheCurrentMessage_", resourceCulture);
            }
        }
        
        public static string _General_DataSource {
            get {
                return ResourceManager.GetString("_General_DataSource", resourceCulture);
            }
        }
        
        public static string _General_DataSourceColumn {
            get {
                return ResourceManager.GetString("_General_DataSourceColumn", resourceCulture);
            }
        }
        
        public static string _General_DataSourceName {
            get {
                return ResourceManager.GetString("_General_DataSourceName", resourceCulture);
            }
        }
        
        public static string _General_DataSourcesOfThePackageExplorer {
            get {
                return ResourceManager.GetString("_General_DataSourcesOfThePackageExplorer", resourceCulture);
            }
        }
        
        public static string _General_DataType_1_2_3 {
            get {
                return ResourceManager.GetString("_General_DataType_1_2_3", resourceCulture);
            }
        }
        
        public static string _General_DataType_1_2_3_4 {
            get {
                return ResourceManager.GetString("_General_DataType_1_2_3_4", resourceCulture);
            }
        }
        
        public static string _General_DataValidation {
            get {
                return ResourceManager.GetString("_General_DataValidation", resourceCulture);
            }
        }
        
        public static string _General_Date {
            get {
                return ResourceManager.GetString("_General_Date", resourceCulture);
            }
        }
        
        public static string _General_DatePicker {
            get {
                return ResourceManager.GetString("_General_DatePicker", resourceCulture);
            }
        }
        
        public static string _General_DateTimeColumn {
            get {
                return ResourceManager.GetString("_General_DateTimeColumn", resourceCulture);
            }
        }
        
        public static string _General_Deactivate {
            get {
                return ResourceManager.GetString("_General_Deactivate", resourceCulture);
            }
        }
        
        public static string _General_Debug {
            get {
                return ResourceManager.GetString("_General_Debug", resourceCulture);
            }
        }
        
        public static string _General_Decrement {
            get {
                return ResourceManager.GetString("_General_Decrement", resourceCulture);
            }
        }
        
        public static string _General_DecryptVisualization {
            get {
                return ResourceManager.GetString("_General_DecryptVisualization", resourceCulture);
            }
        }
        
        public static string _General_Default {
            get {
                return ResourceManager.GetString("_General_Default", resourceCulture);
            }
        }
        
        public static string _General_Default_1 {
            get {
                return ResourceManager.GetString("_General_Default_1", resourceCulture);
            }
        }
        
        public static string _General_DefaultCameraIndex {
            get {
                return ResourceManager.GetString("_General_DefaultCameraIndex", resourceCulture);
            }
        }
        
        public static string _General_DefaultGateway {
            get {
                return ResourceManager.GetString("_General_DefaultGateway", resourceCulture);
            }
        }
        
        public static string _General_DefaultValue {
            get {
                return ResourceManager.GetString("_General_DefaultValue", resourceCulture);
            }
        }
        
        public static string _General_DefineColumnName_ {
            get {
                return ResourceManager.GetString("_General_DefineColumnName_", resourceCulture);
            }
        }
        
        public static string _General_DefineInputValuesForAllFields {
            get {
                return ResourceManager.GetString("_General_DefineInputValuesForAllFields", resourceCulture);
            }
        }
        
        public static string _General_DefinesAConnectionToAnOracleServer_ {
            get {
                return ResourceManager.GetString("_General_DefinesAConnectionToAnOracleServer_", resourceCulture);
            }
        }
        
        public static string _General_Delay_ms_ {
            get {
                return ResourceManager.GetString("_General_Delay_ms_", resourceCulture);
            }
        }
        
        public static string _General_Delete {
            get {
                return ResourceManager.GetString("_General_Delete", resourceCulture);
            }
        }
        
        public static string _General_DeleteBlock {
            get {
                return ResourceManager.GetString("_General_DeleteBlock", resourceCulture);
            }
        }
        
        public static string _General_DeleteBlock_1 {
            get {
                return ResourceManager.GetString("_General_DeleteBlock_1", resourceCulture);
            }
        }
        
        public static string _General_DeleteComponent {
            get {
                return ResourceManager.GetString("_General_DeleteComponent", resourceCulture);
            }
        }
        
        public static string _General_DeleteCondition {
            get {
                return ResourceManager.GetString("_General_DeleteCondition", resourceCulture);
            }
        }
        
        public static string _General_DeleteCurrentInput {
            get {
                return ResourceManager.GetString("_General_DeleteCurrentInput", resourceCulture);
            }
        }
        
        public static string _General_DeleteIcon {
            get {
                return ResourceManager.GetString("_General_DeleteIcon", resourceCulture);
            }
        }
        
        public static string _General_DeletingCurrentPropertyFailed_ {
            get {
                return ResourceManager.GetString("_General_DeletingCurrentPropertyFailed_", resourceCulture);
            }
        }
        
        public static string _General_DeletingVisualization_ {
            get {
                return ResourceManager.GetString("_General_DeletingVisualization_", resourceCulture);
            }
        }
        
        public static string _General_Descending {
            get {
                return ResourceManager.GetString("_General_Descending", resourceCulture);
            }
        }
        
        public static string _General_Description {
            get {
                return ResourceManager.GetString("_General_Description", resourceCulture);
            }
        }
        
        public static string _General_DetachFromComponent {
            get {
                return ResourceManager.GetString("_General_DetachFromComponent", resourceCulture);
            }
        }
        
        public static string _General_DetermineIfTheListContainsAValue_ {
            get {
                return ResourceManager.GetString("_General_DetermineIfTheListContainsAValue_", resourceCulture);
            }
        }
    }
}
