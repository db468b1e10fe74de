/*
 * Builds a statement block that emits Lua code calling an OPC UA method over a named connection,
 * with one value input per method input argument. Clicking the refresh icon connects, opens a
 * single-selection method browser, and stores the chosen method's metadata as JSON in block state
 * under MethodsJson, along with SelectedNodeIds, IsConnectionReseted and ParametersCount. The
 * constructor reads that state to rebuild the method dropdown and parameter inputs for a loaded
 * block. GenerateCode reads it to produce the call text, and UpdateDynamicInputsForMarker copies
 * it onto a marker block. Method dropdown entries have the form NodeId~Name, and the text before
 * the tilde is the key used to find the method again in the cached JSON.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Opc.Ua;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Universal block that can call any OPC UA method with a specific node id and object context.
    /// </summary>
    [TypeName("pb_opcua_callmethod_con"), BlockDescription("Calls an OPC UA method on a selected object and returns the result.", "Value", "CONNECTION:Enum; OBJECT:Enum; METHOD:Enum")]
    public class PBOpcUACallMethodWithConnectionBlock : Block
    {
        // Constants
        private const string _updatePathIcon =
            "M12.14,28.52a1.51,1.51,0,0,0,1.92.84l9.49-3.63a1.5,1.5,0,0,0-1.07-2.8l-6.41,2.45c7-14.79,28.85-12.93,33.16,3a1.5,1.5,0,0,0,2.9-.78c-5-18.42-30.2-20.78-38.61-3.81l-2.23-5.83A1.5,1.5,0,0,0,8.49,19S12.1,28.49,12.14,28.52Z M55.51,44.44,52.09,35.5a1.59,1.59,0,0,0-.45-.61,1.51,1.51,0,0,0-1.49-.25l-8.94,3.42a1.5,1.5,0,0,0,1.07,2.8l5.86-2.24c-7,14.79-28.85,12.93-33.17-3a1.5,1.5,0,0,0-1.83-1.06,1.52,1.52,0,0,0-1.07,1.84c5,18.42,30.21,20.78,38.61,3.8l2,5.29A1.5,1.5,0,0,0,55.51,44.44Z";
        /// <summary>
        /// Name of the dummy input that holds the METHOD dropdown. It is removed and appended again
        /// each time the method list is restored or refreshed.
        /// </summary>
        private const string MethodInputName = "METHOD-INPUT";

        /// <summary>
        /// Filled only from saved state in the constructor. The refresh handler builds its own
        /// local list and does not assign this field.
        /// </summary>
        private List<OpcUaMethodInfo>? _objectsWithMethods;

        public PBOpcUACallMethodWithConnectionBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            // With no OPC UA connections, the block is marked invalid, but the CONNECTION dropdown
            // is still built from the same value.
            IDictionary<string, string> opcUaConnections = ConnectionHelper.GetOpcUaConnections();
            if (opcUaConnections == null || opcUaConnections.Count == 0)
            {
                SetIsValid(false);
            }

            FieldDropdown connectionDropdown = new FieldDropdown(opcUaConnections);

            AppendDummyInput()
                .AppendField(base.Loc("_General_ForConnection"))
                .AppendField(connectionDropdown, "CONNECTION")
                .AppendField(CreateUpdatePathIconField(), "UPDATEICON");
            
            // Restoring a saved block: when cached method JSON exists, the METHOD input and
            // parameter inputs are recreated synchronously by blocking on the async helpers.
            string methodsJson = base.State?.Get("MethodsJson");
            if (!string.IsNullOrWhiteSpace(methodsJson))
            {
                _objectsWithMethods = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methodsJson) ?? new List<OpcUaMethodInfo>();

                // Does nothing if no METHOD input exists yet, so it can run before the input is
                // appended.
                RemoveAndDisconnectInput(MethodInputName);
                CreateMethodsFieldAsync(_objectsWithMethods).GetAwaiter().GetResult();
                // Parameter inputs are built for the first cached method, not for a saved METHOD
                // selection. With an empty list, FirstOrDefault gives null and ParametersCount is
                // set to 0.
                CreateInputFieldsForParametersAsync(_objectsWithMethods?.FirstOrDefault()).GetAwaiter().GetResult();
            }

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(base.Loc("_General_CallMethodInOpcUaWithParameters_"));
        }

        /// <summary>
        /// Returns either one call statement or a single Lua comment line starting with -- that
        /// says what is missing, instead of a call.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var connectionName = GetFieldValue("CONNECTION") as string;
            if (string.IsNullOrWhiteSpace(connectionName))
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            // Only the refresh handler sets this to "true", after a method was chosen. A missing
            // or unparseable value counts as false.
            if (!(bool.TryParse(base.State?.Get("IsConnectionReseted"), out var isConnectionReseted) && isConnectionReseted))
            {
                return "-- !!! Please reset the connection and select any Objects with methods !!!\n";
            }

            var parametersCountValue = base.State?.Get("ParametersCount");
            int parametersCount = 0;
            // A missing, non-numeric or negative count becomes zero, so no arguments are emitted.
            if (!int.TryParse(parametersCountValue, out parametersCount) || parametersCount < 0)
            {
                parametersCount = 0;
            }

            var selectedMethodKey = GetFieldValue("METHOD") as string;
            // The value must contain the NodeId~Name separator. The placeholder "(no methods)"
            // fails this check and yields the select-a-method comment.
            if (string.IsNullOrWhiteSpace(selectedMethodKey) || !selectedMethodKey.Contains('~'))
            {
                return "-- !!! Please select a method !!!\n";
            }

            // Only the text before the first tilde is kept. For example, "ns=2;i=15~Start" gives
            // "ns=2;i=15", which must equal a cached MethodId.ToString() exactly, compared
            // ordinally.
            var methodNodeIdStr = selectedMethodKey.Split('~')[0];
            if (string.IsNullOrWhiteSpace(methodNodeIdStr))
            {
                return "-- !!! Invalid method selection !!!\n";
            }

            // The cache is read again from state rather than from the field, so the result
            // reflects the most recent refresh.
            var methodsJson = base.State?.Get("MethodsJson");
            if (string.IsNullOrWhiteSpace(methodsJson))
            {
                return "-- !!! Methods cache is empty. Please reset connection and reselect object/method. !!!\n";
            }

            List<OpcUaMethodInfo> methods;
            try
            {
                // A null deserialization result becomes an empty list, which then fails the lookup
                // below and returns the metadata comment.
                methods = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methodsJson) ?? new List<OpcUaMethodInfo>();
            }
            catch
            {
                return "-- !!! Methods cache is invalid JSON. Please reset connection. !!!\n";
            }

            // Find the method by its NodeId
            var selectedMethod = methods?.FirstOrDefault(m => 
                m?.MethodId != null && 
                string.Equals(m.MethodId.ToString(), methodNodeIdStr, StringComparison.Ordinal));

            // Metadata is only required when arguments are expected. A method with a count of zero
            // passes even without InputArguments.
            if (selectedMethod == null || (parametersCount > 0 && selectedMethod.InputArguments == null))
            {
                return "-- !!! Method metadata (InputArguments) not found. Please reset connection and reselect. !!!\n";
            }

            // Connection name, object id and method id are placed between single quotes as they
            // are. Arguments and the closing parenthesis follow.
            var code = new System.Text.StringBuilder();
            
            // Call the method by its NodeId
            code.Append($"connections.getfromid('{connectionName}').callmethod('{selectedMethod.ObjectId}','{methodNodeIdStr}'");

            if (parametersCount > 0)
            {
                var args = selectedMethod.InputArguments ?? new List<OpcUaArgumentInfo>();
                // The emitted count is the smaller of the stored count and the cached argument
                // list. For example, ParametersCount 3 with 2 cached arguments emits only
                // Parameter-0 and Parameter-1.
                int limit = Math.Min(parametersCount, args.Count);
                
                for (int i = 0; i < limit; i++)
                {
                    // Each argument is the code of the block plugged into Parameter-i. If
                    // ValueToCode returns null, the Lua empty string literal '' is used instead.
                    var valueCode = Lua.ValueToCode(this, $"Parameter-{i}", Order.None) ?? "''";
                    code.Append(",");
                    code.Append(valueCode);
                }
            }

            // Example result for connection Plc1, object ns=2;i=5, method ns=2;i=15 and two
            // inputs: connections.getfromid('Plc1').callmethod('ns=2;i=5','ns=2;i=15',a,b); where
            // a and b are the argument codes.
            code.Append(");");
            return code.ToString();
        }

        /// <summary>
        /// Builds the clickable refresh icon from the path data. Hover changes its opacity, and a
        /// left click starts the method browse workflow.
        /// </summary>
        private FieldPath CreateUpdatePathIconField()
        {
            var fieldPath = new FieldPath(_updatePathIcon, 20, 20, 64, 64);

            fieldPath.Control.Cursor = Cursors.Arrow;
            fieldPath.Control.ToolTip = ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_UpdateFunctionsList");
            fieldPath.Control.MouseEnter += OnPathIconMouseEnter;
            fieldPath.Control.MouseLeave += OnPathIconMouseLeave;
            fieldPath.Control.MouseLeftButtonDown += OnUpdatePathIconMouseLeftButtonDown;

            return fieldPath;
        }

        /// <summary>
        /// Synchronizes dynamic UI parts (method field + inputs) for instances created from a saved marker block.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            // Copies the connection, the cached JSON, and the state flags that have non-empty
            // values, then the OBJECT and METHOD selections, onto the marker block. Empty state
            // values are skipped, leaving the marker's own values in place.
            markerBlock.SetFieldValue((string)this.GetFieldValue("CONNECTION"), "CONNECTION");
            
            // Copy the methods cache and state
            var methodsJson = base.State?.Get("MethodsJson");
            if (!string.IsNullOrWhiteSpace(methodsJson))
            {
                markerBlock.State.Set("MethodsJson", methodsJson);
            }

            var isResetResult = base.State?.Get("IsConnectionReseted");
            if (!string.IsNullOrWhiteSpace(isResetResult))
            {
                markerBlock.State.Set("IsConnectionReseted", isResetResult);
            }

            var parametersCount = base.State?.Get("ParametersCount");
            if (!string.IsNullOrWhiteSpace(parametersCount))
            { 
                markerBlock.State.Set("ParametersCount", parametersCount);
            }

            var methodsInputAdded = base.State?.Get("MethodsInputAdded");
            if (!string.IsNullOrWhiteSpace(methodsInputAdded))
            {
                markerBlock.State.Set("MethodsInputAdded", methodsInputAdded);
            }

            // Copy selected object
            try
            {
                // A failure while setting OBJECT is swallowed, so METHOD is still copied
                // afterwards.
                var selectedObject = this.GetFieldValue("OBJECT") as string;
                if (!string.IsNullOrWhiteSpace(selectedObject))
                {
                    markerBlock.SetFieldValue(selectedObject!, "OBJECT");
                }
            }
            catch { /* ignore */ }

            // Copy selected method
            try
            {
                var selectedMethod = this.GetFieldValue("METHOD") as string;
                if (!string.IsNullOrWhiteSpace(selectedMethod))
                {
                    markerBlock.SetFieldValue(selectedMethod!, "METHOD");
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Declared async void because it is an event handler, and every exception is shown in a
        /// message box. The sequence is: connect, let the user choose one method node, disconnect,
        /// drop the old method and parameter inputs, cache the metadata in state, rebuild the
        /// inputs, and raise a change event.
        /// </summary>
        private async void OnUpdatePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var connectionName = GetFieldValue("CONNECTION") as string;
            // If no connection is selected, or the name does not resolve to an OpcUaConnectionInfo
            // in the current package, the click does nothing.
            if (string.IsNullOrEmpty(connectionName)) return;

            if (MainWindow.Current?.ViewModel?.Package?.Connections?[connectionName] is not OpcUaConnectionInfo opcUaConnection) return;
            if (GetField("UPDATEICON") is not FieldPath updatePathIconField) return;

            try
            {
                updatePathIconField.StartRotate();

                await opcUaConnection.InitializeConnectionAsync(opcUaConnection.Endpoint?.URL);

                // Previously saved NodeIds, if any, are passed to the dialog, with browsing
                // limited to methods and single selection.
                var previousSelectedNodeIds = new List<NodeId>();
                if (!string.IsNullOrEmpty(base.State.Get("SelectedNodeIds"))) 
                {
                    previousSelectedNodeIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<NodeId>>(base.State.Get("SelectedNodeIds")); 
                }

                var dialog = new SelectOpcUaObjectModelNodeMultipleDialog(opcUaConnection.Client, SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods, new ObservableCollection<TreeViewObjectNode>(), previousSelectedNodeIds, SelectOpcUaObjectModelNodeMultipleDialog.SelectionMode.Single)
                {
                    Owner = MainWindow.Current
                };

                var result = dialog.ShowDialog();
                if (result.GetValueOrDefault())
                {                    
                    var selectedMethods = dialog.SelectedNodeData;
                    // Cancelling or choosing nothing leaves the existing inputs and state
                    // unchanged.
                    if (selectedMethods.Length == 0) 
                    {
                        updatePathIconField.StopRotate();

                        return;
                    } 
                    
                    await opcUaConnection.DisconnectAsync();

                    // The METHOD input is removed only when state records that it was added, since
                    // a block that was never refreshed has none.
                    if(bool.TryParse(base.State.Get("MethodsInputAdded"), out var isAdded) && isAdded == true)
                    {
                        RemoveAndDisconnectInput(MethodInputName);
                    }

                    updatePathIconField.StopRotate();

                    // Each selected node becomes an OpcUaMethodInfo. Missing parameter lists
                    // become empty lists rather than null, so later InputArguments checks see zero
                    // arguments.
                    var methods = selectedMethods.Select(n => new OpcUaMethodInfo()
                    {
                        MethodId = n.NodeId,
                        MethodName = n.DisplayName ?? n.Name,
                        MethodNamespaceUri = n.NamespaceUri,
                        ObjectId = n.ObjectId,
                        InputArguments = n.MethodInputParameters?.Select(p => new OpcUaArgumentInfo
                        {
                            Name = p.Name,
                            DataType = p.Type,
                            ValueRank = n.ValueRank,
                            Description = p.Description
                        }).ToList() ?? new List<OpcUaArgumentInfo>(),
                        OutputArguments = n.MethodOutputParameters?.Select(p => new OpcUaArgumentInfo
                        {
                            Name = p.Name,
                            DataType = p.Type,                    
                            ValueRank = n.ValueRank,
                            Description = p.Description
                        }).ToList() ?? new List<OpcUaArgumentInfo>(),
                    }).ToList();

                    // MethodsJson must be in state before the new dropdown exists, because the
                    // dropdown's selection handler looks up the chosen method there.
                    var methodsJson = Newtonsoft.Json.JsonConvert.SerializeObject(methods);
                    var nodeIdsJson = Newtonsoft.Json.JsonConvert.SerializeObject(methods.Select(m => m.MethodId).ToList());

                    base.State.Set("SelectedNodeIds", nodeIdsJson);
                    base.State.Set("MethodsJson", methodsJson);
                    base.State.Set("IsConnectionReseted", "true");

                    await CreateMethodsFieldAsync(methods);
                    // ClearParameters inside this call removes the old Parameter-i inputs using
                    // the ParametersCount still stored for the previous method, before the new
                    // count is written.
                    await CreateInputFieldsForParametersAsync(methods.FirstOrDefault());
                    UpdateAfterContentChange();

                    Events.RaiseBlockChangedCustomEvent(this, new PBOpcUACallMethodWithConnectionEventInfo());
                }
            }
            catch (Exception ex)
            {
                Workspace.ShowErrorMessageBox(ex.Message);
            }
            finally
            {
                // Marks the mouse event as handled and stops the rotation on every exit path,
                // including errors and the early return above.
                e.Handled = true;
                updatePathIconField.StopRotate();
            }
        }

        /// <summary>
        /// Any attached block is disconnected and bumped away before the input is removed. An
        /// unknown input name is ignored.
        /// </summary>
        private void RemoveAndDisconnectInput(string inputName)
        {
            Input input = base.GetInput(inputName);

            if (input != null)
            {
                if (input.IsConnected())
                {
                    var targetConnection = input.Connection?.TargetConnection;
                    input.Connection?.Disconnect();
                    targetConnection?.BumpAwayFrom(input.Connection);
                }

                base.RemoveInput(inputName, true);
            }
        }

        /// <summary>
        /// Lists every method that has both an id and a name as "NodeId~Name". When none qualify it
        /// shows "(no methods)", which GenerateCode rejects because it has no tilde. It also
        /// records MethodsInputAdded so the next refresh knows to remove this input.
        /// </summary>
        private async Task CreateMethodsFieldAsync(List<OpcUaMethodInfo>? objectWithMethodsList) 
        {
            var dropdownValues = (objectWithMethodsList ?? new List<OpcUaMethodInfo>())
            .Where(m => m?.MethodId != null && m.MethodName != null)
            .Select(m => m.MethodId + "~" + m.MethodName)
            .ToArray();

            if (dropdownValues.Length == 0)
            {
                dropdownValues = new[] { "(no methods)" };
            }

            FieldDropdown methodsDropdown = new FieldDropdown(dropdownValues);
            methodsDropdown.Control.SelectionChanged += MethodsFieldSelectionChanged;

            AppendDummyInput(MethodInputName)
                .AppendField("method")
                .AppendField(methodsDropdown, "METHOD");
            
            base.State.Set("MethodsInputAdded", "true");
        }

        /// <summary>
        /// Rebuilds the parameter inputs when another method is picked. It returns quietly if the
        /// value lacks a tilde or the cache is empty or not valid JSON.
        /// </summary>
        private void MethodsFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedValue = (string)GetFieldValue("METHOD");
            if (string.IsNullOrEmpty(selectedValue) || !selectedValue.Contains('~')) return;

            var methodId = selectedValue.Split('~')[0];
            var methodsJson = base.State?.Get("MethodsJson");
            
            if (string.IsNullOrWhiteSpace(methodsJson)) return;

            List<OpcUaMethodInfo> objectWithMethodsList;
            try
            {
                objectWithMethodsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methodsJson);
                if(objectWithMethodsList == null || objectWithMethodsList.Count == 0) return;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return;
            }

            // Matches on the same key GenerateCode uses: the MethodId string against the text
            // before the tilde.
            var method = objectWithMethodsList.FirstOrDefault(m => m.MethodId.ToString() == methodId);
            if (method != null)
            {
                CreateInputFieldsForParametersAsync(method).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Removes the previous method's inputs first, then adds Parameter-0, Parameter-1 and so on
        /// for each non-null argument, so indices stay contiguous. For example, arguments [Int32,
        /// null, String] give Parameter-0 and Parameter-1 and a ParametersCount of 2.
        /// </summary>
        private async Task CreateInputFieldsForParametersAsync(OpcUaMethodInfo? objectWithMethods)
        {
            ClearParameters();

            if (objectWithMethods?.InputArguments == null)
            {
                base.State.Set("ParametersCount", "0");
                return;
            }

            int paramIndex = 0;
            
            foreach (var argument in objectWithMethods.InputArguments)
            {
                if (argument != null)
                {
                    // Arguments with a ValueRank above zero get a String check whatever their
                    // element type. All others get a check derived from their data type name.
                    if (argument.ValueRank > 0) // Array
                    {
                        AppendValueInput($"Parameter-{paramIndex}")
                            .SetCheck("String")
                            .AppendField(argument.Name ?? "Parameter");
                    }
                    else // Regular value
                    {
                        var argumentType = ParseOpcUaBuiltInTypeToSimple(argument.DataType);
                        AppendValueInput($"Parameter-{paramIndex}")
                            .SetCheck(argumentType)
                            .AppendField(argument.Name ?? "Parameter");
                    }
                    
                    paramIndex++;
                }
            }

            base.State.Set("ParametersCount", paramIndex.ToString());
        }

        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1.0;
        }

        /// <summary>
        /// Relies on ParametersCount still describing the inputs currently on the block, so it must
        /// run before the count is overwritten. A missing or non-numeric count removes nothing.
        /// </summary>
        private void ClearParameters() 
        {
            if (int.TryParse(base.State.Get("ParametersCount"), out int paramCount))
            {
                for (int index = 0; index < paramCount; index++)
                {
                    RemoveAndDisconnectInput($"Parameter-{index}");
                }
            }
        }

        /// <summary>
        /// Maps OPC UA built-in type names to the three check types used here. Integer and floating
        /// types become Number, Boolean stays Boolean, and every other name, including unknown or
        /// null, becomes String.
        /// </summary>
        private string ParseOpcUaBuiltInTypeToSimple(string builtInType)
            => builtInType switch
            {
                "Boolean" => "Boolean",
                "SByte" => "Number",
                "Int16" => "Number",
                "Int32" => "Number",
                "Int64" => "Number",
                "Float" => "Number",
                "Byte" => "Number",
                "UInt16" => "Number",
                "UInt32" => "Number",
                "UInt64" => "Number",
                "Double" => "Number",
                "Variant" => "String",
                "Guid" => "String",
                "String" => "String",
                "NodeId" => "String",
                "DateTime" => "String",
                "ByteString" => "String",
                "XmlElement" => "String",
                "StatusCode" => "String",
                "ExpandedNodeId" => "String",
                "DiagnosticInfo" => "String",
                "QualifiedName" => "String",
                "LocalizedText" => "String",
                "ExtensionObject" => "String",
                "DataValue" => "String",
                _ => "String" // safe default
            };
    }
}
