/*
 * Builds a value block that yields a Lua reference to one control on one screen, picked through
 * two linked dropdowns. The constructor reads the stored screen and control from the block data
 * and asks ScreenHelper for the screen titles and that screen's controls. It falls back to another
 * selection when the stored control is no longer listed. Changing the screen dropdown refills the
 * control dropdown through the SelectionChanged handler. GenerateCode and ValidateCore both read
 * the SCREEN and CONTROL field values at the time they run.
 */
using System;
using System.Linq;
using System.Windows;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_screen_control")]
    [BlockDescription(
        Description = "Retrieves the selected control.",
        Outputs = "Control",
        Block_I = "Control:Enum")]
    public class PBGetScreenControlBlock : Block
    {
        #region - Constructor -

        public PBGetScreenControlBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The data carries two parts, the stored screen name and the stored control name.
            var (scr, ctrl) = DataHelper.SplitData<string, string>(data);

            var screens = ScreenHelper.GetScreenTitles();
            var screenField = new FieldDropdown(screens, scr);
            // The handler is hooked up before the fields are appended, so that picking another
            // screen later refreshes the CONTROL options.
            screenField.Control.SelectionChanged += OnControlFieldSelectionChanged;

            var controls = ScreenHelper.GetScreenControls(scr);

            // The fallback runs when the stored screen yields no controls or no longer lists the
            // stored control. A null control is tested against "-" instead.
            if (controls == null || controls.Length == 0 || !controls.Contains(ctrl ?? "-"))
            {
                if (screens != null && screens.Length > 0)
                {
                    // This keeps the stored screen when it still exists, else takes the first
                    // screen, and selects its first control if it has any.
                    controls = ScreenHelper.GetScreenControls(screens.Contains(scr) ? scr : screens[0]) ?? Array.Empty<string>();
                    // If the chosen screen lists no controls, ctrl ends up null and the CONTROL
                    // dropdown gets an empty list.
                    ctrl = controls.FirstOrDefault();
                }
                else
                {
                    // With no screens at all, the block shows only an error label and still gets
                    // its colour and its Control output. No SCREEN or CONTROL field is appended,
                    // and the constructor returns early.
                    AppendDummyInput().AppendField(Loc("_General_ERRORPb_get_screen_control"));
                    SetColour(Constants.BlocksHueObdenixRuntime, false);
                    SetOutput(true, "Control");
                    return;
                }
            }

            // Example: for data "Screen1~Button1", where Screen1 still lists Button1, the fallback
            // is skipped and the dropdowns open on Screen1 and Button1.
            AppendDummyInput()
                .AppendField(Loc("_General_InScreen"))
                .AppendField(screenField, "SCREEN")
                .AppendField(Loc("_General_GetControl"))
                .AppendFieldDropdown(controls, ctrl, "CONTROL");

            #region Initialize UI

            // Hue
            SetColour(Constants.BlocksHueObdenixRuntime, false);
            SetOutput(true, "Control"); // Return-Type

            #endregion

            // Initialize Tooltip
            SetToolTip(Loc("_General_GetsTheSelectedControl_"));

        }

        #endregion

        #region Implementation of Block abstract functions

        /// <summary>
        /// Generates the corresponding Lua code to the block.
        /// </summary>
        /// <returns>Returns the generated Lua code.</returns>
        public override CodeInfo GenerateCode()
        {
            string screen = (string)GetFieldValue("SCREEN");
            // With a screen set, this emits a path such as screens['Screen1'].Button1. Without a
            // screen value, it emits a fixed Unknown path so that generation still returns code.
            if (screen != null)
            {
                string control = (string)GetFieldValue("CONTROL");
                return ($"screens['{screen}'].{control}", 0);
            }

            return ("screens['Unknown'].Unknown", 0);
        }

        protected override bool ValidateCore()
        {
            string screen = (string)GetFieldValue("SCREEN");
            string controlName = (string)GetFieldValue("CONTROL");
            // The empty third argument means no template control is involved, unlike the property
            // blocks, which pass their template name.
            return ValidationHelper.IsScreenControlValid(screen, controlName,"");
        }
        #endregion
        void OnControlFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // If GetField yields no FieldDropdown, the ?. leaves screenName null. That takes the
            // empty-list branch and clears the control options.
            var screenName = (string)((GetField("SCREEN") as FieldDropdown)?.GetValue());
            var controls = screenName.IsNullOrEmpty() ? System.Array.Empty<string>() : ScreenHelper.GetScreenControls(screenName);
            (GetField("CONTROL") as FieldDropdown)?.SetOptions(controls);
        }

    }
}
