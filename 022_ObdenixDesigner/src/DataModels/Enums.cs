/*
 * Enumerations for the designer's data model: protocol connection and authentication choices,
 * flow-step and data instructions, query options, resource and package kinds, scheduler settings,
 * screen transitions and chart options. They hold no logic; meaning lives in member numbers and in
 * the Display, LocalizedDescription, Description, FieldDisplayName and Icon attributes, which code
 * reads by reflection. Members without an explicit number count up from 0 in declaration order.
 * Inserting or reordering such a member therefore changes which member any stored number maps to.
 * Enums marked Flags give each single member its own bit so that values can be combined.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// Numbered 0 to 3 by position. BasicCertificate is 3, the same number as Basic | Certificate (1 |
/// 2), but the type has no Flags attribute, so 3 prints as BasicCertificate and stands as a choice
/// of its own.
/// </summary>
public enum MqttAuthenticationType
{
    [Display(Name = "_General_None")]
    None,

    [Display(Name = "MqttAuthenticationType_Basic")]
    Basic,

    [Display(Name = "_General_Certificate")]
    Certificate,

    [Display(Name = "MqttAuthenticationType_Basic_Certificate")]
    BasicCertificate
}

/// <summary>
/// Same member order and Display names as OpcUaMessageType, so Simple, Dynamic and Advanced are 0,
/// 1 and 2 in both types and a numeric cast between them keeps the choice.
/// </summary>
public enum MqttMessageType
{
    [Display(Name = "_General_LastMessage_Simple_")]
    Simple,
    [Display(Name = "_General_NodePerRow_Dynamic_")]
    Dynamic,
    [Display(Name = "_General_AllMessages_Advanced_")]
    Advanced
}

/// <summary>
/// Internal and without attributes, so no display text is attached; Variable is 0 and therefore the
/// default.
/// </summary>
internal enum OpcUAListElementSubscriptionItemInfoType
{
    Variable,
    Object
}

/// <summary>
/// Anonymous is 0, so a default or unset value means anonymous access; Certificate is 2 here as in
/// MqttAuthenticationType and shares its Display key.
/// </summary>
public enum OpcUaAuthenticationType
{
    [Display(Name = "OpcUaAuthenticationType_Anonymous")]
    Anonymous,
    [Display(Name = "_General_Username")]
    UserName,
    [Display(Name = "_General_Certificate")]
    Certificate    
}

/// <summary>
/// Subscription is 0 and so the default; Variables is 1 and Methods 2.
/// </summary>
public enum OpcUaCommunicationType
{
    [Display(Name = "_General_Subscriptions")]
    Subscription,
    [Display(Name = "_General_Variables")]
    Variables,
    [Display(Name = "OpcUaCommunicationType_Methods")]
    Methods
}

/// <summary>
/// Undefined is 0, so a default-initialised value reads as Undefined rather than as a real type;
/// String through Complex are 1 to 4.
/// </summary>
public enum OpcUaDataType
{
    Undefined,
    String,
    Boolean,
    Number,
    Complex
}

public enum OpcUaMessageType
{
    [Display(Name = "_General_LastMessage_Simple_")]
    Simple,
    [Display(Name = "_General_NodePerRow_Dynamic_")]
    Dynamic,
    [Display(Name = "_General_AllMessages_Advanced_")]
    Advanced
}

/// <summary>
/// Append is 0 and Override 1, so a default value means Append.
/// </summary>
public enum OutputToListFlowStepInfoAction
{
    Append,
    Override,
}

/// <summary>
/// Always is the only member and is 0, so every default value is Always.
/// </summary>
public enum OutputToListFlowStepInfoContinuation
{
    Always
}

/// <summary>
/// Always is 0, as in OutputToListFlowStepInfoContinuation. False is 1 and True is 2, so these
/// members do not line up with a bool turned into a number (false 0, true 1).
/// </summary>
public enum RunFunctionFlowStepInfoContinuation
{
    Always,
    False,
    True,
}

/// <summary>
/// Numbered Append 0 through Update 5. Set is 3 here but 0 in ObdenixDataScalarInstructionType, and
/// Append is 0 here but 6 there, so a cast between the two types changes the operation.
/// </summary>
public enum ObdenixDataListInstructionType
{
    Append,
    Remove,
    Insert,
    Set,
    Clear,
    Update
}

/// <summary>
/// Set is 0 and so the default; Append is last at 6.
/// </summary>
public enum ObdenixDataScalarInstructionType
{
    Set,
    Add,
    Subtract,
    Multiply,
    Divide,
    Power,
    Append
}

/// <summary>
/// Variable is 0 and List 1.
/// </summary>
public enum ObdenixDataSourceType
{
    Variable,
    List
}

/// <summary>
/// This list has only four of the operations in ObdenixDataListInstructionType, and its numbers
/// differ from that type. For example, Set is 2 here but 3 there, so a cast between the two changes
/// the meaning.
/// </summary>
internal enum ObdenixHUBDataListInstructionType
{
    Append,
    Remove,
    Set,
    Clear
}

/// <summary>
/// FitHeight is 0 and so the default; each member carries only a LocalizedDescription key.
/// </summary>
public enum PdfViewMode
{
    [LocalizedDescription("Enum_PdfViewMode_FitHeight")]
    FitHeight,

    [LocalizedDescription("Enum_PdfViewMode_FitWidth")]
    FitWidth,

    [LocalizedDescription("Enum_PdfViewMode_Zoom")]
    Zoom,
}

/// <summary>
/// UI is 1 and Data is 2, so a value holding both is 3 (UI | Data). No member is 0, so an empty
/// value prints as 0.
/// </summary>
[Flags]
public enum PackageInfoTypes
{
    UI = 1, Data = 2,
}

/// <summary>
/// Each member's Description holds its comparison operator as text, from LT "&lt;" on; members are
/// numbered 0 to 5 in the order shown.
/// </summary>
internal enum QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators
{
    [Description("<")]
    LT,

    [Description("<=")]
    LE,

    [Description("==")]
    EQ,

    [Description(">=")]
    GE,

    [Description(">")]
    GT,

    [Description("~=")]
    NE
}

/// <summary>
/// InnerJoin is 0 and so the default; the members carry no display attributes.
/// </summary>
internal enum QueryListElementAppliedStepJoinInfoJoinTypes
{
    InnerJoin,
    FullJoin,
    LeftJoin,
    RightJoin
}

/// <summary>
/// Each member names its icon through the Icon attribute; String is 0 and the default.
/// </summary>
public enum QueryListElementParameterInfoTypes
{
    [Icon("pb_datasource_string")]
    String,

    [Icon("pb_datasource_number")]
    Number,

    [Icon("pb_datasource_boolean")]
    Boolean
}

/// <summary>
/// Script is 0 and Json 1.
/// </summary>
internal enum QueryListElementVariableInfoTypes
{
    Script,
    Json
}

/// <summary>
/// Unknown is 0, and Enum.HasFlag(Unknown) is true for every value, so only an equality test tells
/// whether a value is Unknown.
/// </summary>
[Flags]
public enum ResourceInfoTypes
{
    Unknown = 0,
    Image = 1 << 0,
    PDF = 1 << 1,
    Video = 1 << 2,
    Font = 1 << 3,
    Script = 1 << 4,
    RichText = 1 << 5,
    Xml = 1 << 6,
    Excel = 1 << 7,
    Csv = 1 << 8,
    Json = 1 << 9,
    Text = 1 << 10,

    /// <summary>
    /// All sets bits 0 through 10: 1 + 2 + 4 + ... + 1024 = 2047. A kind added later as 1 &lt;&lt;
    /// 11 is not part of All unless it is also listed here.
    /// </summary>
    All = Image | PDF | Video | Font | Script | RichText | Xml | Excel | Csv | Json | Text,
}

/// <summary>
/// DirectRfc is 0 and so the default.
/// </summary>
public enum SapAccessType
{
    DirectRfc,
    Gateway
}

/// <summary>
/// Monday takes bit 0 and Sunday bit 6 (64). System.DayOfWeek has Sunday as 0 and Monday as 1, so a
/// DayOfWeek number cannot be cast into a bit here. Monday through Friday combined is 1 + 2 + 4 + 8
/// + 16 = 31, and every day is 127.
/// </summary>
[Flags]
internal enum ScheduleDays
{
    None = 0,
    Monday = 1 << 0,
    Tuesday = 1 << 1,
    Wednesday = 1 << 2,
    Thursday = 1 << 3,
    Friday = 1 << 4,
    Saturday = 1 << 5,
    Sunday = 1 << 6,
}


//http://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Schedule.Scheduler.html#Syncfusion_UI_Xaml_Schedule_Scheduler_FirstDayOfWeek
public enum SchedulerFirstDayOfWeek
{
    /// <summary>
    /// Sunday (0) and Monday (1) match the numbers of System.DayOfWeek, but CurrentDay is 2, which
    /// DayOfWeek reads as Tuesday.
    /// </summary>
    [LocalizedDescription("SchedulerFirstDayOfWeek_Sunday")]
    Sunday,

    [LocalizedDescription("SchedulerFirstDayOfWeek_Monday")]
    Monday,

    [LocalizedDescription("SchedulerFirstDayOfWeek_CurrentDay")]
    CurrentDay,
}


//http://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Schedule.Scheduler.html#Syncfusion_UI_Xaml_Schedule_Scheduler_HeaderDateFormat
public enum SchedulerHeaderDateFormat
{
    /// <summary>
    /// Eight choices numbered 0 to 7 in the order shown; each carries only a localization key, not
    /// a date pattern.
    /// </summary>
    [LocalizedDescription("SchedulerHeaderDateFormat_DayMonthDot")]
    DayMonthDot,

    [LocalizedDescription("SchedulerHeaderDateFormat_MonthDaySlash")]
    MonthDaySlash,

    [LocalizedDescription("SchedulerHeaderDateFormat_ShortDayDayMonthDot")]
    ShortDayDayMonthDot,

    [LocalizedDescription("SchedulerHeaderDateFormat_ShortDayMonthDaySlash")]
    ShortDayMonthDaySlash,

    [LocalizedDescription("SchedulerHeaderDateFormat_LongDayDayMonthDot")]
    LongDayDayMonthDot,

    [LocalizedDescription("SchedulerHeaderDateFormat_LongDayMonthDaySlash")]
    LongDayMonthDaySlash,

    [LocalizedDescription("SchedulerHeaderDateFormat_LongDayGerman")]
    LongDayGerman,

    [LocalizedDescription("SchedulerHeaderDateFormat_LongDayEnglish")]
    LongDayEnglish,
}


//http://help.syncfusion.com/cr/wpf/Syncfusion.UI.Xaml.Schedule.Scheduler.html#Syncfusion_UI_Xaml_Schedule_Scheduler_ScheduleViewType
public enum SchedulerViewType
{
    /// <summary>
    /// Day is 0 and the default, through Month at 3.
    /// </summary>
    [LocalizedDescription("SchedulerViewType_Day")]
    Day,

    [LocalizedDescription("SchedulerViewType_Week")]
    Week,

    [LocalizedDescription("SchedulerViewType_WorkingWeek")]
    WorkingWeek,

    [LocalizedDescription("SchedulerViewType_Month")]
    Month,
}


/// <summary>
/// Numbered 0 to 27 by position: None is 0 and the three FadeOver members are 1 to 3. Each
/// direction then takes a group of three in turn, ending with MoveOverFromBottom3 at 27.
/// Description gives fixed English text and LocalizedDescription a key; None has only the key.
/// </summary>
public enum ScreenInfoTransitionTypes
{
    [LocalizedDescription("_General_None")]
    None,

    [Description("Fade Over")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_FadeOver")]
    FadeOver,

    [Description("Fade Over (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_FadeOver2")]
    FadeOver2,

    [Description("Fade Over (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_FadeOver3")]
    FadeOver3,

    [Description("Move In From Top")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromTop")]
    MoveInFromTop,

    [Description("Move In From Top (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromTop2")]
    MoveInFromTop2,

    [Description("Move In From Top (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromTop3")]
    MoveInFromTop3,

    [Description("Move In From Left")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromLeft")]
    MoveInFromLeft,

    [Description("Move In From Left (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromLeft2")]
    MoveInFromLeft2,

    [Description("Move In From Left (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromLeft3")]
    MoveInFromLeft3,

    [Description("Move In From Right")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromRight")]
    MoveInFromRight,

    [Description("Move In From Right (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromRight2")]
    MoveInFromRight2,

    [Description("Move In From Right (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromRight3")]
    MoveInFromRight3,

    [Description("Move In From Bottom")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromBottom")]
    MoveInFromBottom,

    [Description("Move In From Bottom (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromBottom2")]
    MoveInFromBottom2,

    [Description("Move In From Bottom (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveInFromBottom3")]
    MoveInFromBottom3,

    [Description("Move Over From Top")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromTop")]
    MoveOverFromTop,

    [Description("Move Over From Top (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromTop2")]
    MoveOverFromTop2,

    [Description("Move Over From Top (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromTop3")]
    MoveOverFromTop3,

    [Description("Move Over From Left")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft")]
    MoveOverFromLeft,

    [Description("Move Over From Left (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft2")]
    MoveOverFromLeft2,

    [Description("Move Over From Left (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromLeft3")]
    MoveOverFromLeft3,

    [Description("Move Over From Right")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromRight")]
    MoveOverFromRight,

    [Description("Move Over From Right (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromRight2")]
    MoveOverFromRight2,

    [Description("Move Over From Right (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromRight3")]
    MoveOverFromRight3,

    [Description("Move Over From Bottom")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom")]
    MoveOverFromBottom,

    [Description("Move Over From Bottom (2x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom2")]
    MoveOverFromBottom2,

    [Description("Move Over From Bottom (3x time)")]
    [LocalizedDescription("Enum_ScreenInfoTransitionTypes_MoveOverFromBottom3")]
    MoveOverFromBottom3
}

/// <summary>
/// Numbers differ from ScreenInfoTransitionTypes. FadeOver is 1 there but 2 here, and MoveInFromTop
/// is 4 there but 23 here. Auto, Bounce, MoveIn and MoveOver exist only here, so a value carried
/// between the two types keeps its meaning only when matched by member name, not by number.
/// </summary>
public enum ScreenInfoTransitionTypesWpf
{
    None = 0,
    Auto = 1,

    [Description("Fade Over")]
    FadeOver = 2,

    [Description("Fade Over (2x time)")]
    FadeOver2 = 3,

    [Description("Fade Over (3x time)")]
    FadeOver3 = 4,

    [Description("Bounce")]
    Bounce = 5,

    [Description("Bounce (2x time)")]
    Bounce2 = 6,
    
    [Description("Bounce (3x time)")]
    Bounce3 = 7,

    [Description("Bounce From Top")]
    BounceFromTop = 8,

    [Description("Bounce From Top (2x time)")]
    BounceFromTop2 = 9,

    [Description("Bounce From Top (3x time)")]
    BounceFromTop3 = 10,

    [Description("Bounce From Left")]
    BounceFromLeft = 11,

    [Description("Bounce From Left (2x time)")]
    BounceFromLeft2 = 12,

    [Description("Bounce From Left (3x time)")]
    BounceFromLeft3 = 13,

    [Description("Bounce From Right")]
    BounceFromRight = 14,

    [Description("Bounce From Right (2x time)")]
    BounceFromRight2 = 15,

    [Description("Bounce From Right (3x time)")]
    BounceFromRight3 = 16,

    [Description("Bounce From Bottom")]
    BounceFromBottom = 17,

    [Description("Bounce From Bottom (2x time)")]
    BounceFromBottom2 = 18,

    [Description("Bounce From Bottom (3x time)")]
    BounceFromBottom3 = 19,

    [Description("Move In")]
    MoveIn = 20,

    [Description("Move In (2x time)")]
    MoveIn2 = 21,

    [Description("Move In (3x time)")]
    MoveIn3 = 22,

    [Description("Move In From Top")]
    MoveInFromTop = 23,

    [Description("Move In From Top (2x time)")]
    MoveInFromTop2 = 24,

    [Description("Move In From Top (3x time)")]
    MoveInFromTop3 = 25,

    [Description("Move In From Left")]
    MoveInFromLeft = 26,

    [Description("Move In From Left (2x time)")]
    MoveInFromLeft2 = 27,

    [Description("Move In From Left (3x time)")]
    MoveInFromLeft3 = 28,

    [Description("Move In From Right")]
    MoveInFromRight = 29,

    [Description("Move In From Right (2x time)")]
    MoveInFromRight2 = 30,

    [Description("Move In From Right (3x time)")]
    MoveInFromRight3 = 31,

    [Description("Move In From Bottom")]
    MoveInFromBottom = 32,

    [Description("Move In From Bottom (2x time)")]
    MoveInFromBottom2 = 33,

    [Description("Move In From Bottom (3x time)")]
    MoveInFromBottom3 = 34,

    [Description("Move Over")]
    MoveOver = 35,

    [Description("Move Over (2x time)")]
    MoveOver2 = 36,

    [Description("Move Over (3x time)")]
    MoveOver3 = 37,

    [Description("Move Over From Top")]
    MoveOverFromTop = 38,

    [Description("Move Over From Top (2x time)")]
    MoveOverFromTop2 = 39,

    [Description("Move Over From Top (3x time)")]
    MoveOverFromTop3 = 40,

    [Description("Move Over From Left")]
    MoveOverFromLeft = 41,
    
    [Description("Move Over From Left (2x time)")]
    MoveOverFromLeft2 = 42,

    [Description("Move Over From Left (3x time)")]
    MoveOverFromLeft3 = 43,

    [Description("Move Over From Right")]
    MoveOverFromRight = 44,

    [Description("Move Over From Right (2x time)")]
    MoveOverFromRight2 = 45,

    [Description("Move Over From Right (3x time)")]
    MoveOverFromRight3 = 46,

    [Description("Move Over From Bottom")]
    MoveOverFromBottom = 47,

    [Description("Move Over From Bottom (2x time)")]
    MoveOverFromBottom2 = 48,

    [Description("Move Over From Bottom (3x time)")]
    MoveOverFromBottom3 = 49,
}

/// <summary>
/// Top is 0 and so the default.
/// </summary>
public enum SfChartAdornmentLabelInfoAdornmentsPositions
{
    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Top")]
    Top,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_Bottom")]
    Bottom,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoAdornmentsPositions_TopAndBottom")]
    TopAndBottom
}

/// <summary>
/// Default is 0 and the rest follow as 1 to 4.
/// </summary>
public enum SfChartAdornmentLabelInfoLabelPositions
{
    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoLabelPositions_Default")]
    Default,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoLabelPositions_Auto")]
    Auto,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoLabelPositions_Inner")]
    Inner,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoLabelPositions_Outer")]
    Outer,

    [LocalizedDescription("Enum_SfChartAdornmentLabelInfoLabelPositions_Center")]
    Center
}

/// <summary>
/// Ellipse starts at 1, so the members run 1 to 11 and 0 has no name; a default value of this type
/// is 0 and matches no symbol.
/// </summary>
public enum SfChartAdornmentMarkerInfoSymbols
{
    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Ellipse")]
    Ellipse = 1,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Cross")]
    Cross,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Diamond")]
    Diamond,
    
    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Hexagon")]
    Hexagon,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_HorizontalLine")]
    HorizontalLine,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_InvertedTriangle")]
    InvertedTriangle,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Pentagon")]
    Pentagon,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Plus")]
    Plus,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Square")]
    Square,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_Triangle")]
    Triangle,

    [LocalizedDescription("Enum_SfChartAdornmentMarkerInfoSymbols_VerticalLine")]
    VerticalLine
}

/// <summary>
/// No access modifier, so the type is internal, like the other unmarked enums here; None is 0.
/// </summary>
enum SfChartAxisInfoLabelIntersectActions
{
    [LocalizedDescription("Enum_SfChartAxisInfoLabelIntersectActions_None")]
    None,

    [LocalizedDescription("Enum_SfChartAxisInfoLabelIntersectActions_MultipleRows")]
    MultipleRows,

    [LocalizedDescription("Enum_SfChartAxisInfoLabelIntersectActions_Hide")]
    Hide,

    [LocalizedDescription("Enum_SfChartAxisInfoLabelIntersectActions_Auto")]
    Auto
}

public enum SfChartAxisInfoLabelPositions
{
    [LocalizedDescription("Enum_SfChartAxisInfoLabelPositions_Inside")]
    Inside,

    [LocalizedDescription("Enum_SfChartAxisInfoLabelPositions_Outside")]
    Outside
}

/// <summary>
/// Category is 0, Numerical 1 and DateTimeCategory 2; no member carries display text.
/// </summary>
public enum SfChartAxisInfoTypes
{
    Category,
    Numerical,
    // The date-time category axis (SfChartDateTimeCategoryAxisInfo).
    DateTimeCategory,
}

/// <summary>
/// Bezier is 0 and so the default.
/// </summary>
enum SfChartCircularSeriesInfoConnectorModes
{
    Bezier,
    Line
}

/// <summary>
/// Only OutsideExtended has a FieldDisplayName, which gives it a spaced label; the other two carry
/// no attribute. The members are numbered 0 to 2.
/// </summary>
enum SfChartCircularSeriesInfoLabelPositions
{
    Inside,
    Outside,

    [FieldDisplayName("Outside Extended")]
    OutsideExtended
}

/// <summary>
/// The numbers are explicit, 0 to 7, so reordering these lines does not change stored values; Auto
/// is 0 and the default.
/// </summary>
public enum SfChartDateTimeCategoryAxisInfoUnitTypes
{
    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Auto")]
    Auto = 0,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Milliseconds")]
    Milliseconds = 1,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Seconds")]
    Seconds = 2,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Minutes")]
    Minutes = 3,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Hours")]
    Hours = 4,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Days")]
    Days = 5,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Months")]
    Months = 6,

    [LocalizedDescription("Enum_SfChartDateTimeCategoryAxisInfoUnitTypes_Years")]
    Years = 7,
}

/// <summary>
/// None comes last at 4, so a default value is High (0), not None.
/// </summary>
enum SfChartFinancialSeriesInfoComparisonModes
{
    [LocalizedDescription("Enum_SfChartFinancialSeriesInfoComparisonModes_High")]
    High,

    [LocalizedDescription("Enum_SfChartFinancialSeriesInfoComparisonModes_Low")]
    Low,

    [LocalizedDescription("Enum_SfChartFinancialSeriesInfoComparisonModes_Open")]
    Open,

    [LocalizedDescription("Enum_SfChartFinancialSeriesInfoComparisonModes_Close")]
    Close,

    [LocalizedDescription("Enum_SfChartFinancialSeriesInfoComparisonModes_None")]
    None
}

/// <summary>
/// ValueIsWidth is 0 and so the default.
/// </summary>
enum SfChartFunnelSeriesInfoModes
{
    [LocalizedDescription("Enum_SfChartFunnelSeriesInfoModes_ValueIsWidth")]
    ValueIsWidth,

    [LocalizedDescription("Enum_SfChartFunnelSeriesInfoModes_ValueIsHeight")]
    ValueIsHeight
}

/// <summary>
/// Linear is 0 and so the default.
/// </summary>
enum SfChartPyramidSeriesInfoModes
{
    [LocalizedDescription("Enum_SfChartPyramidSeriesInfoModes_Linear")]
    Linear,

    [LocalizedDescription("Enum_SfChartPyramidSeriesInfoModes_Surface")]
    Surface,
}

/// <summary>
/// FieldDisplayName holds the shown text with spaces, which the member names lack. None is 0 and
/// Custom 1, then the named palettes take 2 to 13.
/// </summary>
public enum SfChartSeriesInfoColorPaletteTypes
{
    [FieldDisplayName("None")]
    None,

    [FieldDisplayName("Custom")]
    Custom,

    [FieldDisplayName("Metro")]
    Metro,
    
    [FieldDisplayName("Autumn Brights")]
    AutumnBrights,
    
    [FieldDisplayName("Flora Hues")]
    FloraHues,
    
    [FieldDisplayName("Pineapple")]
    Pineapple,
    
    [FieldDisplayName("Tomato Spectrum")]
    TomotoSpectrum,
    
    [FieldDisplayName("Red Chrome")]
    RedChrome,
    
    [FieldDisplayName("Purple Chrome")]
    PurpleChrome,
    
    [FieldDisplayName("Blue Chrome")]
    BlueChrome,
    
    [FieldDisplayName("Green Chrome")]
    GreenChrome,
    
    [FieldDisplayName("Elite")]
    Elite,
    
    [FieldDisplayName("Sandy Beach")]
    SandyBeach,
    
    [FieldDisplayName("Light Candy")]
    LightCandy
}

/// <summary>
/// Ascending is 0 and so the default; both keys use the shared _General_ prefix.
/// </summary>
public enum SfChartSeriesInfoDirectionTypes
{
    [LocalizedDescription("_General_Ascending")]
    Ascending,

    [LocalizedDescription("_General_Descending")]
    Descending
}
