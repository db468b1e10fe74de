namespace Obdenix.Designer.Scripting;

/// <summary>
/// The standard blocks the block palette offers, as block definitions of the form
/// "type" or "type|data" (see <see cref="BlockInfo"/>): the block is created by its type name
/// with its default fields.
/// </summary>
internal static class BuiltInBlocks
{
    #region Runtime

    public const string PbShowScreenBlock = "pb_show_screen";
    public const string PbPlaySoundBlock = "pb_play_sound";
    public const string PbLastErrorMessageScriptBlock = "pb_runtime_last_error_message";
    public const string PbGetPackageFileNameBlock = "pb_get_runtime_file_name";
    public const string PbGetCurrentScreenIndexBlock = "pb_get_runtime_current_screen_index";
    public const string PbGetCurrentScreenNameBlock = "pb_get_runtime_current_screen_name";
    public const string PbGetScreenCountBlock = "pb_get_runtime_screen_count";
    public const string PbGetPackagePropertyBlock = "pb_get_runtime_property";
    public const string PbGetHostnameBlock = "pb_get_runtime_hostname";
    public const string PbGetIpAddressBlock = "pb_get_runtime_ip_address";
    public const string PbGetIpAddressLanBlock = "pb_get_runtime_ip_address_lan";
    public const string PbGetIpAddressWifiBlock = "pb_get_runtime_ip_address_wifi";
    public const string PbGetMacAddressLanBlock = "pb_get_runtime_mac_address_lan";
    public const string PbGetMacAddressWifiBlock = "pb_get_runtime_mac_address_wifi";
    public const string PbPrintBlock = "pb_print";
    public const string PbGetDefaultPrinterBlock = "pb_get_default_printer";

    #endregion

    #region Functions and timers

    // The run-function blocks read their data as the "with return value" flag.
    public const string PbRunFuncScriptBlock = "pb_run_func|False";
    public const string PbRunFuncRetScriptBlock = "pb_run_func|True";
    public const string PbRunFuncExtScriptBlock = "pb_run_func_ext|False";
    public const string PbRunFuncExtRetScriptBlock = "pb_run_func_ext|True";

    public const string PbTimerStartBlock = Obdenix.BuildingBlocks.Constants.TypeKeyPbTimerStart;
    public const string PbTimerStopBlock = Obdenix.BuildingBlocks.Constants.TypeKeyPbTimerStop;
    public const string PbTimerIsEnabled = Obdenix.BuildingBlocks.Constants.TypeKeyPbTimerIsEnabled;

    #endregion

    #region Logic and loops

    public const string LogicBooleanScriptBlock = "logic_boolean";
    public const string LogicCompareScriptBlock = "logic_compare";
    public const string LogicOperationScriptBlock = "logic_operation";
    public const string LogicNegateScriptBlock = "logic_negate";

    public const string ControlsForScriptBlock = "controls_for";
    public const string ControlsWhileUntilBlock = "controls_whileUntil";
    public const string ControlsRepeatExtScriptBlock = "controls_repeat";
    public const string ControlsBreakContinue = "controls_flow_statements";
    public const string ControlsReturnBlock = "controls_return";
    public const string ControlsTryScriptBlock = "controls_trycatchfn";
    public const string ControlsErrorRaiseScriptBlock = "controls_error_raise";
    public const string AddCommentBlock = "add_comment";

    #endregion

    #region Math

    public const string MathNumberScriptBlock = "math_number";
    public const string NumberJoinScriptBlock = "number_join";
    public const string MathArithmeticScriptBlock = "math_arithmetic";
    public const string MathRoundScriptBlock = "math_round";
    public const string MathRoundDecScriptBlock = "math_round_dec";
    public const string MathConvertScriptBlock = "math_convert";
    public const string MathSingleScriptBlock = "math_single";
    public const string MathNumberPropertyScriptBlock = "math_number_property";
    public const string MathModuloScriptBlock = "math_modulo";
    public const string MathConstrainScriptBlock = "math_constrain";
    public const string MathRandomIntScriptBlock = "math_random_int";
    public const string MathRandomFloatScriptBlock = "math_random_float";

    #endregion

    #region Text

    public const string TextScriptBlock = "text";
    public const string TextJoinScriptBlock = "text_join";
    public const string TextMultilineScriptBlock = "text_multiline";
    public const string TextConvertScriptBlock = "text_convert";
    public const string TextReplaceScriptBlock = "text_replace";
    public const string TextGetSubstringScriptBlock = "text_getSubstring";
    public const string TextStartsOrEndsWithScriptBlock = "text_startsOrEndsWith";
    public const string TextLengthScriptBlock = "text_length";
    public const string TextContainsScriptBlock = "text_contains";
    public const string TextContainsPatternScriptBlock = "text_contains_pattern";
    public const string TextIsEmptyScriptBlock = "text_isEmpty";
    public const string TextTrimScriptBlock = "text_trim";
    public const string TextCountScriptBlock = "text_count";
    public const string TextCharAtScriptBlock = "text_charAt";
    public const string TextIndexOfScriptBlock = "text_indexOf";
    public const string TextChangeCase = "text_changeCase";
    public const string TextReverseScriptBlock = "text_reverse";
    public const string TextFillScriptBlock = "text_fill";

    #endregion

    #region Date and colour

    public const string DateDifferenceScriptBlock = "date_difference";
    public const string DateGetCalendarWeek = "date_getcalendarweek";

    public const string PBColorPickerBlock = "pb_colour_picker";
    public const string PbGetHexBrushColor = "pb_get_brush_hex";
    public const string PbConvertBrusToTextColor = "pb_get_string_from_brush";
    public const string ColourRGB = "colour_rgb";
    public const string ColourRdm = "colour_random";

    #endregion
}
