/*
 * Defines a statement block that writes one value to a variable on an OPC UA server chosen from a
 * connection list. Clicking the spinning update icon connects to the server and opens a browse
 * dialog where the user picks one variable. The chosen variable descriptions are stored as JSON in
 * the block State under VariablesJson, along with the flags IsConnectionReseted,
 * VariablesInputAdded, ValueInputAdded and CurrentDataType. From that cache the block builds a
 * VARIABLE dropdown and a typed VALUE input, and rebuilds them in the constructor when a saved
 * cache exists and whenever the dropdown selection changes. GenerateCode reads the same State keys
 * back, so it produces code only after a refresh has set the reset flag and filled the cache;
 * otherwise it returns a Lua comment line saying what is missing.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Opc.Ua;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Write value to a selected OPC UA variable.
    /// </summary>
    [TypeName("pb_opcua_writevalue_con")]
    [BlockDescription("Write value to a selected OPC UA variable.", "Statement", "CONNECTION:Enum; VARIABLE:Enum; VALUE:String")]
    public class PBOpcUAWriteValueDynamicWithConnectionBlock : Block
    {
        /// <summary>
        /// Path geometry drawn by the refresh icon field that CreateUpdatePathIconField builds.
        /// </summary>
        const string _updatePathIcon = "M12.14,28.52a1.51,1.51,0,0,0,1.92.84l9.49-3.63a1.5,1.5,0,0,0-1.07-2.8l-6.41,2.45c7-14.79,28.85-12.930,33.16,3a1.5,1.5,0,0,0,2.9-.78c-5-18.42-30.2-20.78-38.61-3.81l-2.23-5.83A1.5,1.5,0,0,0,8.49,19S12.1,28.49,12.14,28.52Z M55.51,44.44,52.09,35.5a1.59,1.59,0,0,0-.45-.61,1.51,1.51,0,0,0-1.49-.25l-8.94,3.42a1.5,1.5,0,0,0,1.07,2.8l5.86-2.24c-7,14.79-28.85,12.93-33.17-3a1.5,1.5,0,0,0-1.83-1.06,1.52,1.52,0,0,0-1.070,1.84c5,18.42,30.21,20.78,38.61,3.8l2,5.29A1.5,1.5,0,0,0,55.51,44.44Z";
        /// <summary>
        /// Name of the dummy input that holds the VARIABLE dropdown; it is used to find, remove and
        /// re-append that input each time the variable list is rebuilt.
        /// </summary>
        private const string VariableInputName = "VARIABLE-INPUT";
        /// <summary>
        /// Name of the typed value input; GenerateCode reads the value code from it, and it is
        /// replaced whenever the selected variable changes.
        /// </summary>
        private const string ValueInputName = "VALUE-INPUT";
        /// <summary>
        /// Variables restored from the State cache during construction; later code paths
        /// deserialize VariablesJson again instead of reading this list.
        /// </summary>
        private List<OpcUaVariableInfo> _variables;

        /// <summary>
        /// Builds the connection row first. If State already holds a VariablesJson cache, as when a
        /// block is reloaded, it then restores the variable and value inputs from that cache. The
        /// async builders are waited on synchronously, so both inputs exist before the constructor
        /// returns.
        /// </summary>
        public PBOpcUAWriteValueDynamicWithConnectionBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            var connections = ConnectionHelper.GetOpcUaConnections();
            if (connections == null || connections.Count == 0)
            {
                // With no OPC UA connections the block is still built; it is only flagged invalid.
                SetIsValid(false);
            }
            FieldDropdown field = new FieldDropdown(connections);

            var input = AppendDummyInput();
            input.AppendField(Loc("_General_ForConnection"));
            input.AppendField(field, "CONNECTION");
            input.AppendField(CreateUpdatePathIconField(), "UPDATEICON");

            // A non-blank cache means a refresh ran earlier; without one, the block shows only the
            // connection row until the user clicks the update icon.
            string variablesJson = State?.Get("VariablesJson");

            if (!string.IsNullOrWhiteSpace(variablesJson))
            {
                _variables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaVariableInfo>>(variablesJson)
                             ?? new List<OpcUaVariableInfo>();

                // Inputs with these names are dropped before rebuilding so the block never ends up
                // with two of either; the call does nothing when the input is absent.
                RemoveAndDisconnectInput(VariableInputName);
                RemoveAndDisconnectInput(ValueInputName);
                CreateVariableFieldAsync(_variables).GetAwaiter().GetResult();
                // The value input is typed from the first cached variable, which also sets
                // CurrentDataType to that variable's type; an empty cache passes null here, so no
                // value input is added and CurrentDataType becomes STRING.
                CreateValueInputAsync(_variables?.FirstOrDefault()).GetAwaiter().GetResult();
            }

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_WriteValueForNodeIDForOPCUAConnection_"));
        }

        /// <summary>
        /// Generates the code text representing this block.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            // Each check below returns a Lua comment line instead of code, so a half-configured
            // block yields a visible marker in the script; the checks go from connection to reset
            // flag, to selection, to cache lookup.
            string connectionName = GetFieldValue("CONNECTION") as string;
            if (string.IsNullOrWhiteSpace(connectionName))
                return "-- !!! The block lacks the connection !!!\n";

            // Only a successful refresh sets the reset flag to true, so a block whose variables
            // were never loaded from the server stops here even if a VARIABLE value exists.
            if (!bool.TryParse(State?.Get("IsConnectionReseted"), out bool isReset) || !isReset)
                return "-- !!! Please reset the connection and select a variable !!!\n";

            string selectedValue = GetFieldValue("VARIABLE") as string;
            if (string.IsNullOrWhiteSpace(selectedValue) || !selectedValue.Contains('~'))
                return "-- !!! Please select a variable !!!\n";

            // Dropdown items have the form NodeId~FullPath, so the first segment is the node id;
            // for example, ns=2;s=Temp~Plant/Temp yields ns=2;s=Temp.
            string variableNodeIdStr = selectedValue.Split('~')[0];
            if (string.IsNullOrWhiteSpace(variableNodeIdStr))
                return "-- !!! Invalid variable selection !!!\n";

            string variablesJson = State?.Get("VariablesJson");
            if (string.IsNullOrWhiteSpace(variablesJson))
                return "-- !!! Variables cache is empty. Please reset connection and reselect variable. !!!\n";

            List<OpcUaVariableInfo> variables;
            try
            {
                variables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaVariableInfo>>(variablesJson)
                            ?? new List<OpcUaVariableInfo>();
            }
            catch
            {
                return "-- !!! Variables cache is invalid JSON. Please reset connection. !!!\n";
            }

            // The match is ordinal on the NodeId string form, the same form used to build the
            // dropdown items, so the selection must exist in the current cache.
            var variable = variables.FirstOrDefault(v => v?.NodeId != null &&
                           string.Equals(v.NodeId.ToString(), variableNodeIdStr, StringComparison.Ordinal));

            if (variable == null)
                return "-- !!! Selected variable not found in cache. !!!\n";

            // Get value from input
            string valueCode = Lua.ValueToCode(this, ValueInputName, Order.Atomic);

            // Format based on data type
            string currentDataType = State?.Get("CurrentDataType") ?? "STRING";
            // CurrentDataType was stored by CreateValueInputAsync for the variable most recently
            // typed; a missing entry counts as STRING, which passes the value through unwrapped.
            string luaValue = FormatValueByDataType(valueCode, currentDataType, variable);

            // Example: with CurrentDataType INT32, value code 42 and connection Line1, the result
            // is connections.getfromid('Line1').writevalue('ns=2;s=Temp', toint32(42)).
            return
                $"connections.getfromid('{connectionName}').writevalue('{variableNodeIdStr}', {luaValue})\n";
        }

        /// <summary>
        /// Wraps the value code in a Lua conversion call named after the data type, or passes it
        /// through unchanged for STRING, BOOLEAN, NUMBER and unlisted types; when the value is
        /// null, a type default is used instead, such as {} for arrays or 0 for integers.
        /// </summary>
        private string FormatValueByDataType(string value, string dataType, OpcUaVariableInfo variable)
        {
            // Handle array types
            if (variable.ValueRank > 0)
            {
                // A ValueRank above zero marks an array variable; its value goes through untouched
                // whatever dataType says.
                return value ?? "{}";
            }

            // Simple types
            switch (dataType)
            {
                case "STRING":
                    return value ?? "''";

                case "BOOLEAN":
                    return value ?? "false";

                case "NUMBER":
                    return value ?? "0";

                case "BYTE":
                    return "tobyte(" + (value ?? "'0'") + ")";

                case "SBYTE":
                    return "tosbyte(" + (value ?? "'0'") + ")";

                case "INT16":
                    return "toint16(" + (value ?? "0") + ")";

                case "UINT16":
                    return "touint16(" + (value ?? "0") + ")";

                case "INT32":
                    return "toint32(" + (value ?? "0") + ")";

                case "UINT32":
                    return "touint32(" + (value ?? "0") + ")";

                case "INT64":
                    return "toint64(" + (value ?? "0") + ")";

                case "UINT64":
                    return "touint64(" + (value ?? "0") + ")";

                case "FLOAT":
                    return "tofloat(" + (value ?? "0") + ")";

                case "DOUBLE":
                    return "todouble(" + (value ?? "0") + ")";

                case "DATETIME":
                    return "todatetime(" + (value ?? "''") + ")";

                // Any type name not listed above is written as the raw value code, or as an empty
                // Lua string when there is none.
                default:
                    return value ?? "''";
            }
        }

        /// <summary>
        /// Builds the refresh icon: a 20 by 20 path field whose control dims on hover and runs the
        /// refresh handler on a left click.
        /// </summary>
        private FieldPath CreateUpdatePathIconField()
        {
            var pathField = new FieldPath(_updatePathIcon, 20, 20, 64, 64);
            pathField.Control.Cursor = System.Windows.Input.Cursors.Arrow;
            pathField.Control.ToolTip = Obdenix.ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_UpdateFunctionsList");
            pathField.Control.MouseEnter += OnPathIconMouseEnter;
            pathField.Control.MouseLeave += OnPathIconMouseLeave;
            pathField.Control.MouseLeftButtonDown += OnUpdatePathIconMouseLeftButtonDown;
            return pathField;
        }

        /// <summary>
        /// Copies the connection, the variable selection and the cache and flag entries of State to
        /// a marker block so the marker can rebuild the same inputs; State entries that are null or
        /// blank are not copied, leaving the marker's own values in place.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue((string)GetFieldValue("CONNECTION"), "CONNECTION");

            var variablesJson = State?.Get("VariablesJson");
            if (!string.IsNullOrWhiteSpace(variablesJson))
                markerBlock.State.Set("VariablesJson", variablesJson);

            var isConnectionReset = State?.Get("IsConnectionReseted");
            if (!string.IsNullOrWhiteSpace(isConnectionReset))
                markerBlock.State.Set("IsConnectionReseted", isConnectionReset);

            var variablesInputAddedDynamicallyAsString = State?.Get("VariablesInputAdded");
            if (!string.IsNullOrWhiteSpace(variablesInputAddedDynamicallyAsString))
                markerBlock.State.Set("VariablesInputAdded", variablesInputAddedDynamicallyAsString);

            var valueInputAddedDynamicallyAsString = State?.Get("ValueInputAdded");
            if (!string.IsNullOrWhiteSpace(valueInputAddedDynamicallyAsString))
                markerBlock.State.Set("ValueInputAdded", valueInputAddedDynamicallyAsString);

            var currentDataType = State?.Get("CurrentDataType");
            if (!string.IsNullOrWhiteSpace(currentDataType))
                markerBlock.State.Set("CurrentDataType", currentDataType);

            // Exceptions while reading or setting VARIABLE are swallowed, so the values copied
            // above still stand.
            try
            {
                var selectedVariable = GetFieldValue("VARIABLE") as string;
                if (!string.IsNullOrWhiteSpace(selectedVariable))
                    markerBlock.SetFieldValue(selectedVariable, "VARIABLE");
            }
            catch { }
        }

        /// <summary>
        /// Refresh handler. It needs a connection name that resolves to an OpcUaConnectionInfo in
        /// the current package, plus the icon field; otherwise it returns without doing anything.
        /// The icon spins while the server is contacted and the dialog is open.
        /// </summary>
        private async void OnUpdatePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var connectionName = GetFieldValue("CONNECTION") as string;
            if (string.IsNullOrEmpty(connectionName))
                return;

            if (MainWindow.Current?.ViewModel?.Package?.Connections?[connectionName] is not OpcUaConnectionInfo connection)
                return;
            if (GetField("UPDATEICON") is not FieldPath updatePathIconField)
                return;
            try
            {
                updatePathIconField.StartRotate();


                // The client is initialized against the connection's endpoint URL so the dialog
                // below can browse the server through connection.Client.
                await connection.InitializeConnectionAsync(connection.Endpoint?.URL);



                List<NodeId> selectedVariables = new List<NodeId>();

                // The node ids chosen last time are passed to the dialog as its initial selection.
                if (!string.IsNullOrEmpty(State.Get("SelectedNodeIds")))
                {
                    selectedVariables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<NodeId>>(State.Get("SelectedNodeIds"));
                }
                var dialog = new SelectOpcUaObjectModelNodeMultipleDialog(connection.Client, SelectOpcUaObjectModelNodeDialogBrowseType.OnlyVariables, new System.Collections.ObjectModel.ObservableCollection<TreeViewObjectNode>(), selectedVariables, SelectOpcUaObjectModelNodeMultipleDialog.SelectionMode.Single)
                {
                    Owner = MainWindow.Current,
                };

                // Cancelling, or confirming with nothing selected, leaves the inputs, the cache
                // and the flags unchanged.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var selectedVariablesFromNewDialog = dialog.SelectedNodeData;

                    if (selectedVariablesFromNewDialog.Length == 0)
                    {
                        updatePathIconField.StopRotate();
                        return;
                    }

                    // The server connection is closed once the selection is known; the rest of the
                    // handler works only with the returned node data.
                    await connection.DisconnectAsync();

                    // Inputs are removed only when their State flags say they were added; they are
                    // then rebuilt below from the new selection.
                    if (bool.TryParse(State.Get("VariablesInputAdded"), out var isAdded) && isAdded)
                    {
                        RemoveAndDisconnectInput(VariableInputName);
                    }

                    if (bool.TryParse(State.Get("ValueInputAdded"), out var isValueAdded) && isValueAdded)
                    {
                        RemoveAndDisconnectInput(ValueInputName);
                    }

                    updatePathIconField.StopRotate();

                    // Convert selected nodes to OpcUaVariableInfo list for runtime use
                    var variables = selectedVariablesFromNewDialog.Select(n => new OpcUaVariableInfo
                    {
                        NodeId = n.NodeId,
                        FullPath = n.Path ?? n.DisplayName ?? n.Name,
                        Name = n.Name,
                        NamespaceUri = n.NamespaceUri,
                        DataType = n.DataType,
                        ValueRank = n.ValueRank,
                        DataTypeString = MapDataTypeToString(n.DataType)
                    }).ToList();

                    // Each variable's FullPath falls back from Path to DisplayName to Name. The
                    // cache keeps the full descriptions for GenerateCode and the selection
                    // handler, while SelectedNodeIds keeps only the ids, to preselect them on the
                    // next refresh. Setting IsConnectionReseted to true is what lets GenerateCode
                    // emit code.
                    var variablesJson = Newtonsoft.Json.JsonConvert.SerializeObject(variables);
                    var selectedVariablesJson = Newtonsoft.Json.JsonConvert.SerializeObject(variables.Select(v => v.NodeId).ToList());
                    State.Set("SelectedNodeIds", selectedVariablesJson);
                    State.Set("VariablesJson", variablesJson);
                    State.Set("IsConnectionReseted", "true");

                    // The value input is typed from the first variable, which in single selection
                    // mode is the one chosen.
                    await CreateVariableFieldAsync(variables);
                    var firstVariable = variables.FirstOrDefault();
                    if (firstVariable != null)
                        await CreateValueInputAsync(firstVariable);

                    // After the inputs are rebuilt, the block is refreshed and the custom change
                    // event is raised.
                    UpdateAfterContentChange();
                    Events.RaiseBlockChangedCustomEvent(this, new PBOpcUAWriteValueWithConnectionCustomEventInfo());

                }
                else
                {
                    updatePathIconField.StopRotate();
                }
            }
            catch (Exception ex)
            {
                // Errors from connecting, browsing or rebuilding are caught and shown in a message
                // box.
                Workspace.ShowErrorMessageBox(ex.Message);
            }
            finally
            {
                // Runs on every exit path, including errors: marks the click handled and stops the
                // spinning icon.
                e.Handled = true;
                updatePathIconField.StopRotate();
            }
        }

        /// <summary>
        /// Maps the data type category to the name stored as DataTypeString, with String for any
        /// other category; DetermineDataTypeString later upper-cases this name, so Number becomes
        /// NUMBER and Complex ends up as STRING.
        /// </summary>
        private string MapDataTypeToString(Designer.DataModels.OpcUaDataType dataType)
        {
            return dataType switch
            {
                Designer.DataModels.OpcUaDataType.Boolean => "Boolean",
                Designer.DataModels.OpcUaDataType.Number => "Number",
                Designer.DataModels.OpcUaDataType.String => "String",
                Designer.DataModels.OpcUaDataType.Complex => "Complex",
                _ => "String"
            };
        }

        /// <summary>
        /// Appends the VARIABLE dropdown with one NodeId~FullPath item per variable and sets the
        /// VariablesInputAdded flag. selectedVariableName preselects an item only when it equals a
        /// whole item string, and the callers in this class pass none. The method contains no
        /// await, so it finishes before returning.
        /// </summary>
        private async Task CreateVariableFieldAsync(List<OpcUaVariableInfo> variablesList, string selectedVariableName = "")
        {
            var variables = variablesList
                .Select(v => $"{v.NodeId?.ToString()}~{v.FullPath}")
                .ToArray();

            var field = new FieldDropdown(variables);
            // The handler is attached to each new dropdown, so choosing another variable retypes
            // the value input.
            field.Control.SelectionChanged += OnVariableFieldSelectionChanged;

            // Default select the selected variable if provided
            if (!string.IsNullOrEmpty(selectedVariableName))
            {
                var index = variables.ToList().IndexOf(selectedVariableName);
                if (index >= 0)
                    field.Control.SelectedIndex = index;
            }

            var input = AppendDummyInput(VariableInputName);
            input.AppendField("write to variable");
            input.AppendField(field, "VARIABLE");

            State.Set("VariablesInputAdded", "true");
        }

        /// <summary>
        /// Finds the cached description of the newly selected variable and replaces the value input
        /// with one typed for it; a missing selection, a missing or invalid cache, or an unknown
        /// node id leaves the block unchanged.
        /// </summary>
        private void OnVariableFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var selectedValue = (string)GetFieldValue("VARIABLE");
            if (string.IsNullOrEmpty(selectedValue) || !selectedValue.Contains('~'))
                return;

            string variableNodeId = selectedValue.Split('~')[0];

            var variablesJson = State?.Get("VariablesJson");
            if (string.IsNullOrWhiteSpace(variablesJson)) return;

            List<OpcUaVariableInfo> variables;
            try
            {
                variables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaVariableInfo>>(variablesJson);
                if (variables == null || variables.Count == 0) return;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return;
            }

            var selectedVariable = variables.FirstOrDefault(v => v?.NodeId != null &&
                string.Equals(v.NodeId.ToString(), variableNodeId, StringComparison.Ordinal));

            if (selectedVariable == null) return;

            // Remove old value input and create new one with correct type
            RemoveAndDisconnectInput(ValueInputName);
            CreateValueInputAsync(selectedVariable).GetAwaiter().GetResult();

            Events.RaiseBlockChangedCustomEvent(this, new PBOpcUAWriteValueWithConnectionCustomEventInfo());
        }

        /// <summary>
        /// Removes a named input after detaching any block plugged into it; a missing input is
        /// ignored.
        /// </summary>
        private void RemoveAndDisconnectInput(string inputName)
        {
            var input = GetInput(inputName);
            if (input == null) return;

            if (input.IsConnected())
            {
                // The other side of the link is held before disconnecting so it can afterwards be
                // bumped away from this input.
                var otherConnection = input.Connection?.TargetConnection;
                input.Connection?.Disconnect();
                otherConnection?.BumpAwayFrom(input.Connection);
            }

            RemoveInput(inputName);
        }

        /// <summary>
        /// Appends the VALUE input with a check type derived from the variable and records
        /// CurrentDataType for GenerateCode. With a null variable, no input is added and the flags
        /// are set to ValueInputAdded false and CurrentDataType STRING.
        /// </summary>
        private async Task CreateValueInputAsync(OpcUaVariableInfo variable)
        {
            if (variable == null)
            {
                State.Set("ValueInputAdded", "false");
                State.Set("CurrentDataType", "STRING");
                return;
            }

            // Determine check type and data type string
            string checkType = DetermineCheckType(variable);
            string dataTypeString = DetermineDataTypeString(variable);

            State.Set("CurrentDataType", dataTypeString);

            // Create input
            var valueInput = AppendValueInput(ValueInputName);
            valueInput.SetCheck(new string[] { checkType });
            valueInput.AppendField("value");

            State.Set("ValueInputAdded", "true");
        }

        /// <summary>
        /// Chooses the connection check for the value input: arrays and Complex or unlisted types
        /// accept String, while Boolean and Number accept their matching types.
        /// </summary>
        private string DetermineCheckType(OpcUaVariableInfo variable)
        {
            if (variable.ValueRank > 0)
                return "String"; // Arrays use string

            return variable.DataType switch
            {
                Designer.DataModels.OpcUaDataType.Boolean => "Boolean",
                Designer.DataModels.OpcUaDataType.Number => "Number",
                Designer.DataModels.OpcUaDataType.String => "String",
                Designer.DataModels.OpcUaDataType.Complex => "String",
                _ => "String"
            };
        }

        /// <summary>
        /// Normalizes DataTypeString to the upper-case names FormatValueByDataType understands.
        /// Example: a variable with DataType Number and DataTypeString Number reaches the default
        /// branch and becomes NUMBER, Complex becomes STRING, and any array returns ARRAY before
        /// the name is checked.
        /// </summary>
        private string DetermineDataTypeString(OpcUaVariableInfo variable)
        {
            if (variable.ValueRank > 0)
                return "ARRAY";

            string dt = variable.DataTypeString?.ToUpperInvariant() ?? "STRING";

            switch (dt)
            {
                case "BOOLEAN":
                    return "BOOLEAN";
                case "SBYTE":
                    return "SBYTE";
                case "BYTE":
                    return "BYTE";
                case "INT16":
                    return "INT16";
                case "UINT16":
                    return "UINT16";
                case "INT32":
                    return "INT32";
                case "UINT32":
                    return "UINT32";
                case "INT64":
                    return "INT64";
                case "UINT64":
                    return "UINT64";
                case "FLOAT":
                    return "FLOAT";
                case "DOUBLE":
                    return "DOUBLE";
                case "STRING":
                    return "STRING";
                case "DATETIME":
                    return "DATETIME";
                default:
                    // Fallback based on data type category
                    if (variable.DataType == Designer.DataModels.OpcUaDataType.Number)
                        return "NUMBER";
                    return "STRING";
            }
        }

        /// <summary>
        /// Dims the icon to half opacity while the pointer is over it; the sender is the path
        /// field's Viewbox control.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
        }

        /// <summary>
        /// Restores full opacity when the pointer leaves the icon.
        /// </summary>
        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 1;
        }
    }
}
