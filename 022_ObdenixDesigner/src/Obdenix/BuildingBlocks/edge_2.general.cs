/*
 * Defines designer blocks that emit Lua calls into the runtime and obdenix tables: playing sounds,
 * reading and setting the proxy, showing dialogs and notifications, clearing browser data,
 * restarting or shutting down, and reading edge port values. Each block builds its visible inputs
 * and fields in its constructor, and its GenerateCode override later reads those same field and
 * input names back to assemble the script text. Value blocks return a CodeInfo holding an
 * expression and an Order, while statement blocks return a string ending in a newline. Some blocks
 * keep constructor-time state, parsed from the data argument, that decides both their layout and
 * the code they emit.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Obdenix.ExtensionKit;
    using static Obdenix.BuildingBlocks.Blockx;
    using Obdenix.Common;
    using Obdenix.Designer.Helpers;
    using System.Windows;

    /// <summary>
    /// Statement block that emits a runtime.playsound call for the sound chosen in its dropdown,
    /// with a clickable icon that previews the sound inside the designer.
    /// </summary>
    [TypeName(@"pb_play_sound")]
    [BlockDescription(@"play sound", @"Statement", @"SOUND:Enum(Warning1|WarningSeatbelt|AlarmClock|AlarmFatal|Airhorn|Siren|BuzzerLong|Beep|BeepLong)", "<block type=\"pb_play_sound\"><field name=\"SOUND\">beep</field></block>")]
    public class PBPlaySoundBlock : Block
    {
        /// <summary>
        /// Click handler on the preview icon; it plays the currently selected sound locally and
        /// does not touch generated code.
        /// </summary>
        private void OnUpdatePathIconMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Falls back to "buzzer" when the SOUND field value is not a string, so the preview
            // always has a name to play.
            var soundType = GetFieldValue("SOUND") as string ?? "buzzer";
            Obdenix.Designer.Helpers.SoundHelper.PlaySound(soundType);
        }

        /// <summary>
        /// Hover feedback: the icon is dimmed to half opacity while the pointer is over it and
        /// restored to 1.0 on leave.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 1.0;
        }

        /// <summary>
        /// Builds the icon field and wires it to the three mouse handlers above, so the handlers
        /// only run for controls created here.
        /// </summary>
        private FieldPath CreatePathIconField()
        {
            var pathIconField = new FieldPath("M3 3.46424V20.5358C2.99998 20.7889 3.06259 21.0377 3.18173 21.2579C3.30086 21.4781 3.47245 21.6622 3.67974 21.7922C3.88704 21.9222 4.12295 21.9937 4.36447 21.9996C4.60598 22.0055 4.84484 21.9458 5.05773 21.8261L20.2629 13.2904C20.4857 13.1652 20.6719 12.9792 20.8017 12.7519C20.9315 12.5247 21 12.2648 21 12C21 11.7352 20.9315 11.4753 20.8017 11.2481C20.6719 11.0208 20.4857 10.8348 20.2629 10.7096L5.05773 2.17388C4.84484 2.05423 4.60598 1.99446 4.36447 2.0004C4.12295 2.00635 3.88704 2.0778 3.67974 2.20779C3.47245 2.33778 3.30086 2.52187 3.18173 2.74208C3.06259 2.96229 2.99998 3.21111 3 3.46424V3.46424Z", 20, 20, 24, 24);
            var tooltipText = "Play sound";

            // An arrow cursor and a tooltip are set on the icon's control, and hover plus
            // left-click handlers are attached to it.
            pathIconField.Control.Cursor = System.Windows.Input.Cursors.Arrow;
            pathIconField.Control.ToolTip = tooltipText;
            pathIconField.Control.MouseEnter += OnPathIconMouseEnter;
            pathIconField.Control.MouseLeave += OnPathIconMouseLeave;
            // A left click plays whatever SOUND currently holds, so changing the dropdown changes
            // what the preview plays.
            pathIconField.Control.MouseLeftButtonDown += OnUpdatePathIconMouseLeftButtonDown;

            return pathIconField;
        }

        /// <summary>
        /// Lays out one row in this order: a label, the sound dropdown and the preview icon. It
        /// then makes the block a chainable statement with no output value.
        /// </summary>
        public PBPlaySoundBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            // Maps dropdown labels to the values stored in the SOUND field; the stored value, not
            // the label, reaches GenerateCode and the preview.
            var options = new Dictionary<string, string>
            {
                {"Buzzer", "buzzer"},
                {"Confirm", "confirm"},
                {"Pulse", "pulse"},
                {"Siren", "siren"},
                {"Airhorn", "airhorn"},
                {"Beep", "beep"}
            };

            // The dropdown is registered under "SOUND", the name that the click handler and
            // GenerateCode both read back.
            AppendDummyInput("SOUND")
            .AppendField(Loc("_General_PlaySound"), null)
            .AppendFieldDropdown(options, "SOUND")
            .AppendField(CreatePathIconField(), "PLAYICON");

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_PlaySound"));
        }

        /// <summary>
        /// Emits the selected value as a single-quoted Lua string, so choosing Beep yields
        /// runtime.playsound('beep') followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var dropdownValue = "'" + GetFieldValue("SOUND") + "'";
            return "runtime.playsound(" + dropdownValue + ")\n";
        }
    }

    /// <summary>
    /// Value block of type String that reads the configured proxy address at run time. It has no
    /// inputs and returns the call obdenix.getproxyaddress() as its expression.
    /// </summary>
    [TypeName(@"pb_proxy_get_address")]
    [BlockDescription(@"Returns the address of the configured proxy", @"String", @"-", "<block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"pb_proxy_get_address\" /></value></block>")]
    public class PBProxyGetAddressBlock : Block
    {
        public PBProxyGetAddressBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_GetProxyAddress"), null);

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc("SnippetsCollection_GetProxyAddressTip"));
        }

        /// <summary>
        /// Returns the call as an expression with Order.High rather than as a statement, because
        /// the block is plugged into another block's value input.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            return new CodeInfo("obdenix.getproxyaddress()", Order.High);
        }
    }

    /// <summary>
    /// String value block for the proxy bypass list; per its description, the runtime returns the
    /// entries joined with a semicolon.
    /// </summary>
    [TypeName(@"pb_proxy_get_bypass_list")]
    [BlockDescription(@"Returns the list of addresses or domains that bypass the proxy. The proxies are joined as a string with a ; as Delimiter", @"String", @"-", "<block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"pb_proxy_get_bypass_list\" /></value></block>")]
    public class PBProxyGetBypassListBlock : Block
    {
        public PBProxyGetBypassListBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_GetProxyByPassList"), null);

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc("SnippetsCollection_GetProxyByPassListTip"));
        }

        public override CodeInfo GenerateCode()
        {
            return new CodeInfo("obdenix.getproxybypasslist()", Order.High);
        }
    }

    /// <summary>
    /// Boolean value block telling whether local addresses bypass the proxy, suited to conditions
    /// such as the if-block in its example.
    /// </summary>
    [TypeName(@"pb_proxy_get_bypass_local")]
    [BlockDescription(@"Indicates whether local addresses should bypass the proxy", @"Boolean", @"-", "<block type=\"controls_ifelseif_growable\" ELSEIFS=\"0\"> <value name=\"IF0\"> <block type=\"pb_proxy_get_bypass_local\" /> </value> <statement name=\"DO0\"> <block type=\"pb_log_text\"> <value name=\"VALUE\"> <block type=\"text\"> <field name=\"TEXT\">proxy bypasses local</field> </block> </value> </block> </statement></block>")]
    public class PBProxyGetBypassLocalBlock : Block
    {
        public PBProxyGetBypassLocalBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_GetProxyBypassLocal"), null);

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("SnippetsCollection_GetProxyBypassLocalTip"));
        }

        public override CodeInfo GenerateCode()
        {
            return new CodeInfo("obdenix.getproxybypasslocal()", Order.High);
        }
    }

    /// <summary>
    /// Boolean value block returning the proxy's current state via obdenix.getproxystate().
    /// </summary>
    [TypeName(@"pb_proxy_get_state")]
    [BlockDescription(@"Returns the current state of the configured proxy", @"Boolean", @"-", "<block type=\"controls_ifelseif_growable\" ELSEIFS=\"0\"> <value name=\"IF0\"> <block type=\"pb_proxy_get_state\" /> </value> <statement name=\"DO0\"> <block type=\"pb_log_text\"> <value name=\"VALUE\"> <block type=\"text\"> <field name=\"TEXT\">proxy up and running</field> </block> </value> </block> </statement></block>")]
    public class PBProxyGetStateBlock : Block
    {
        public PBProxyGetStateBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_GetProxyState"), null);

            SetColour(Constants.BlocksHueText);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("SnippetsCollection_GetProxyStateTip"));
        }

        public override CodeInfo GenerateCode()
        {
            return new CodeInfo("obdenix.getproxystate()", Order.High);
        }
    }

    /// <summary>
    /// String value block giving the runtime's last error message; it has an output but no tooltip.
    /// </summary>
    [TypeName(@"pb_runtime_last_error_message")]
    [BlockDescription(@"—", @"String", @"—", "<block type=\"pb_runtime_last_error_message\" />")]
    public class PBRuntimeLastErrorMessage : Block
    {
        public PBRuntimeLastErrorMessage(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("_General_LastErrorMessage"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
        }

        /// <summary>
        /// Emits a plain field access instead of a call, returned with Order.Atomic.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            return new CodeInfo("runtime.lasterrormessage", Order.Atomic);
        }
    }

    /// <summary>
    /// Generic statement block whose label and Lua method name both come from the data string given
    /// at construction.
    /// </summary>
    [TypeName(@"pb_runtime_method")]
    [BlockDescription(@"Call method.", @"Statement", @"—")]
    public class PBRuntimeMethodBlock : Block
    {
        /// <summary>
        /// Lua method name on the runtime table, fixed at construction and used unchanged by
        /// GenerateCode.
        /// </summary>
        private string _luaMethod;

        /// <summary>
        /// The data argument carries two strings: first a localization key for the label, then the
        /// method name.
        /// </summary>
        public PBRuntimeMethodBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            // SplitData returns a pair; Item1 becomes the label key and Item2 the method to call.
            var nameAndMethod = DataHelper.SplitData<string, string>(data);
            var name = nameAndMethod.Item1;
            var method = nameAndMethod.Item2;
           
            _luaMethod = method;


            // The label is the localized text for the key from data, so the same class can display
            // a different label for each method.
            AppendDummyInput().AppendField(Loc(name), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_CallMethod_"));
        }

        /// <summary>
        /// With a method name of reboot, for example, this emits runtime.reboot() followed by a
        /// newline; no arguments are ever passed.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            return "runtime." + _luaMethod + "()\n";
        }
    }

    /// <summary>
    /// Statement block that sets the proxy from four value inputs: two strings (address and bypass
    /// list) and two booleans (skip local and enabled).
    /// </summary>
    [TypeName(@"pb_set_proxy")]
    [BlockDescription(@"TBD")]
    public class PBSetProxyBlock : Block
    {
        public PBSetProxyBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            AppendDummyInput()
            .AppendField(Loc("_General_ProxyServer"), null);

            // Each value input has a type check, so only String-typed blocks can connect to
            // ADDRESS and BYPASSLIST.
            AppendValueInput("ADDRESS")
            .SetCheck("String")
            .AppendField(Loc("_General_Address"), null);

            AppendValueInput("BYPASSLIST")
            .SetCheck("String")
            .AppendField(Loc("_General_BypassList"), null);

            AppendValueInput("SKIPLOCAL")
            .SetCheck("Boolean")
            .AppendField(Loc("_General_DoNotUseForLocalAddresses"), null);

            // ENABLED and SKIPLOCAL accept Boolean blocks only; GenerateCode reads them by these
            // exact names.
            AppendValueInput("ENABLED")
            .SetCheck("Boolean")
            .AppendField(Loc("_General_UseProxyServer"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetInputsInline(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_SetBoxProxy_ToolTop"));
        }

        /// <summary>
        /// The argument order (address, bypass list, skip local, enabled) must match
        /// obdenix.setproxy. Unconnected inputs fall back to '' for strings and false for
        /// booleans, so the call always has four arguments.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            // ValueToCode yields null for an unconnected input, and the ?? operator substitutes a
            // literal so the argument list keeps its shape.
            string address = Lua.ValueToCode(this, "ADDRESS", Order.High) ?? "''";
            string bypassList = Lua.ValueToCode(this, "BYPASSLIST", Order.High) ?? "''";
            string skipLocal = Lua.ValueToCode(this, "SKIPLOCAL", Order.High) ?? "false";
            string enabled = Lua.ValueToCode(this, "ENABLED", Order.High) ?? "false";

            return $"obdenix.setproxy({address}, {bypassList}, {skipLocal}, {enabled})\n";
        }
    }

    /// <summary>
    /// Popup dialog block registered under two type names. The data flag picks between two layouts:
    /// one with two custom answer buttons, each tied to a script function, or one with a single
    /// optional callback.
    /// </summary>
    [TypeName(@"pb_show_dialog", @"pb_show_dialog_2")]
    [BlockDescription(@"Display popup defined by various parameters.", @"Statement", @"HEADER:String; ANSWER1FUNC:Enum; TEXT:String; ANSWER2FUNC:Enum; ANSWER1:String; DEFAULTFUNC:Enum; ANSWER2:String", "<block type=\"pb_show_dialog\" data=\"True\"><value name=\"HEADER\"><block type=\"text_2\"><field name=\"TEXT\">Popup with custom answers header</field></block></value><value name=\"TEXT\"><block type=\"text_2\"><field name=\"TEXT\">Popup with custom answers body. You can attach your own functions to buttons below, as well as change their text.</field></block></value><value name=\"ANSWER1\"><block type=\"text_2\"><field name=\"TEXT\">I agree</field></block></value><field name=\"ANSWER1FUNC\">AggreeFunction</field><value name=\"ANSWER2\"><block type=\"text_2\"><field name=\"TEXT\">I decline</field></block></value><field name=\"ANSWER2FUNC\">DisagreeFunction</field></block>")]
    public class PBShowDialogBlock : Block
    {
        /// <summary>
        /// Set once from data and never changed; the constructor layout, GenerateCode and
        /// ValidateCore all branch on it, so the three stay consistent.
        /// </summary>
        private bool _withCustomAnswers;

        public PBShowDialogBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            // Parses the bool flag from data; the block example passes data="True" for the
            // custom-answers layout.
            _withCustomAnswers = DataHelper.SplitData<bool>(data);

            var functions = DataHelper.GetFunctionScriptNames(true, Presence.None, Presence.None);
            // In the custom-answers layout each button needs a function to pick, so an empty or
            // null function list marks the block invalid.
            if (_withCustomAnswers == true && (functions == null || functions.Length == 0))
            {
                SetIsValid(false);
            }

            // Only the single-callback layout gets an extra choice, because there the callback is
            // optional.
            if(_withCustomAnswers == false)
            {
                var both = new List<string>(functions);
                both.Insert(0, "<none>"); 
                functions = both.ToArray(); 
            }

            AppendDummyInput()
            .AppendField(Loc("_General_ShowDialogWith"), null);

            AppendValueInput("HEADER")
            .SetCheck("String")
            .AppendField(Loc("_General_Header"), null);

            AppendValueInput("TEXT")
            .SetCheck("String")
            .AppendField(Loc("_General_Text_1"), null);

            // The custom layout adds two rows for each answer: a text input, then a dropdown of
            // functions named ANSWER1FUNC and ANSWER2FUNC.
            if (_withCustomAnswers)
            {
                AppendValueInput("ANSWER1")
                .SetCheck("String")
                .AppendField(Loc("_General_Answer_1"), null);

                AppendDummyInput()
                .AppendField(Loc("_General_RunFunction"), null)
                .AppendFieldDropdown(functions, "ANSWER1FUNC");

                AppendValueInput("ANSWER2")
                .SetCheck("String")
                .AppendField(Loc("_General_Answer_2_1"), null);

                AppendDummyInput()
                .AppendField(Loc("_General_RunFunction"), null)
                .AppendFieldDropdown(functions, "ANSWER2FUNC");
            }
            else
            {
                // The single-callback layout uses DEFAULTFUNC, the only function field that
                // GenerateCode and ValidateCore read in this mode.
                AppendDummyInput()
                .AppendField(Loc("_General_RunFunction"), null)
                .AppendFieldDropdown(functions, "DEFAULTFUNC");
            }

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetInputsInline(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_DisplayDialogDefinedByVariousParameters_"));
        }

        /// <summary>
        /// Header and body default to '' when unconnected. Custom answers emit six arguments:
        /// header, body, two answer texts, then the two function names.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var headertext = Lua.ValueToCode(this, "HEADER", Order.High) ?? "''";
            var bodytext = Lua.ValueToCode(this, "TEXT", Order.High) ?? "''";

            if (_withCustomAnswers)
            {
                var answer1 = Lua.ValueToCode(this, "ANSWER1", Order.High) ?? "''";
                var answer2 = Lua.ValueToCode(this, "ANSWER2", Order.High) ?? "''";
                // Function names are emitted bare, not quoted, so they become references to Lua
                // functions. A non-string field value becomes nil.
                var answer1fun = GetFieldValue("ANSWER1FUNC") as string ?? "nil";
                var answer2fun = GetFieldValue("ANSWER2FUNC") as string ?? "nil";

                return $"runtime.showdialog({headertext}, {bodytext}, {answer1}, {answer2}, {answer1fun}, {answer2fun})\n";
            }
            else
            {
                var fun = GetFieldValue("DEFAULTFUNC") as string ?? "nil";
                if (fun == "<none>")
                    return $"runtime.showdialog({headertext}, {bodytext})\n";
                return $"runtime.showdialog({headertext}, {bodytext}, {fun})\n";
            }
        }

        /// <summary>
        /// Each selected function name must pass IsDialogFunctionValid; in the custom layout both
        /// answers are checked, and the first failure returns false at once.
        /// </summary>
        protected override bool ValidateCore()
        {
            if (_withCustomAnswers)
            {
                // A failure on ANSWER1FUNC returns false right away, and ANSWER2FUNC is checked
                // only after ANSWER1FUNC passes.
                if (ValidationHelper.IsDialogFunctionValid(GetFieldValue("ANSWER1FUNC") as string ?? "nil") == false)
                    return false;
                return ValidationHelper.IsDialogFunctionValid(GetFieldValue("ANSWER2FUNC") as string ?? "nil");
            }

            return ValidationHelper.IsDialogFunctionValid(GetFieldValue("DEFAULTFUNC") as string ?? "nil");
        }
    }

    /// <summary>
    /// Notification statement block with a message input, an INFO or ERROR type, and a duration
    /// that is either a number of seconds or "INF" for no set duration.
    /// </summary>
    [TypeName(@"pb_show_notification")]
    [BlockDescription(@"Display notification dialog.", @"Statement", @"MESSAGE:String", "<block type=\"pb_show_notification\"><field name=\"TYPE\">INFO</field><value name=\"MESSAGE\"><block type=\"text\"><field name=\"TEXT\">Die Daten wurden erfolgreich importiert.</field></block></value><field name=\"DURATION\">2</field><field name=\"DURATIONSELECTOR\">SEC</field></block>")]
    public class PBShowNotificationBlock : Block
    {

        /// <summary>
        /// Kept as fields so the constructor can attach the selection handler and place both
        /// controls in the duration row.
        /// </summary>
        private FieldDropdown _durationDropdown;
        private FieldNumber _durationField;

        public PBShowNotificationBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            // The duration selector stores "SEC" or "INF"; its SelectionChanged event drives
            // SetDurationVisibility.
            _durationDropdown = new FieldDropdown(new OptionList { { Loc("PBShowNotificationBlock_Seconds"), "SEC" }, { Loc("PBShowNotificationBlock_Ever"), "INF" } });
            _durationDropdown.Control.SelectionChanged += OnDurationDropdownSelectionChanged;
            // The number field starts at 5 and is appended under the name "DURATION".
            _durationField = new FieldNumber("5");

            AppendValueInput("MESSAGE")
            .SetCheck("String")
            .AppendField(Loc("_General_ShowNotification"), null)
            .AppendField(Loc("_General_As"), null)
            .AppendFieldDropdown(new OptionList { { Loc("PBShowNotificationBlock_Info"), "INFO" }, { Loc("PBShowNotificationBlock_Error"), "ERROR" } }, "TYPE");

            AppendDummyInput("DURATIONINPUT")
            .AppendField(Loc("PBShowNotificationBlock_For"), null)
            .AppendField(_durationField, "DURATION")
            .AppendField(_durationDropdown, "DURATIONSELECTOR");
            // Called only after the DURATIONINPUT row is appended, because SetDurationVisibility
            // looks up the DURATIONSELECTOR and DURATION fields by name.
            SetDurationVisibility();

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetInputsInline(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_DisplayNotificationDialog_"));
        }

        /// <summary>
        /// Picks one of four calls based on type and duration. With INF, or with a duration of 0 or
        /// less, the options call gets no argument; otherwise the seconds are multiplied by 1000.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            // Despite the variable name, this holds the selector's stored value, "SEC" or "INF",
            // which is compared below ignoring case.
            var selectedDurationIndex = GetFieldValue<string>("DURATIONSELECTOR");
            string code;
            var durationSeconds = GetFieldValue<double>("DURATION");
            var text = Lua.ValueToCode(this, "MESSAGE", Order.High) ?? "''";

            // A zero or negative number is treated the same as INF, so it never reaches the
            // multiplied form.
            if (selectedDurationIndex.Equals("INF", StringComparison.InvariantCultureIgnoreCase) || durationSeconds <= 0)
            {
                if ((string)GetFieldValue("TYPE") == "INFO")
                {
                    code = "runtime.shownotification(" + text + ", notifieroptions.formessages())\n";
                }
                else
                {
                    code = "runtime.shownotification(" + text + ", notifieroptions.forerrormessages())\n";
                }
            }
            else
            {
                if ((string)GetFieldValue("TYPE") == "INFO")
                {
                    // For example, INFO with 2 seconds emits runtime.shownotification(text,
                    // notifieroptions.formessages(2000)).
                    code = $"runtime.shownotification({text}, notifieroptions.formessages({durationSeconds * 1000}))\n";
                }
                else
                {
                    code = $"runtime.shownotification({text}, notifieroptions.forerrormessages({durationSeconds * 1000}))\n";
                }
            }
            return code;
        }

        /// <summary>
        /// Updates visibility of the number field whenever the selector changes.
        /// </summary>
        private void OnDurationDropdownSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // Reacts only when an item was added to the selection, ignoring changes that only
            // remove one.
            if (args.AddedItems.Count > 0)
                SetDurationVisibility();
        }

        /// <summary>
        /// With INF the number field is collapsed. Otherwise it is made visible only when
        /// GetInput("DURATION") returns null.
        /// </summary>
        private void SetDurationVisibility()
        {
            // Equals compares against "INF" exactly here, while GenerateCode compares ignoring
            // case.
            if (GetFieldValue("DURATIONSELECTOR").Equals("INF"))
                GetField("DURATION").Control.Visibility = Visibility.Collapsed;
            else if (GetInput("DURATION") == null)
                GetField("DURATION").Control.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Statement block that emits obdenix.clearbrowsercache(); its example chains it with the
    /// clear-cookies block.
    /// </summary>
    [TypeName(@"pb_system_clearbrowsercache")]
    [BlockDescription(@"Clear browser cache (requires restart)", @"Statement", @"—", "<block type=\"pb_system_clearbrowsercache\"><next><block type=\"pb_system_clearbrowsercookies\" /></next></block>")]
    public class PBSystemClearBrowserCacheBlock : Block
    {
        public PBSystemClearBrowserCacheBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_ClearBrowserCache"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_ClearBrowserCacheTip"));
        }

        public override CodeInfo GenerateCode()
        {
            return "obdenix.clearbrowsercache()\n";
        }
    }

    [TypeName(@"pb_system_clearbrowsercookies")]
    [BlockDescription(@"Clear browser cookies", @"Statement", @"—", "<block type=\"pb_system_clearbrowsercookies\" />")]
    public class PBSystemClearBrowserCookiesBlock : Block
    {
        public PBSystemClearBrowserCookiesBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_ClearBrowserCookies"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("SnippetsCollection_ClearBrowserCookiesTip"));
        }

        public override CodeInfo GenerateCode()
        {
            return "obdenix.clearbrowsercookies()\n";
        }
    }

    /// <summary>
    /// Statement block that emits obdenix.restart with a delay taken from the SECONDS number field,
    /// which starts at 10.
    /// </summary>
    [TypeName(@"pb_system_restart")]
    [BlockDescription(@"Restart the Obdenix Box.", @"Statement", @"SECONDS:Number", "<block type=\"pb_system_restart\"><field name=\"SECONDS\">5</field></block>")]
    public class PBSystemRestartBlock : Block
    {
        public PBSystemRestartBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("_General_RestartIn"), null)
            .AppendFieldNumber(10, 0, null, 1, "SECONDS")
            .AppendField(Loc("_General_Seconds"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_RestartTheObdenixBox_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Flooring drops any fraction, so 7.9 emits obdenix.restart(7).
            double duration = Math.Floor(GetFieldValue<double>("SECONDS"));
            return $"obdenix.restart({duration})\n";
        }
    }

    /// <summary>
    /// Shutdown counterpart of the restart block, with the same SECONDS field and the same code
    /// shape.
    /// </summary>
    [TypeName(@"pb_system_shutdown")]
    [BlockDescription(@"Shutdown the Obdenix Box.", @"Statement", @"SECONDS:Number", "<block type=\"pb_system_shutdown\"><field name=\"SECONDS\">5</field></block>")]
    public class PBSystemShutdownBlock : Block
    {
        public PBSystemShutdownBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
        {
            AppendDummyInput()
            .AppendField(Loc("_General_ShutdownIn"), null)
            .AppendFieldNumber(10, 0, null, 1, "SECONDS")
            .AppendField(Loc("_General_Seconds"), null);

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_ShutdownTheObdenixBox_"));
        }

        /// <summary>
        /// Floors the delay the same way as restart, so 3.4 becomes obdenix.shutdown(3).
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            double duration = Math.Floor(GetFieldValue<double>("SECONDS"));
            return $"obdenix.shutdown({duration})\n";
        }
    }

    /// <summary>
    /// Boolean value block that reads an input or output line of an edge device from the e.data
    /// table by direction and port number.
    /// </summary>
    [TypeName(@"pb_edge_inputoutput")]
    [BlockDescription(@"Edge is not supported")]
    public class PBEdgeInputOutputBlock : Block
    {
        public PBEdgeInputOutputBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            AppendDummyInput()
            .AppendField(Loc("PBEdgePortsBlock_GetBooleanOf"), null)
            .AppendFieldDropdown(new string[] { "In", "Out" }, "INOUT")
            .AppendFieldDropdown(new string[] { "0", "1", "2", "3" }, "PORT");

            SetColour(Constants.BlocksHueGlobalVariables);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("PBEdgePortsBlock_GiveBackBooleanOfCurrentValue"));
        }

        public override CodeInfo GenerateCode()
        {
            // Both dropdowns store their shown text, so the values are "In"/"Out" and "0" to "3".
            var inout = GetFieldValue("INOUT").ToString();
            var port = GetFieldValue("PORT").ToString();
            // The direction is lower-cased and joined to the port, so In with port 2 emits
            // e.data.in2 as an atomic expression.
            return new CodeInfo("e.data." + inout.ToLower() + port, Order.Atomic);
        }
    }

    /// <summary>
    /// Value block that reads either the value or the voltage of one of four edge ports.
    /// </summary>
    [TypeName(@"pb_edge_port")]
    [BlockDescription(@"Edge is not supported")]
    public class PBEdgePortBlock : Block
    {
        public PBEdgePortBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            // Keys are localized labels from the resources and values are the fixed Lua member
            // names, so generated code is the same in any language.
            Dictionary<string, string> part1 = new Dictionary<string, string>();
            part1.Add(ResourcesHelper.GetValue("PbEdgePortBlock_Value"), "value");
            part1.Add(ResourcesHelper.GetValue("PbEdgePortBlock_Voltage"), "voltage");

            Dictionary<string, string> dicportnames = new Dictionary<string, string>();
            dicportnames.Add("Port 1", "port1");
            dicportnames.Add("Port 2", "port2");
            dicportnames.Add("Port 3", "port3");
            dicportnames.Add("Port 4", "port4");

            AppendDummyInput()
            .AppendField(Loc("PbEdgePortBlock_Get"), null)
            .AppendFieldDropdown(part1, "VALUE")
            .AppendField(Loc("PbEdgePortBlock_Of"), null)
            .AppendFieldDropdown(dicportnames, "PORT");

            SetColour(Constants.BlocksHueGlobalVariables);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ValueOrVoltageOfAPort"));
        }

        public override CodeInfo GenerateCode()
        {
            var value = GetFieldValue("VALUE").ToString();
            var port = GetFieldValue("PORT").ToString();
            // Builds a member path with the port first, so Port 3 with Voltage emits
            // e.port3.voltage.
            return new CodeInfo("e." + port + "." + value, Order.Atomic);
        }
    }

    /// <summary>
    /// Boolean block that tells whether an edge value was refreshed; the data string decides which
    /// kind of edge device, and so which options, the block serves.
    /// </summary>
    [TypeName(@"pb_edge_refreshed")]
    [BlockDescription(@"Edge is not supported")]
    public class PBEdgeRefreshedBlock : Block
    {
        /// <summary>
        /// Set once in the constructor from data and read in GenerateCode to choose the expression
        /// shape.
        /// </summary>
        private ObdenixEdgeType _edgeType;
        public PBEdgeRefreshedBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
        {
            string[] options;
            // Only the exact string "Edge1" selects the Edge1 option set; null, empty or any other
            // text selects EdgeAdc.
            if (!string.IsNullOrEmpty(data) && data.Equals("Edge1"))
            {
                _edgeType = ObdenixEdgeType.Edge1;
                options = new[] { "Connection", "Text", "In0", "In1", "In2", "In3", "Out0", "Out1", "Out2", "Out3" };
            }
            else
            {
                // EdgeAdc offers the connection plus four ports, whose refresh state GenerateCode
                // reads through a changed member.
                _edgeType = ObdenixEdgeType.EdgeAdc;
                options = new[] { "Connection", "Port1", "Port2", "Port3", "Port4" };
            }

            AppendDummyInput()
            .AppendField(Loc("PBEdgeRefreshedBlock_WasValue"), null)
            .AppendFieldDropdown(options, "VALUE")
            .AppendField(Loc("PBEdgeRefreshedBlock_Refreshed"), null);

            SetColour(Constants.BlocksHueGlobalVariables);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed"));
        }

        public override CodeInfo GenerateCode()
        {
            var valueitem = GetFieldValue("VALUE").ToString();
            // For Edge1 the lower-cased option is used directly, so Out1 emits e.out1.
            if (this._edgeType == ObdenixEdgeType.Edge1)
            {
                return new CodeInfo(string.Concat("e." + valueitem.ToLower()), Order.Atomic);
            }

            // For EdgeAdc ".changed" is appended, so Port2 emits e.port2.changed.
            return new CodeInfo(string.Concat("e." + valueitem.ToLower() + ".changed"), Order.Atomic);
        }
    }
}
