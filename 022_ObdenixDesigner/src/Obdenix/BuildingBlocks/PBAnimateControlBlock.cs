/*
 * Builds a statement block that animates one control on one screen and turns its settings into a
 * Lua call. The constructor splits the block data into a screen name and a control name and shows
 * them as fixed labels. It also adds dropdowns for the effect and the repeat count. GenerateCode
 * splits Data again instead of reading the stored fields, so the labels, validation and output all
 * depend on the same data string. Changing the repeat selection adds or removes a numeric CUSTOM
 * input and raises a custom block-changed event.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System.Windows;
using System.Windows.Controls;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Animates the given control.", Block.Category.Statement, @"CUSTOM:dynamic",
    @"<block type=""pb_animate_control"" data=""Screen1~objAnimation""><field name=""EFFECT"">ZIGZAGBOUNCE</field><field name=""REPEAT"">1</field></block>")]
[TypeName("pb_animate_control", "pb_animate_control_2")]
public class PBAnimateControlBlock : Block
{
    #region Fields
    /// <summary>
    /// Screen and control names captured once at construction; they feed the header labels and
    /// ValidateCore, not code generation.
    /// </summary>
    string _screen;
    string _control;

    #endregion

    public PBAnimateControlBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        // The data string holds two parts: the first is used as the screen name and the second as
        // the control name.
        var splitData = DataHelper.SplitData<string, string>(data);

        _screen = splitData.Item1;
        _control = splitData.Item2;

        var dropDownRepeatValues = new OptionList();

        // Repeat choices are stored as strings; "-1" is not 0, so GenerateCode passes it through
        // unchanged, giving animate('ROTATE', -1) for ROTATE.
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunOnce"), "1");
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunTwice"), "2");
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunThreeTimes"), "3");
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunFourTimes"), "4");
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunFiveTimes"), "5");
        dropDownRepeatValues.Add(Loc("_General_Repeat_RunInfinite"), "-1");

        // Kept in a local so the constructor can subscribe to its control's SelectionChanged after
        // all inputs are built.
        FieldDropdown repeatValue = new FieldDropdown(dropDownRepeatValues);

        // The names appear as plain labels, not editable fields, so they change only through the
        // block's data.
        AppendDummyInput().AppendField(Loc("_General_AnimateControl")).AppendField(_control).AppendField(Loc("_General_In")).AppendField(_screen);

        var effect = AppendDummyInput().AppendField(Loc("_General_WithEffect"));

        var dropDownValues = new OptionList();
        dropDownValues.Add(Loc("_General_Rotate"), "ROTATE");
        dropDownValues.Add(Loc("_General_Blink"), "BLINK");
        dropDownValues.Add(Loc("_General_Zoom"), "ZOOM");
        dropDownValues.Add(Loc("PBAnimateControlBlock_FadeOut"), "FADEOUT");
        dropDownValues.Add(Loc("PBAnimateControlBlock_VerticalShake"), "VERTICALSHAKE");
        dropDownValues.Add(Loc("PBAnimateControlBlock_HorizontalShake"), "HORIZONTALSHAKE");
        dropDownValues.Add(Loc("PBAnimateControlBlock_ZigzagBounce"), "ZIGZAGBOUNCE");

        // Registered as "EFFECT", the name GenerateCode reads; the upper-case values are written
        // into the Lua call as quoted strings.
        effect.AppendFieldDropdown(dropDownValues, "EFFECT");

        AppendDummyInput().AppendField(Loc("_General_AndRepeatBehaviour")).AppendField(repeatValue, "REPEAT");

        SetColour(BuildingBlocks.Constants.BlocksHueBrushControl);

        SetInputsInline(false);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_AnimateTheGivenControl_"));

        // Subscribed last because the handler looks up and removes the CUSTOM input by name and
        // relayouts the whole block.
        repeatValue.Control.SelectionChanged += OnRepeatFieldSelectionChanged;
    }


    public override CodeInfo GenerateCode()
    {
        // Reads from Data rather than _screen and _control, so the output follows the block's
        // current data.
        var splitData = DataHelper.SplitData<string, string>(Data);

        var screenName = splitData.Item1;
        var controlName = splitData.Item2;

        // If either name is null or empty, no call is produced and the Lua comment at the end is
        // returned.
        if (screenName.IsNotNullOrEmpty() && controlName.IsNotNullOrEmpty())
        {
            string repeatValue = "1";

            // A missing or non-numeric REPEAT value is treated as 1.
            if (!int.TryParse(GetFieldValue("REPEAT") as string, out int repeatValueResult))
                repeatValueResult = 1;

            // A repeat of 0 takes the count from the block plugged into CUSTOM; if that yields no
            // code, repeatValue stays "1" and the short form is emitted.
            if (repeatValueResult == 0)
            {
                var numberOfRunsCode = Lua.ValueToCode(this, "CUSTOM", Order.Atomic);
                if (numberOfRunsCode != null)
                    repeatValue = numberOfRunsCode;
            }
            else
                repeatValue = repeatValueResult.ToString();

            var effect = GetFieldValue("EFFECT") as string;

            // A "DEFAULT" effect leaves out the effect argument, so only the repeat count, if any,
            // is passed.
            if (effect == "DEFAULT")
            {
                if (repeatValue == "1")
                    return $"screens['{screenName}'].{controlName}.animate()\n";
                else
                    return $"screens['{screenName}'].{controlName}.animate({repeatValue})\n";
            }
            else
            {
                // Example: ZIGZAGBOUNCE with repeat "3" on Screen1/objAnimation gives
                // screens['Screen1'].objAnimation.animate('ZIGZAGBOUNCE', 3); with "1" the count
                // is dropped.
                if (repeatValue == "1")
                    return $"screens['{screenName}'].{controlName}.animate('{effect}')\n";
                else
                    return $"screens['{screenName}'].{controlName}.animate('{effect}', {repeatValue})\n";
            }
        }

        // Emitted as a Lua comment line in place of a call when the screen or control name is
        // missing.
        return "-- !!! The Animate block lacks screen control !!!\n";
    }

    /// <summary>
    /// Validity rests only on the screen and control pair captured at construction.
    /// </summary>
    protected override bool ValidateCore()
    {
        return ValidationHelper.IsScreenControlValid(_screen, _control);
    }

    private void OnRepeatFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (GetFieldValue("REPEAT") is string repeat)
        {
            // With no CUSTOM input yet, only a "0" selection adds a numeric input. If the input
            // already exists, any selection change removes it.
            var input = GetInput("CUSTOM");
            if (input is null)
            {
                if (repeat == "0")
                    AppendValueInput("CUSTOM").SetCheck("Number").AppendField(Loc("_General_NumberOfRuns"));
            }
            else
            {
                if (input.IsConnected())
                {
                    // The target is taken before Disconnect so it can still be bumped away once
                    // the link is gone.
                    var inputConnection = input.Connection.TargetConnection;

                    input.Connection.Disconnect();
                    // Move the disconnected block away so it stays visible
                    inputConnection.BumpAwayFrom(input.Connection);
                }

                RemoveInput("CUSTOM");
            }

            // The layout is refreshed first, then listeners are told about the changed inputs
            // through the custom event.
            UpdateAfterContentChange();
            Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBAnimateControlCustomEventInfo());
        }
    }
}
