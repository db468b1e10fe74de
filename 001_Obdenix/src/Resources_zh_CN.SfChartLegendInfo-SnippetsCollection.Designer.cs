namespace Obdenix {
    /// <summary>
    ///   "zh-CN"的强类型资源类。
    /// </summary>
    public partial class Resources_zh_CN {
        
        public static string SfChartLegendInfo_IconWidthPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_IconWidthPropertyIsNotValid_", resourceCulture);
            }
        }
        public static string SfChartLegendInfo_Margin {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_Margin", resourceCulture);
            }
        }
        public static string SfChartLegendInfo_MarginPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_MarginPropertyIsNotValid_", resourceCulture);
            }
        }
        public static string SfChartLegendInfo_ShowLegend {
            get {
                return ResourceManager.GetString("SfChartLegendInfo_ShowLegend", resourceCulture);
            }
        }
        public static string SfChartNumericalAxisInfo_IntervalValueIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartNumericalAxisInfo_IntervalValueIsNotValid_", resourceCulture);
            }
        }
        public static string SfChartNumericalAxisInfo_MinimumAndMaximumValuesAreNotValid_ {
            get {
                return ResourceManager.GetString("SfChartNumericalAxisInfo_MinimumAndMaximumValuesAreNotValid_", resourceCulture);
            }
        }
        public static string SfChartScatterSeriesInfo_ScatterHeight {
            get {
                return ResourceManager.GetString("SfChartScatterSeriesInfo_ScatterHeight", resourceCulture);
            }
        }
        public static string SfChartScatterSeriesInfo_ScatterHeightPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartScatterSeriesInfo_ScatterHeightPropertyIsNotValid_", resourceCulture);
            }
        }
        public static string SfChartScatterSeriesInfo_ScatterWidth {
            get {
                return ResourceManager.GetString("SfChartScatterSeriesInfo_ScatterWidth", resourceCulture);
            }
        }
        public static string SfChartScatterSeriesInfo_ScatterWidthPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartScatterSeriesInfo_ScatterWidthPropertyIsNotValid_", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_Animation {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_Animation", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_AnimationDuration {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_AnimationDuration", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_Data {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_Data", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_EnableAnimation {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_EnableAnimation", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_ExplodeSeries {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_ExplodeSeries", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_General {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_General", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_Gridlines {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_Gridlines", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_LabelOptions {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_LabelOptions", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_LegendName {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_LegendName", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_MarkerOptions {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_MarkerOptions", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_Other {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_Other", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_ShowMarker {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_ShowMarker", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_SortBy {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_SortBy", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_SortData {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_SortData", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_SortDirection {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_SortDirection", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_Sorting {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_Sorting", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_SourcePropertyOfThe_0_Series_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_SourcePropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }
        public static string SfChartSeriesInfo_XAxisProperty_0_OfTheSeries_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartSeriesInfo_XAxisProperty_0_OfTheSeries_1_IsNotValid_", resourceCulture);
            }
        }
        public static string SfChartSeriesInfoCollection_NotAllOfTheDefinedSeriesAreCompatibleWithEachOther_Especiall {
            get {
                return ResourceManager.GetString("SfChartSeriesInfoCollection_NotAllOfTheDefinedSeriesAreCompatibleWithEachOther_Especiall", resourceCulture);
            }
        }
        public static string SfChartSeriesInfoCollection_UnableToCombinePieAndDoughnutSeriesWithOtherSeries_ {
            get {
                return ResourceManager.GetString("SfChartSeriesInfoCollection_UnableToCombinePieAndDoughnutSeriesWithOtherSeries_", resourceCulture);
            }
        }
        public static string SfChartStripLineInfo_LabelAngle {
            get {
                return ResourceManager.GetString("SfChartStripLineInfo_LabelAngle", resourceCulture);
            }
        }
        public static string SfChartStripLineInfo_LabelHorizontalAlignment {
            get {
                return ResourceManager.GetString("SfChartStripLineInfo_LabelHorizontalAlignment", resourceCulture);
            }
        }
        public static string SfChartStripLineInfo_LabelVerticalAlignment {
            get {
                return ResourceManager.GetString("SfChartStripLineInfo_LabelVerticalAlignment", resourceCulture);
            }
        }
        public static string SfChartStripLineInfo_RepeatAll {
            get {
                return ResourceManager.GetString("SfChartStripLineInfo_RepeatAll", resourceCulture);
            }
        }
        public static string SfChartStripLineInfo_RepeatUntil {
            get {
                return ResourceManager.GetString("SfChartStripLineInfo_RepeatUntil", resourceCulture);
            }
        }
        public static string SfChartTrendLineInfo_ShowOnLegend {
            get {
                return ResourceManager.GetString("SfChartTrendLineInfo_ShowOnLegend", resourceCulture);
            }
        }
        public static string SfChartTrendLineInfo_Stroke {
            get {
                return ResourceManager.GetString("SfChartTrendLineInfo_Stroke", resourceCulture);
            }
        }
        public static string SfChartTriangularSeriesInfo_ExplodeOffset {
            get {
                return ResourceManager.GetString("SfChartTriangularSeriesInfo_ExplodeOffset", resourceCulture);
            }
        }
        public static string SfChartTriangularSeriesInfo_GapRatio {
            get {
                return ResourceManager.GetString("SfChartTriangularSeriesInfo_GapRatio", resourceCulture);
            }
        }
        public static string SfChartXyDataSeriesInfo_YAxis_0_OfTheSeries_1_IsNotValid_ {
            get {
                return ResourceManager.GetString("SfChartXyDataSeriesInfo_YAxis_0_OfTheSeries_1_IsNotValid_", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_NeedleSize {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_NeedleSize", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_NeedleSizeMustNotBeNegative_ {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_NeedleSizeMustNotBeNegative_", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_ShowNeedle {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_ShowNeedle", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_StartAngle {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_StartAngle", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_StartAngleMustNotBeNegative_ {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_StartAngleMustNotBeNegative_", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_SweepAngle {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_SweepAngle", resourceCulture);
            }
        }
        public static string SfCircularGaugeInfo_SweepAngleMustNotBeNegative_ {
            get {
                return ResourceManager.GetString("SfCircularGaugeInfo_SweepAngleMustNotBeNegative_", resourceCulture);
            }
        }
        public static string SfDatePickerInfo_DatePicker {
            get {
                return ResourceManager.GetString("SfDatePickerInfo_DatePicker", resourceCulture);
            }
        }
        public static string SfGaugeInfo_ValueAlignment {
            get {
                return ResourceManager.GetString("SfGaugeInfo_ValueAlignment", resourceCulture);
            }
        }
        public static string SfSyntaxEditorEnlargedDialog_EditStatementDialog {
            get {
                return ResourceManager.GetString("SfSyntaxEditorEnlargedDialog_EditStatementDialog", resourceCulture);
            }
        }
        public static string SfSyntaxScriptEditor_DefineScript {
            get {
                return ResourceManager.GetString("SfSyntaxScriptEditor_DefineScript", resourceCulture);
            }
        }
        public static string SfTimePickerInfo_TimePicker {
            get {
                return ResourceManager.GetString("SfTimePickerInfo_TimePicker", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_InputParameters {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_InputParameters", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_MethodIdentifier {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_MethodIdentifier", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_MethodNamespaceURI {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_MethodNamespaceURI", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_ObjectIdentifier {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_ObjectIdentifier", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_ObjectNamespaceURI {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_ObjectNamespaceURI", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_OutputParameters {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_OutputParameters", resourceCulture);
            }
        }
        public static string ShowOpcUAMethodDialog_ShowOPCUAMethod {
            get {
                return ResourceManager.GetString("ShowOpcUAMethodDialog_ShowOPCUAMethod", resourceCulture);
            }
        }
        public static string SignalBlockInfo_BlockBackground {
            get {
                return ResourceManager.GetString("SignalBlockInfo_BlockBackground", resourceCulture);
            }
        }
        public static string SignalBlockInfo_BlockBorderColor {
            get {
                return ResourceManager.GetString("SignalBlockInfo_BlockBorderColor", resourceCulture);
            }
        }
        public static string SignalBlockInfo_BlockBorderRadius {
            get {
                return ResourceManager.GetString("SignalBlockInfo_BlockBorderRadius", resourceCulture);
            }
        }
        public static string SignalBlockInfo_BlockBorderThickness {
            get {
                return ResourceManager.GetString("SignalBlockInfo_BlockBorderThickness", resourceCulture);
            }
        }
        public static string SignalBlockInfo_BlockMinimumSpacing {
            get {
                return ResourceManager.GetString("SignalBlockInfo_BlockMinimumSpacing", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBackground {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBackground", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBlockDoesNotDefineAnySignals_ {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBlockDoesNotDefineAnySignals_", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBlockDoesNotDefineAnyValue_ {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBlockDoesNotDefineAnyValue_", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBorderColor {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBorderColor", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBorderPadding {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBorderPadding", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalBorderThickness {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalBorderThickness", resourceCulture);
            }
        }
        public static string SignalBlockInfo_SignalRules {
            get {
                return ResourceManager.GetString("SignalBlockInfo_SignalRules", resourceCulture);
            }
        }
        public static string SimpleBarChartInfo_BarChart {
            get {
                return ResourceManager.GetString("SimpleBarChartInfo_BarChart", resourceCulture);
            }
        }
        public static string SimpleChartInfo_SourcePropertyMustBeDefinedForTheChart_ {
            get {
                return ResourceManager.GetString("SimpleChartInfo_SourcePropertyMustBeDefinedForTheChart_", resourceCulture);
            }
        }
        public static string SimpleColumnChartInfo_ColumnChart {
            get {
                return ResourceManager.GetString("SimpleColumnChartInfo_ColumnChart", resourceCulture);
            }
        }
        public static string SimpleDoughnutChartInfo_DoughnutChart {
            get {
                return ResourceManager.GetString("SimpleDoughnutChartInfo_DoughnutChart", resourceCulture);
            }
        }
        public static string SimpleLineChartInfo_LineChart {
            get {
                return ResourceManager.GetString("SimpleLineChartInfo_LineChart", resourceCulture);
            }
        }
        public static string Sliderlnfo_KnobColor {
            get {
                return ResourceManager.GetString("Sliderlnfo_KnobColor", resourceCulture);
            }
        }
        public static string Sliderlnfo_KnobLevel {
            get {
                return ResourceManager.GetString("Sliderlnfo_KnobLevel", resourceCulture);
            }
        }
        public static string Sliderlnfo_MaximumMustBeDefinedForSlider_ {
            get {
                return ResourceManager.GetString("Sliderlnfo_MaximumMustBeDefinedForSlider_", resourceCulture);
            }
        }
        public static string Sliderlnfo_MinimumMustBeDefinedForSlider_ {
            get {
                return ResourceManager.GetString("Sliderlnfo_MinimumMustBeDefinedForSlider_", resourceCulture);
            }
        }
        public static string Sliderlnfo_MinimumMustBeLessThanMaximumForSlider_ {
            get {
                return ResourceManager.GetString("Sliderlnfo_MinimumMustBeLessThanMaximumForSlider_", resourceCulture);
            }
        }
        public static string Sliderlnfo_SnapToTick {
            get {
                return ResourceManager.GetString("Sliderlnfo_SnapToTick", resourceCulture);
            }
        }
        public static string Sliderlnfo_TickFrequency {
            get {
                return ResourceManager.GetString("Sliderlnfo_TickFrequency", resourceCulture);
            }
        }
        public static string Sliderlnfo_TickPlacement {
            get {
                return ResourceManager.GetString("Sliderlnfo_TickPlacement", resourceCulture);
            }
        }
        public static string Sliderlnfo_ValuePosition {
            get {
                return ResourceManager.GetString("Sliderlnfo_ValuePosition", resourceCulture);
            }
        }
        public static string Snippets_Collection_GetTheConnectionStateOfTheTimeserver {
            get {
                return ResourceManager.GetString("Snippets_Collection_GetTheConnectionStateOfTheTimeserver", resourceCulture);
            }
        }
        public static string Snippets_Collection_GetTimeserverState {
            get {
                return ResourceManager.GetString("Snippets_Collection_GetTimeserverState", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddDay {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddDay", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddHour {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddHour", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddMinute {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddMinute", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddMonth {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddMonth", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddNumber {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddNumber", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsADayToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsADayToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsAHourToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsAHourToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsAMinuteToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsAMinuteToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsAMonthToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsAMonthToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsANewRowWithDataOnTheEndOfTheList_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsANewRowWithDataOnTheEndOfTheList_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsASecondToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsASecondToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsAYearToALuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsAYearToALuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddSecond {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddSecond", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddsTheValueToTheDataSourceValue_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddsTheValueToTheDataSourceValue_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddToDate {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddToDate", resourceCulture);
            }
        }
        public static string SnippetsCollection_AddYear {
            get {
                return ResourceManager.GetString("SnippetsCollection_AddYear", resourceCulture);
            }
        }
        public static string SnippetsCollection_AdvancedCalculations {
            get {
                return ResourceManager.GetString("SnippetsCollection_AdvancedCalculations", resourceCulture);
            }
        }
        public static string SnippetsCollection_AktivateTheScriptAndStartExecutingIt_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AktivateTheScriptAndStartExecutingIt_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AllEdgeBoxesUsedInThisVisualisation_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AllEdgeBoxesUsedInThisVisualisation_", resourceCulture);
            }
        }
        public static string SnippetsCollection_AllParametersOfTheCurrentFunction_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AllParametersOfTheCurrentFunction_", resourceCulture);
            }
        }
        public static string SnippetsCollection_And_Or {
            get {
                return ResourceManager.GetString("SnippetsCollection_And_Or", resourceCulture);
            }
        }
        public static string SnippetsCollection_AnimatesTheControl_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_AnimatesTheControl_", resourceCulture);
            }
        }
        public static string SnippetsCollection_Append {
            get {
                return ResourceManager.GetString("SnippetsCollection_Append", resourceCulture);
            }
        }
        public static string SnippetsCollection_AppendEntry {
            get {
                return ResourceManager.GetString("SnippetsCollection_AppendEntry", resourceCulture);
            }
        }
        public static string SnippetsCollection_AppendText {
            get {
                return ResourceManager.GetString("SnippetsCollection_AppendText", resourceCulture);
            }
        }
        public static string SnippetsCollection_AppendToVariableBlock {
            get {
                return ResourceManager.GetString("SnippetsCollection_AppendToVariableBlock", resourceCulture);
            }
        }
        public static string SnippetsCollection_Azure {
            get {
                return ResourceManager.GetString("SnippetsCollection_Azure", resourceCulture);
            }
        }
        public static string SnippetsCollection_BlocksToCheckThePressedKey {
            get {
                return ResourceManager.GetString("SnippetsCollection_BlocksToCheckThePressedKey", resourceCulture);
            }
        }
        public static string SnippetsCollection_BodyTextOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_BodyTextOfTheLastMessage_", resourceCulture);
            }
        }
        public static string SnippetsCollection_BooleanValuesForAllColumns_TrueIfTheyWereRefreshedFalseOther {
            get {
                return ResourceManager.GetString("SnippetsCollection_BooleanValuesForAllColumns_TrueIfTheyWereRefreshedFalseOther", resourceCulture);
            }
        }
        public static string SnippetsCollection_CalculateDifference {
            get {
                return ResourceManager.GetString("SnippetsCollection_CalculateDifference", resourceCulture);
            }
        }
        public static string SnippetsCollection_CalculateShiftDuration {
            get {
                return ResourceManager.GetString("SnippetsCollection_CalculateShiftDuration", resourceCulture);
            }
        }
        public static string SnippetsCollection_CallMethod {
            get {
                return ResourceManager.GetString("SnippetsCollection_CallMethod", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangeCase {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangeCase", resourceCulture);
            }
        }
        public static string SnippetsCollection_Changed {
            get {
                return ResourceManager.GetString("SnippetsCollection_Changed", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangesANumberOrBooleanToAString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangesANumberOrBooleanToAString_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangesANumberWrittenAsTextToACorrectNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangesANumberWrittenAsTextToACorrectNumber_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangesTheValueToAString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangesTheValueToAString_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangeToLowercase {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangeToLowercase", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangeToUppercase {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangeToUppercase", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangeValue {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangeValue", resourceCulture);
            }
        }
        public static string SnippetsCollection_ChangeVariableBlock {
            get {
                return ResourceManager.GetString("SnippetsCollection_ChangeVariableBlock", resourceCulture);
            }
        }
        public static string SnippetsCollection_CharacterAt {
            get {
                return ResourceManager.GetString("SnippetsCollection_CharacterAt", resourceCulture);
            }
        }
        public static string SnippetsCollection_CheckTimeserver {
            get {
                return ResourceManager.GetString("SnippetsCollection_CheckTimeserver", resourceCulture);
            }
        }
        public static string SnippetsCollection_ClosesAODBCConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesAODBCConnection_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ClosesAOracleConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesAOracleConnection_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ClosesASAPConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesASAPConnection_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ClosesASQLConnection_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ClosesASQLConnection_", resourceCulture);
            }
        }
        public static string SnippetsCollection_Color_Visibility {
            get {
                return ResourceManager.GetString("SnippetsCollection_Color_Visibility", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_1", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColorsARowWithTheDefiniedTextColor_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedTextColor_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColorsARowWithTheDefiniedTextColor_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColorsARowWithTheDefiniedTextColor_1", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColumnNumberOfTheCellTapped_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColumnNumberOfTheCellTapped_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ColumnNumberOfTheCellTapped_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ColumnNumberOfTheCellTapped_1", resourceCulture);
            }
        }
        public static string SnippetsCollection_ConditionRefresh {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConditionRefresh", resourceCulture);
            }
        }
        public static string SnippetsCollection_Connected {
            get {
                return ResourceManager.GetString("SnippetsCollection_Connected", resourceCulture);
            }
        }
        public static string SnippetsCollection_Constrain {
            get {
                return ResourceManager.GetString("SnippetsCollection_Constrain", resourceCulture);
            }
        }
        public static string SnippetsCollection_ContainsPartOfText {
            get {
                return ResourceManager.GetString("SnippetsCollection_ContainsPartOfText", resourceCulture);
            }
        }
        public static string SnippetsCollection_ControlGroups {
            get {
                return ResourceManager.GetString("SnippetsCollection_ControlGroups", resourceCulture);
            }
        }
        public static string SnippetsCollection_ConvertsTheVariableValueToNumber_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertsTheVariableValueToNumber_", resourceCulture);
            }
        }
        public static string SnippetsCollection_ConvertsTheVariableValueToString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ConvertsTheVariableValueToString_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CountOfTheNumberTheTimerRunned_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountOfTheNumberTheTimerRunned_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CountOfTheNumberTheTimerRunned_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountOfTheNumberTheTimerRunned_1", resourceCulture);
            }
        }
        public static string SnippetsCollection_CountTextParts {
            get {
                return ResourceManager.GetString("SnippetsCollection_CountTextParts", resourceCulture);
            }
        }
        public static string SnippetsCollection_CreateConnection_custom_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CreateConnection_custom_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CreatesANewLuaDate_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CreatesANewLuaDate_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentLiveTileBoxAndItsControls_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentLiveTileBoxAndItsControls_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentScreen {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentScreen", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentTileAndItsControls_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTileAndItsControls_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentTime {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTime", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentTime_UTC_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentTime_UTC_", resourceCulture);
            }
        }
        public static string SnippetsCollection_CurrentValueOfAInOrOut {
            get {
                return ResourceManager.GetString("SnippetsCollection_CurrentValueOfAInOrOut", resourceCulture);
            }
        }
        public static string SnippetsCollection_CustomFunctions {
            get {
                return ResourceManager.GetString("SnippetsCollection_CustomFunctions", resourceCulture);
            }
        }
        public static string SnippetsCollection_CustomFunctions_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_CustomFunctions_1", resourceCulture);
            }
        }
        public static string SnippetsCollection_Data_Dataflows {
            get {
                return ResourceManager.GetString("SnippetsCollection_Data_Dataflows", resourceCulture);
            }
        }
    }
}
