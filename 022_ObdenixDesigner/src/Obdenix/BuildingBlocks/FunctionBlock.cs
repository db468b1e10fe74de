/*
 * Turns a chosen function into Lua code through three visual blocks. The first calls a script
 * function picked from a dropdown. The second calls a method on a screen control, described
 * entirely by the block's data string. The third calls a function of an extension list, chosen
 * through a LIST dropdown that fills a FUNC dropdown. The first and third blocks build argument
 * sockets named _p0, _p1 and so on from the chosen function's parameter list, and their
 * GenerateCode walks that same list by the same index. Each argument is the connected value, a
 * typed default or nil. A data flag makes the block either a typed value block or a statement
 * block with previous/next connections. Selection handlers rebuild the sockets and the output type
 * when the choice changes.
 */
using System;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Calls a function script. The data string carries only the return-value flag, so the sample
    /// data="False" gives a statement block with LoadAudit preselected in FUNC.
    /// </summary>
    [TypeName("pb_run_func")]
    [BlockDescription("Run the selected function.", "Statement", "—",
        "<block type=\"pb_run_func\" data=\"False\">" +
            "<field name=\"FUNC\">LoadAudit</field>" +
        "</block>"
    )]
    public class PBRunFunctionBlock : Block
    {
        /// <summary>
        /// Set once in the constructor and not changed afterwards. It selects which function names
        /// are offered, whether the block has an output or previous/next connections, and whether
        /// code is returned as an expression or as a line.
        /// </summary>
        private bool _withReturnValue;

        public PBRunFunctionBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            // Defaults to false when the data has no flag, so a freshly placed block is a
            // statement block.
            _withReturnValue = DataHelper.SplitData<bool>(data, false); // Value is not set on initial load

            //Function field
            string[] functionNames = DataHelper.GetFunctionScriptNames(true, Presence.Optional, _withReturnValue ? Presence.Required : Presence.Forbidden);

            // The name list asks for return values as Required for value blocks and Forbidden for
            // statement blocks, so each variant offers only functions matching its shape.
            string activeFunction = null;
            FieldDropdown functionField = null;

            // With no candidate functions, the block is marked invalid and gets an empty dropdown.
            // activeFunction stays null, so UpdateInputs adds no sockets and SetOutputToReturnType
            // falls back to a string output.
            if (functionNames == null || functionNames.Length == 0)
            {
                SetIsValid(false);
                functionField = new FieldDropdown(new string[0]);
            }
            else
            {
                activeFunction = functionNames.First();
                functionField = new FieldDropdown(functionNames, activeFunction);
            }

            // The handler runs on later user selections. The initial preselection is handled by
            // the explicit UpdateInputs and SetOutputToReturnType calls below.
            functionField.Control.SelectionChanged += OnFuncFieldSelectionChanged;

            // Actual block
            AppendDummyInput()
                .AppendField(Loc("_General_RunFunction"))
                .AppendField(functionField, "FUNC");

            // Passing false skips UpdateAfterContentChange and the custom change event while the
            // block is still being built.
            UpdateInputs(activeFunction, false);

            SetColour(Constants.BlocksHuePersonalFunctions);
            SetToolTip(Loc("_General_RunTheSelectedFunction_"));

            if (_withReturnValue)
            {
                SetOutputToReturnType(activeFunction);
            }
            else
            {
                SetPreviousStatement(true);
                SetNextStatement(true);
            }
        }

        /// <summary>
        /// Copies the current FUNC selection onto the marker block, so it names the same function.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("FUNC"), "FUNC");
        }

        /// <summary>
        /// Maps the function's return type to the output check. Number gives DataType.Number and
        /// Boolean gives DataType.Boolean. Any other type, or a null function, gives
        /// DataType.String. Does nothing on statement blocks.
        /// </summary>
        protected virtual void SetOutputToReturnType(string func)
        {
            if (_withReturnValue)
            {
                string dataType = DataType.String;

                if (func != null)
                {
                    FunctionScriptParameterType type = DataHelper.GetFunctionScriptReturnType(func);

                    if (type == FunctionScriptParameterType.Number)
                    {
                        dataType = DataType.Number;
                    }
                    else if (type == FunctionScriptParameterType.Boolean)
                    {
                        dataType = DataType.Boolean;
                    }
                }

                // Leaves the output alone when its first check already equals the new type. For
                // example, switching between two number-returning functions makes no SetOutput
                // call.
                if (HasOutput && OutputValueConnection.GetCheck() is var checks && checks?.Length > 0 && checks[0] == dataType)
                {
                    return;
                }

                SetOutput(true, new[] { dataType });
            }
        }

        /// <summary>
        /// Removes every input whose name starts with _p, then appends one input per parameter in
        /// declared order with a running index. For example, parameters (a: Number, b: String)
        /// become _p0 checked "Number" and _p1 checked "String". A parameter of any other type
        /// still takes an index, as a dummy input showing its name and an n/a label. A null or
        /// whitespace function leaves the existing inputs untouched.
        /// </summary>
        protected virtual void UpdateInputs(string func, bool raiseEvent = true)
        {
            if (func.IsNotNullOrWhiteSpace())
            {
                RemoveInputWhereNameStartsWith("_p", true);

                int i = 0;

                foreach (var parameter in DataHelper.GetFunctionScriptParameters(func))
                {
                    if (parameter.ParameterType == FunctionScriptParameterType.Number ||
                        parameter.ParameterType == FunctionScriptParameterType.String ||
                        parameter.ParameterType == FunctionScriptParameterType.Boolean)
                    {
                        AppendValueInput($"_p{i++}")
                            .SetCheck(new[] { parameter.ParameterType.ToString() })
                            .AppendField(parameter.ParameterName);
                    }
                    else
                    {
                        AppendDummyInput($"_p{i++}")
                            .AppendField(parameter.ParameterName)
                            .AppendField(Loc("_General__n_a_"));
                    }
                }

                // Only user-driven rebuilds pass true. They refresh the block layout and raise the
                // custom change event.
                if (raiseEvent)
                {
                    UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBRunFunctionCustomEventInfo());
                }
            }
        }

        /// <summary>
        /// With no function selected, a value block returns a literal matching its output check: 0
        /// for number, false for boolean, '' otherwise. A statement block emits a Lua comment line
        /// instead.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string func = GetFieldValue<string>("FUNC");

            if (func == null)
            {
                if (_withReturnValue)
                {
                    if (HasOutput && this.OutputValueConnection.GetCheck() is var checks && checks?.Length > 0 && checks[0] is string dataType)
                    {
                        if (dataType == DataType.Number)
                        {
                            return ("0", Order.Atomic);
                        }
                        else if (dataType == DataType.Boolean)
                        {
                            return ("false", Order.Atomic);
                        }
                    }

                    return ("''", Order.Atomic);
                }
                else
                {
                    return "-- !!! The block lacks the function !!!\n";
                }
            }

            // Parameters are read again from DataHelper, and argument i is taken from socket
            // _p{i}. This matches the order in which UpdateInputs numbered the sockets.
            FunctionScriptParameterInfo[] parameters = DataHelper.GetFunctionScriptParameters(func);
            var argumentParamters = new StringBuilder();

            int i = 0;

            // Each parameter adds exactly one argument, so positions are kept. For Foo(a: Number,
            // b: String) with only _p1 connected to code C, the result is Foo(0, C). An empty
            // boolean socket gives false, and a non-value parameter gives nil.
            foreach (var param in parameters)
            {
                if (param.ParameterType == FunctionScriptParameterType.Number ||
                    param.ParameterType == FunctionScriptParameterType.String ||
                    param.ParameterType == FunctionScriptParameterType.Boolean)
                {
                    var value = Blockx.Lua.ValueToCode(this, $"_p{i}", Order.High);

                    if (value != null)
                    {
                        argumentParamters.Append(value).Append(", ");
                    }
                    else if (param.ParameterType == FunctionScriptParameterType.Number)
                    {
                        argumentParamters.Append("0, ");
                    }
                    else if (param.ParameterType == FunctionScriptParameterType.String)
                    {
                        argumentParamters.Append("'', ");
                    }
                    else if (param.ParameterType == FunctionScriptParameterType.Boolean)
                    {
                        argumentParamters.Append("false, ");
                    }
                }
                else
                {
                    argumentParamters.Append("nil, ");
                }

                i += 1;
            }

            // Trim drops the trailing space and TrimEnd the last comma: "0, C, " becomes "0, C". A
            // function with no parameters yields Foo().
            string code = func + "(" + argumentParamters.ToString().Trim().TrimEnd(',') + ")";

            // Value blocks return the call as an atomic expression. Statement blocks end it with a
            // newline to make one Lua line.
            if (_withReturnValue)
            {
                return (code, Order.Atomic);
            }

            return code + "\n";
        }

        /// <summary>
        /// Validity depends only on the selected name and the return-value flag.
        /// </summary>
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsFunctionValid(GetFieldValue<string>("FUNC"), _withReturnValue);
        }

        /// <summary>
        /// Reads the new selection straight from the dropdown and rebuilds the sockets with the
        /// change event raised. For value blocks it then retypes the output.
        /// </summary>
        private void OnFuncFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string func = (string)(GetField("FUNC") as FieldDropdown).GetValue();
            UpdateInputs(func);

            if (_withReturnValue)
            {
                SetOutputToReturnType(func);
            }
        }
    }

    /// <summary>
    /// Every part of this block comes from the tilde-separated data. The sample gives screen
    /// Assembly, control AssemblyImage, label type Refresh, Lua method refresh, an empty output
    /// type and no parameters.
    /// </summary>
    [TypeName("pb_run_func_ctrl")]
    [BlockDescription("Run the selected function.", "Statement", "—",
       "<block type=\"pb_run_func_ctrl\" data=\"Assembly~AssemblyImage~Refresh~refresh~~~\" />"
    )]
    public class PBRunFunctionControlBlock : Block
    {
        private string _screen;
        private string _control;
        private string _outputType;
        private string _luaMethodName;
        /// <summary>
        /// Parallel to _parameterTypes. Index i in both arrays describes socket _p{i}, so the types
        /// array needs at least as many entries as the names array.
        /// </summary>
        private string[] _parameterNames;
        private string[] _parameterTypes;
        private bool _isTemplateElement;

        public PBRunFunctionControlBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            // ScreenName~ControlName~ControlType~LuaMethodName~OutputType~InputParameterNames~InputParameterTypes
            (string screen,
                string control,
                string controlType,
                string luaMethod,
                string outputType,
                string inputParamNames,
                string inputParamTypes,
                string isTemplateElement) = DataHelper.SplitData<string, string, string, string, string, string, string, string>(data);

            _screen = screen;
            _control = control;
            _outputType = outputType;
            _luaMethodName = luaMethod;
            // Names and types are '#'-separated. RemoveEmptyEntries makes an empty field yield
            // zero parameters, so "count#label" with "number#string" gives _p0 checked number and
            // _p1 checked string.
            _parameterNames = inputParamNames.Split('#', StringSplitOptions.RemoveEmptyEntries);
            _parameterTypes = inputParamTypes.Split('#', StringSplitOptions.RemoveEmptyEntries);
            // Only a case-insensitive "true" sets the flag. A missing value or any other text
            // yields false.
            _isTemplateElement = isTemplateElement?.Equals("true", System.StringComparison.InvariantCultureIgnoreCase) ?? false;

            // Actual block
            var actualBlock = AppendDummyInput();

            // The control type and control name are shown as fixed text. Unlike the other blocks,
            // there is no dropdown to change them.
            actualBlock.AppendField(Loc("_General_RunFunction"))
                .AppendField(controlType) // Variable property
                .AppendField(Loc("_General_Of"))
                .AppendField(control); // Control Name

            for (int i = 0; i < _parameterNames.Length; i++)
            {
                var paramName = _parameterNames[i];

                AppendValueInput($"_p{i}")
                    .SetCheck(new[] { _parameterTypes[i] })
                    .AppendField(paramName);
            }

            SetColour(Constants.BlocksHueControls);
            SetToolTip(Loc("_General_RunTheSelectedFunction_"));

            if (_isTemplateElement)
            {
                actualBlock.SetCheck(new[] { "number" }); //RepeaterIndex dynamic number
            }

            // A non-empty output type makes a value block checked with that type. An empty one
            // makes a statement block.
            if (outputType.IsNotNullOrEmpty())
            {
                SetOutput(true, new[] { outputType });
            }
            else
            {
                SetPreviousStatement(true);
                SetNextStatement(true);
            }
        }

        /// <summary>
        /// Builds screens['S'].C.M(args) from the stored screen, control and method. The sample
        /// data generates screens['Assembly'].AssemblyImage.refresh() followed by a newline, since
        /// its output type is empty.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var argumentParamters = new StringBuilder();

            for (int i = 0; i < _parameterNames.Length; i++)
            {
                var paramType = _parameterTypes[i];
                var value = Blockx.Lua.ValueToCode(this, $"_p{i}", Order.High);

                // An empty socket falls back to a typed default. A type other than number, string
                // or boolean gets nil, so later arguments keep their positions.
                if (value != null)
                {
                    argumentParamters.Append(value).Append(", ");
                }
                else if (paramType == DataType.Number)
                {
                    argumentParamters.Append("0, ");
                }
                else if (paramType == DataType.String)
                {
                    argumentParamters.Append("'', ");
                }
                else if (paramType == DataType.Boolean)
                {
                    argumentParamters.Append("false, ");
                }
                else
                {
                    argumentParamters.Append("nil, ");
                }
            }

            string code = $"screens['{_screen}'].{_control}.{_luaMethodName}({argumentParamters.ToString().Trim().TrimEnd(',')})";

            if (string.IsNullOrEmpty(_outputType))
            {
                return code + "\n";
            }

            return (code, Order.Atomic);
        }


        /// <summary>
        /// Checks only that the screen and control pair is valid. The method name and parameters
        /// are not part of this check.
        /// </summary>
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsScreenControlValid(_screen, _control, "");
        }
    }


    /// <summary>
    /// Calls a function of an extension list. LIST picks the list and decides which names FUNC
    /// offers. The data flag has the same meaning and default as in the function script block.
    /// </summary>
    [TypeName("pb_run_func_ext")]
    [BlockDescription("Functions not added yet")]
    public class PBRunFunctionExtensionBlock : Block
    {
        private bool _withReturnValue;

        public PBRunFunctionExtensionBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            _withReturnValue = DataHelper.SplitData<bool>(data, false); // Value is not set on initial load

            //List field
            string[] listNames = DataHelper.GetExtensionListNamesWithFunctions(_withReturnValue);
            // With no lists, the block is marked invalid and activeList stays null. The function
            // dropdown then starts empty as well.
            string activeList = null;
            FieldDropdown listField = null;

            if (listNames == null || listNames.Length == 0)
            {
                SetIsValid(false);
                listField = new FieldDropdown(new string[0]);
            }
            else
            {
                activeList = listNames.First();
                listField = new FieldDropdown(listNames, activeList);
            }

            listField.Control.SelectionChanged += OnListFieldSelectionChanged;

            //Function field
            var dummyInput = AppendDummyInput()
                .AppendField(Loc("PBRunFunctionExtensionBlock_WithDatasource"))
                .AppendField(listField, "LIST");

            // Functions are loaded only for the preselected list. A null list gives an empty
            // array, so Any() and the FUNC dropdown work without names.
            string[] functionNames = (activeList == null) ? new string[0] : DataHelper.GetFunctionsOfExtensionListName(activeList, _withReturnValue);
            string activeFunction = (functionNames.Any()) ? functionNames.First() : null;

            FieldDropdown functionField = null;
            // Both branches append the same label and FUNC field; only the dropdown contents
            // differ.
            if (string.IsNullOrEmpty(activeList))
            {
                functionField = new FieldDropdown(new string[0]);
                dummyInput.AppendField(Loc("PBRunFunctionExtensionBlock_RunFunction")).AppendField(functionField, "FUNC");
            }
            else
            {
                functionField = new FieldDropdown(functionNames, activeFunction);

                dummyInput.AppendField(Loc("PBRunFunctionExtensionBlock_RunFunction"))
                    .AppendField(functionField, "FUNC");
            }

            functionField.Control.SelectionChanged += OnFuncFieldSelectionChanged;
            
            // Passing false suppresses the layout refresh and custom event during construction, as
            // in the function script block.
            UpdateInputs(activeList, activeFunction, false);

            SetInputsInline(false);
            SetColour(Constants.BlocksHuePersonalFunctions);
            SetToolTip(Loc("_General_RunTheSelectedFunction_"));

            if (_withReturnValue)
            {
                SetOutputToReturnType(activeList, activeFunction);
            }
            else
            {
                SetPreviousStatement(true);
                SetNextStatement(true);
            }
        }

        /// <summary>
        /// Fails when the base check fails, or when the output check contains "Unknown".
        /// SetOutputToReturnType sets "Unknown" when the return parameter cannot be parsed.
        /// </summary>
        protected override bool ValidateCore()
        {
            if (!base.ValidateCore()) return false;
            if (HasOutput && OutputValueConnection.Check.Contains("Unknown"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns early while FUNC's options are being reset. The list handler calls SetOptions
        /// and then updates the output and sockets itself, so this handler need not repeat that
        /// work mid-reset.
        /// </summary>
        private void OnFuncFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var funcField = GetField("FUNC") as FieldDropdown;

            if (funcField.ResettingOptions)
            {
                return;
            }

            string func = (string)funcField.GetValue();
            string activeList = (string)GetField("LIST").GetValue();

            if (_withReturnValue)
            {
                SetOutputToReturnType(activeList, func);
            }

            // Passes false, so unlike the function script block no layout refresh or custom change
            // event is raised here.
            UpdateInputs(activeList, func, false);
        }

        /// <summary>
        /// Reloads FUNC for the new list, preselects its first function and retypes the output.
        /// When the list has no functions, FUNC's options are not touched and UpdateInputs receives
        /// null, which leaves the sockets unchanged.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var funcField = GetField("FUNC") as FieldDropdown;
            var listName = GetFieldValue<string>("LIST");

            string activeFunction = null;
            string[] functionNames = DataHelper.GetFunctionsOfExtensionListName(listName, _withReturnValue);
            if (functionNames != null && functionNames.Length > 0)
            {
                activeFunction = functionNames.First();
                funcField.SetOptions(functionNames, activeFunction);

                if (_withReturnValue)
                {
                    SetOutputToReturnType(listName, activeFunction);
                }
            }

            UpdateInputs(listName, activeFunction, false);
        }

        /// <summary>
        /// Copies both the list and the function selection onto the marker block.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("LIST"), "LIST");
            markerBlock.SetFieldValue(GetFieldValue("FUNC"), "FUNC");
        }

        /// <summary>
        /// Derives the output type from the extension function's return parameter. A parsable
        /// parameter gives the parsed type, an unparsable one gives "Unknown", and a null function
        /// gives String.
        /// </summary>
        protected virtual void SetOutputToReturnType(string listId, string func)
        {
            if (_withReturnValue)
            {
                string dataType = DataType.String;

                if (func != null)
                {
                    string parameter = DataHelper.GetExtensionFunctionReturnParameter(listId, func);
                    var isExtensionParameter = DataHelper.TryParseExtensionParameter(parameter, out var extensionDataType);
                    dataType = isExtensionParameter ? extensionDataType : "Unknown";
                }

                if (HasOutput && OutputValueConnection.GetCheck() is var checks && checks?.Length > 0 && checks[0] == dataType)
                {
                    return;
                }

                SetOutput(true, new[] { dataType });
                Validate(); // Update unknown output connection error marker
            }
        }

        /// <summary>
        /// Same socket numbering as the function script block, but each type comes from
        /// TryParseExtensionParameter. A parsed type becomes the socket check. An unparsed
        /// parameter becomes a dummy input whose single field holds the name followed by the n/a
        /// label.
        /// </summary>
        protected virtual void UpdateInputs(string list, string func, bool raiseEvent = true)
        {
            if (func.IsNotNullOrWhiteSpace())
            {
                RemoveInputWhereNameStartsWith("_p", true);

                int i = 0;

                CustomListFunctionInputParameterDefinitionCollection parameters = DataHelper.GetExtensionFunctionInputParameters(list, func);
                foreach (CustomListFunctionInputParameterDefinition parameter in parameters)
                {
                    var isExtensionParameter = DataHelper.TryParseExtensionParameter(parameter.Type, out var extensionDataType);

                    if (isExtensionParameter)
                    {
                        AppendValueInput($"_p{i++}")
                            .SetCheck(new[] { extensionDataType })
                            .AppendField(parameter.Name);
                    }
                    else
                    {
                        AppendDummyInput($"_p{i++}")
                            .AppendField(parameter.Name + " " + Loc("_General__n_a_"));
                    }
                }

                if (raiseEvent)
                {
                    UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBRunFunctionCustomEventInfo());
                }
            }
        }

        public override CodeInfo GenerateCode()
        {
            string func = (string)GetFieldValue("FUNC");
            string list = (string)GetFieldValue("LIST");

            if (func == null)
            {
                if (_withReturnValue)
                {
                    // With no function, the first output check is parsed: Number gives 0, Boolean
                    // gives false, and anything else, including "Unknown", gives ''.
                    if (HasOutput && DataHelper.TryParseExtensionParameter(OutputValueConnection.GetCheck().First(), out var extensionDataType))
                    {
                        if (extensionDataType == DataType.Number)
                        {
                            return ("0", Order.Atomic);
                        }
                        else if (extensionDataType == DataType.Boolean)
                        {
                            return ("false", Order.Atomic);
                        }
                    }

                    return ("''", Order.Atomic);
                }

                return "-- !!! The block lacks the function !!!\n";
            }

            // Argument i comes from socket _p{i} in the same parameter order that UpdateInputs
            // used.
            CustomListFunctionInputParameterDefinitionCollection parameters = DataHelper.GetExtensionFunctionInputParameters(list, func);
            var argumentParamters = new StringBuilder();

            int i = 0;

            foreach (var param in parameters)
            {
                var isExtensionParameter = DataHelper.TryParseExtensionParameter(param.Type, out var extensionDataType);

                if (isExtensionParameter)
                {
                    var value = Blockx.Lua.ValueToCode(this, $"_p{i}", Order.High);

                    if (value != null)
                    {
                        argumentParamters.Append(value).Append(", ");
                    }
                    else
                    {
                        // A parsed type other than String, Number or Boolean passes nil.
                        switch (extensionDataType)
                        {
                            case DataType.String:
                                argumentParamters.Append("'', ");
                                break;
                            case DataType.Number:
                                argumentParamters.Append("0, ");
                                break;
                            case DataType.Boolean:
                                argumentParamters.Append("false, ");
                                break;
                            default:
                                argumentParamters.Append("nil, ");
                                break;
                        }
                    }
                }
                else
                {
                    argumentParamters.Append("nil, ");
                }

                i += 1;
            }

            // Builds data.<list>.<func>(args). For list L and function F with one unconnected
            // String parameter, this yields data.L.F('').
            string code = $"data." + list + "." + func + "(" + argumentParamters.ToString().Trim().TrimEnd(',') + ")";

            if (_withReturnValue)
            {
                return (code, Order.Atomic);
            }

            return code + "\n";
        }
    }
}
