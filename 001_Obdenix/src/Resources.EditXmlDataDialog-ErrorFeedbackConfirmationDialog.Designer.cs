namespace Obdenix {
    
    
    public partial class Resources {
        
        public static string EditXmlDataDialog_EditXMLData {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_EditXMLData", resourceCulture);
            }
        }

        public static string EditXmlDataDialog_Https_help_obdenix_com_data_sources_08_en_xml_html {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_Https_help_obdenix_com_data_sources_08_en_xml_html", resourceCulture);
            }
        }

        public static string EditXmlDataDialog_PleaseDefineAPath {
            get {
                return ResourceManager.GetString("EditXmlDataDialog_PleaseDefineAPath", resourceCulture);
            }
        }
        
        public static string EmbedVideoPlayer_ObdenixVideos {
            get {
                return ResourceManager.GetString("EmbedVideoPlayer_ObdenixVideos", resourceCulture);
            }
        }
        
        public static string EmbedVideoPlayer_WatchOnYoutube_ {
            get {
                return ResourceManager.GetString("EmbedVideoPlayer_WatchOnYoutube_", resourceCulture);
            }
        }
        
        public static string Empty_State_Aurora_png {
            get {
                return ResourceManager.GetString("Empty_State_Aurora_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Dark_png {
            get {
                return ResourceManager.GetString("Empty_State_Dark_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Indigo_png {
            get {
                return ResourceManager.GetString("Empty_State_Indigo_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Light_png {
            get {
                return ResourceManager.GetString("Empty_State_Light_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Petrol_png {
            get {
                return ResourceManager.GetString("Empty_State_Petrol_png", resourceCulture);
            }
        }
        
        public static string Empty_State_Retro_png {
            get {
                return ResourceManager.GetString("Empty_State_Retro_png", resourceCulture);
            }
        }
        
        public static string EmptyStatePanel_DoubleClickOnTheElementsInTheListOnTheRightToSelectTheBlocks {
            get {
                return ResourceManager.GetString("EmptyStatePanel_DoubleClickOnTheElementsInTheListOnTheRightToSelectTheBlocks", resourceCulture);
            }
        }
        
        public static string EmptyStatePanel_Https_help_obdenix_com_scripting_en_building_blocks_html {
            get {
                return ResourceManager.GetString("EmptyStatePanel_Https_help_obdenix_com_scripting_en_building_blocks_html", resourceCulture);
            }
        }
        
        public static string EmptyStatePanel_LearnMoreAboutObdenixBuildingBlocks {
            get {
                return ResourceManager.GetString("EmptyStatePanel_LearnMoreAboutObdenixBuildingBlocks", resourceCulture);
            }
        }
        
        public static string Enum_BackgroundImageStretches_Fill {
            get {
                return ResourceManager.GetString("Enum_BackgroundImageStretches_Fill", resourceCulture);
            }
        }
        
        public static string Enum_BackgroundImageStretches_None {
            get {
                return ResourceManager.GetString("Enum_BackgroundImageStretches_None", resourceCulture);
            }
        }
        
        public static string Enum_BacNetSubscriptionType_MultiDevices {
            get {
                return ResourceManager.GetString("Enum_BacNetSubscriptionType_MultiDevices", resourceCulture);
            }
        }
        
        public static string Enum_BacNetSubscriptionType_SingleDevice {
            get {
                return ResourceManager.GetString("Enum_BacNetSubscriptionType_SingleDevice", resourceCulture);
            }
        }
        
        public static string Enum_DragAndDropMode_Disabled {
            get {
                return ResourceManager.GetString("Enum_DragAndDropMode_Disabled", resourceCulture);
            }
        }
        
        public static string Enum_DragAndDropMode_WithinList {
            get {
                return ResourceManager.GetString("Enum_DragAndDropMode_WithinList", resourceCulture);
            }
        }
        
        public static string Enum_DragAndDropMode_WithOtherLists {
            get {
                return ResourceManager.GetString("Enum_DragAndDropMode_WithOtherLists", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_Auto {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_Auto", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_Bounce {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_Bounce", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_BounceToBottom {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_BounceToBottom", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_BounceToLeft {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_BounceToLeft", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_BounceToRight {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_BounceToRight", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_BounceToTop {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_BounceToTop", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_Fade {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_Fade", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_Move {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_Move", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_MoveToBottom {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_MoveToBottom", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_MoveToLeft {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_MoveToLeft", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_MoveToRight {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_MoveToRight", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_MoveToTop {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_MoveToTop", resourceCulture);
            }
        }
        
        public static string Enum_LiveTileInfoTransitionEffects_None {
            get {
                return ResourceManager.GetString("Enum_LiveTileInfoTransitionEffects_None", resourceCulture);
            }
        }
        
        public static string Enum_PBTextBoxInputType_Numeric {
            get {
                return ResourceManager.GetString("Enum_PBTextBoxInputType_Numeric", resourceCulture);
            }
        }
        
        public static string Enum_PBTextBoxInputType_Password {
            get {
                return ResourceManager.GetString("Enum_PBTextBoxInputType_Password", resourceCulture);
            }
        }
        
        public static string Enum_PBTextBoxInputType_Text {
            get {
                return ResourceManager.GetString("Enum_PBTextBoxInputType_Text", resourceCulture);
            }
        }
        
        public static string Enum_PdfViewMode_FitHeight {
            get {
                return ResourceManager.GetString("Enum_PdfViewMode_FitHeight", resourceCulture);
            }
        }
        
        public static string Enum_PdfViewMode_FitWidth {
            get {
                return ResourceManager.GetString("Enum_PdfViewMode_FitWidth", resourceCulture);
            }
        }
        
        public static string Enum_PdfViewMode_Zoom {
            get {
                return ResourceManager.GetString("Enum_PdfViewMode_Zoom", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_FadeOver {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_FadeOver", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_FadeOver2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_FadeOver2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_FadeOver3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_FadeOver3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromBottom {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromBottom", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromBottom2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromBottom2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromBottom3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromBottom3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromLeft {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromLeft", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromLeft2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromLeft2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromLeft3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromLeft3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromRight {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromRight", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromRight2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromRight2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromRight3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromRight3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromTop {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromTop", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromTop2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromTop2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveInFromTop3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveInFromTop3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromBottom {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromBottom2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromBottom3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromLeft {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromLeft2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromLeft3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromRight {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromRight", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromRight2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromRight2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromRight3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromRight3", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromTop {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromTop", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromTop2 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromTop2", resourceCulture);
            }
        }
        
        public static string Enum_ScreenInfoTransitionTypes_MoveOverFromTop3 {
            get {
                return ResourceManager.GetString("Enum_ScreenInfoTransitionTypes_MoveOverFromTop3", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Bottom {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Bottom", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Top {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Top", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoAdornmentsPositions_TopAndBottom {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_TopAndBottom", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoLabelPositions_Auto {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoLabelPositions_Auto", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoLabelPositions_Center {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoLabelPositions_Center", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoLabelPositions_Default {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoLabelPositions_Default", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoLabelPositions_Inner {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoLabelPositions_Inner", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentLabelInfoLabelPositions_Outer {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentLabelInfoLabelPositions_Outer", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Cross {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Cross", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Diamond {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Diamond", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Ellipse {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Ellipse", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Hexagon {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Hexagon", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_HorizontalLine {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_HorizontalLine", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_InvertedTriangle {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_InvertedTriangle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Pentagon {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Pentagon", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Plus {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Plus", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Square {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Square", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_Triangle {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_Triangle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAdornmentMarkerInfoSymbols_VerticalLine {
            get {
                return ResourceManager.GetString("Enum_SfChartAdornmentMarkerInfoSymbols_VerticalLine", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelIntersectActions_Auto {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelIntersectActions_Auto", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelIntersectActions_Hide {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelIntersectActions_Hide", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelIntersectActions_MultipleRows {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelIntersectActions_MultipleRows", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelIntersectActions_None {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelIntersectActions_None", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelPositions_Inside {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelPositions_Inside", resourceCulture);
            }
        }
        
        public static string Enum_SfChartAxisInfoLabelPositions_Outside {
            get {
                return ResourceManager.GetString("Enum_SfChartAxisInfoLabelPositions_Outside", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Auto {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Auto", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Days {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Days", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Hours {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Hours", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Milliseconds {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Milliseconds", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Minutes {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Minutes", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Months {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Months", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Seconds {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Seconds", resourceCulture);
            }
        }
        
        public static string Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Years {
            get {
                return ResourceManager.GetString("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Years", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFinancialSeriesInfoComparisonModes_Close {
            get {
                return ResourceManager.GetString("Enum_SfChartFinancialSeriesInfoComparisonModes_Close", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFinancialSeriesInfoComparisonModes_High {
            get {
                return ResourceManager.GetString("Enum_SfChartFinancialSeriesInfoComparisonModes_High", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFinancialSeriesInfoComparisonModes_Low {
            get {
                return ResourceManager.GetString("Enum_SfChartFinancialSeriesInfoComparisonModes_Low", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFinancialSeriesInfoComparisonModes_None {
            get {
                return ResourceManager.GetString("Enum_SfChartFinancialSeriesInfoComparisonModes_None", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFinancialSeriesInfoComparisonModes_Open {
            get {
                return ResourceManager.GetString("Enum_SfChartFinancialSeriesInfoComparisonModes_Open", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFunnelSeriesInfoModes_ValueIsHeight {
            get {
                return ResourceManager.GetString("Enum_SfChartFunnelSeriesInfoModes_ValueIsHeight", resourceCulture);
            }
        }
        
        public static string Enum_SfChartFunnelSeriesInfoModes_ValueIsWidth {
            get {
                return ResourceManager.GetString("Enum_SfChartFunnelSeriesInfoModes_ValueIsWidth", resourceCulture);
            }
        }
        
        public static string Enum_SfChartPyramidSeriesInfoModes_Linear {
            get {
                return ResourceManager.GetString("Enum_SfChartPyramidSeriesInfoModes_Linear", resourceCulture);
            }
        }
        
        public static string Enum_SfChartPyramidSeriesInfoModes_Surface {
            get {
                return ResourceManager.GetString("Enum_SfChartPyramidSeriesInfoModes_Surface", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Circle {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Circle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Cross {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Cross", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Diamond {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Diamond", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_InvertedTriangle {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_InvertedTriangle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_None {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_None", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Pentagon {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Pentagon", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Rectangle {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Rectangle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_SeriesType {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_SeriesType", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_StraightLine {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_StraightLine", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoLegendIconTypes_Triangle {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoLegendIconTypes_Triangle", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Default {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Default", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_1 {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_1", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_2 {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_2", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_3 {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_3", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_4 {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_4", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_2_1 {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_2_1", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoTrendLineTypes_Exponential {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoTrendLineTypes_Exponential", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoTrendLineTypes_Linear {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoTrendLineTypes_Linear", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoTrendLineTypes_Logarithmic {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoTrendLineTypes_Logarithmic", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoTrendLineTypes_Polynomial {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoTrendLineTypes_Polynomial", resourceCulture);
            }
        }
        
        public static string Enum_SfChartSeriesInfoTrendLineTypes_Power {
            get {
                return ResourceManager.GetString("Enum_SfChartSeriesInfoTrendLineTypes_Power", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoKnobLevels_Level1 {
            get {
                return ResourceManager.GetString("Enum_SliderInfoKnobLevels_Level1", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoKnobLevels_Level2 {
            get {
                return ResourceManager.GetString("Enum_SliderInfoKnobLevels_Level2", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoKnobLevels_Level3 {
            get {
                return ResourceManager.GetString("Enum_SliderInfoKnobLevels_Level3", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoKnobLevels_Level4 {
            get {
                return ResourceManager.GetString("Enum_SliderInfoKnobLevels_Level4", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoTickPlacement_Both {
            get {
                return ResourceManager.GetString("Enum_SliderInfoTickPlacement_Both", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoTickPlacement_BottomRight {
            get {
                return ResourceManager.GetString("Enum_SliderInfoTickPlacement_BottomRight", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoTickPlacement_None {
            get {
                return ResourceManager.GetString("Enum_SliderInfoTickPlacement_None", resourceCulture);
            }
        }
        
        public static string Enum_SliderInfoTickPlacement_TopLeft {
            get {
                return ResourceManager.GetString("Enum_SliderInfoTickPlacement_TopLeft", resourceCulture);
            }
        }
        
        public static string Enum_WebModes_Desktop {
            get {
                return ResourceManager.GetString("Enum_WebModes_Desktop", resourceCulture);
            }
        }
        
        public static string Enum_WebModes_Phone {
            get {
                return ResourceManager.GetString("Enum_WebModes_Phone", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ACommentWhichYouAreAbleToWrite_IfYouWantTo {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ACommentWhichYouAreAbleToWrite_IfYouWantTo", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ATimestamp_WhenTheErrorOccured {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ATimestamp_WhenTheErrorOccured", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_ButWithYourHelp_WeCanDoEvenBetter_ {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_ButWithYourHelp_WeCanDoEvenBetter_", resourceCulture);
            }
        }
        
        public static string ErrorFeedbackConfirmationDialog_Confirm {
            get {
                return ResourceManager.GetString("ErrorFeedbackConfirmationDialog_Confirm", resourceCulture);
            }
        }
    }
}
