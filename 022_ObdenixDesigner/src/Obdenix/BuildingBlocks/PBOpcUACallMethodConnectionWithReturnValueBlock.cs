/*
 * Provides a workspace block whose generated script calls a method on an OPC UA server through a
 * chosen connection and yields the call's result as a String output. The refresh icon next to the
 * connection dropdown reconnects, lets the user pick one method node in a browse dialog, and
 * caches the chosen method's metadata as JSON in the block State under "MethodsJson". That cached
 * JSON is what the constructor, the METHOD dropdown, the parameter inputs and GenerateCode all
 * read back. State keys "ParametersCount" and "MethodsInputAdded" record which inputs currently
 * exist, so a later rebuild can remove exactly those before adding new ones.
 */
using ActiproSoftware.Windows;
using Newtonsoft.Json;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Input = Obdenix.BuildingBlocks.Input;
using Size = System.Windows.Size;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_opcua_callmethod_con_with_return_value")]
    [BlockDescription("Calls an OPC UA method on a selected object and returns the result.", "Value", "CONNECTION:Enum; OBJECT:Enum; METHOD:Enum")]
    public class PBOpcUACallMethodConnectionWithReturnValueBlock : Block
    {
        /// <summary>
        /// Path geometry for the refresh icon shown next to the connection dropdown.
        /// </summary>
        private const string _updatePathIcon = "M12.14,28.52a1.51,1.51,0,0,0,1.92.84l9.49-3.63a1.5,1.5,0,0,0-1.07-2.8l-6.41,2.45c7-14.79,28.85-12.93,33.16,3a1.5,1.5,0,0,0,2.9-.78c-5-18.42-30.2-20.78-38.61-3.81l-2.23-5.83A1.5,1.5,0,0,0,8.49,19S12.1,28.49,12.14,28.52Z M55.51,44.44,52.09,35.5a1.59,1.59,0,0,0-.45-.61,1.51,1.51,0,0,0-1.49-.25l-8.94,3.42a1.5,1.5,0,0,0,1.07,2.8l5.86-2.24c-7,14.79-28.85,12.93-33.17-3a1.5,1.5,0,0,0-1.83-1.06,1.52,1.52,0,0,0-1.07,1.84c5,18.42,30.21,20.78,38.61,3.8l2,5.29A1.5,1.5,0,0,0,55.51,44.44Z";
        /// <summary>
        /// Name of the dummy input that holds the METHOD dropdown; the same name is used to create
        /// and remove it, so a refresh replaces the dropdown instead of adding a second one.
        /// </summary>
        private const string MethodInputName = "METHOD-INPUT";

        /// <summary>
        /// Holds the method list deserialized from saved State when the block is constructed.
        /// </summary>
        private List<OpcUaMethodInfo> _objectsWithMethods;

        /// <summary>
        /// Builds the connection row first, then, if State already holds cached methods (a loaded
        /// or copied block), rebuilds the METHOD dropdown and the parameter inputs for the first
        /// cached method.
        /// </summary>
        public PBOpcUACallMethodConnectionWithReturnValueBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            var connections = ConnectionHelper.GetOpcUaConnections();
            // With no OPC UA connections available the block is marked invalid, but the dropdown
            // is still created.
            if (connections == null || connections.Count is 0)
            {
                SetIsValid(false);
            }

            var connectionsDropDown = new FieldDropdown(connections);
            AppendDummyInput().AppendField(Loc("_General_ForConnection")).AppendField(connectionsDropDown, "CONNECTION").AppendField(CreateUpdatePathIconField(), "UPDATEICON");

            var methods = State?.Get("MethodsJson");
            if (!string.IsNullOrWhiteSpace(methods))
            {
                _objectsWithMethods = JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methods) ?? [];
                // Removes any existing METHOD-INPUT before it is appended again, so restoring
                // State does not leave two method rows.
                RemoveAndDisconnectInput(MethodInputName);
                CreateMethodsFieldAsync(_objectsWithMethods).GetAwaiter().GetResult();
                // ClearParameters inside this call reads the saved ParametersCount, but inputs
                // that do not exist yet are skipped by RemoveAndDisconnectInput, so restoring
                // State is harmless.
                CreateInputFieldsForParametersAsync(_objectsWithMethods?.FirstOrDefault()).GetAwaiter().GetResult();
            }

            SetColour(Constants.BlocksHueFunctions, false);
            // Output is checked as "String", so the block plugs only into inputs that accept that
            // check.
            SetOutput(true, "String");

            SetToolTip(Loc("_General_CallMethodInOpcUaWithParameters_"));

        }

        /// <summary>
        /// Emits the call expression, or a single script comment line explaining what is missing.
        /// Checks run in order: connection, a completed refresh, a method selection, the cached
        /// metadata, then the input arguments. For example, connection "Plant", ObjectId
        /// "ns=2;i=1", method "ns=2;i=5" and two connected parameters give
        /// connections.getfromid('Plant').callmethod('ns=2;i=1','ns=2;i=5',p0,p1).
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            if (GetFieldValue("CONNECTION") is not string connection || string.IsNullOrWhiteSpace(connection))
            {
                return "-- !!! The block lacks the connection !!!\n";
            }

            // IsConnectionReseted is set to "true" only after a successful refresh or when copied
            // to a marker; a missing or unparsable value counts as not reset.
            if (!bool.TryParse(State?.Get("IsConnectionReseted"), out var isConnectionReseted) || !isConnectionReseted)
            {
                return "-- !!! Please reset the connection and select any Objects with methods !!!\n";
            }


            var parameterCountString = State?.Get("ParametersCount");
            var inputArgumentsCount = 0;
            // A missing, unparsable or negative ParametersCount is treated as zero, so no
            // parameters are appended.
            if (!int.TryParse(parameterCountString, out inputArgumentsCount) || inputArgumentsCount < 0)
            {
                inputArgumentsCount = 0;
            }


            // Parsen des Methoden Field Wertes: "NodeId~DisplayName"
            var methodInfo = GetFieldValue("METHOD") as string;
            // Dropdown values have the form "NodeId~DisplayName"; the "(no methods)" placeholder
            // has no '~' and lands here.
            if (string.IsNullOrWhiteSpace(methodInfo) || !methodInfo.Contains('~'))
            {
                return "-- !!! Please select a method !!!\n";
            }
            // Only the NodeId part before the first '~' is kept, for example "ns=2;i=5~Start"
            // gives "ns=2;i=5".
            var methodNodeIdStr = methodInfo.Split('~')[0];
            if (string.IsNullOrWhiteSpace(methodNodeIdStr))
            {
                return "-- !!! Invalid method selection !!!\n";
            }


            // load MethodsJson (includes ObjectId + method metadata)
            var methodsJson = State?.Get("MethodsJson");
            if (string.IsNullOrWhiteSpace(methodsJson))
            {
                return "-- !!! Methods cache is empty. Please reset connection and reselect object/method. !!!\n";
            }

            List<OpcUaMethodInfo> methodsCached;
            try
            {
                methodsCached = JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methodsJson) ?? [];
            }
            catch
            {
                return "-- !!! Methods cache is invalid JSON. Please reset connection. !!!\n";
            }

            // The method is found by ordinal comparison of MethodId.ToString() with the dropdown
            // prefix; both strings come from the same ToString, so they match for an entry in the
            // cache.
            var method = methodsCached?.FirstOrDefault(m => m?.MethodId != null && string.Equals(m.MethodId.ToString(), methodNodeIdStr, StringComparison.Ordinal));
            if (method == null)
            {
                return "-- !!! Method metadata not found. Please reset connection and reselect. !!!\n";
            }

            // Parameters are only emitted when the count is positive, and then the argument list
            // must be present.
            if (inputArgumentsCount > 0)
            {
                // with inputs load InputArguments from selected method
                if (method?.InputArguments == null)
                {
                    return "-- !!! Method metadata (InputArguments) not found. Please reset connection and reselect. !!!\n";
                }
            }

            var result = new System.Text.StringBuilder();

            // Build the connection part using the selected method's ObjectId
            result.Append($"connections.getfromid('{connection}').callmethod('{method.ObjectId}','{methodNodeIdStr}'");

            // add parameters from List<Input>
            if (inputArgumentsCount > 0)
            {
                var inputArgs = method.InputArguments ?? [];
                // ParametersCount counts only non-null arguments, so it can be smaller than
                // InputArguments.Count. For example, three arguments with one null give
                // ParametersCount 2 and emit Parameter-0 and Parameter-1.
                var totalInputsToAdd = Math.Min(inputArgumentsCount, inputArgs.Count);
                for (var i = 0; i < totalInputsToAdd; i++)
                {
                    // resolve connected block code for input
                    var valueCode = Blockx.Lua.ValueToCode(this, $"Parameter-{i}", Order.None);
                    // An unconnected parameter input yields null and is emitted as an empty string
                    // literal, which keeps the argument positions intact.
                    if (valueCode is null)
                    {
                        valueCode = "''";
                    }

                    result.Append(",");
                    result.Append(valueCode);
                }
            }

            result.Append(")");

            // The call is emitted with Order.None.
            return (result.ToString(), Order.None);
        }

        /// <summary>
        ///  Build the Icon to retrieve the list of functions again
        /// </summary>
        /// <returns></returns>
        private FieldPath CreateUpdatePathIconField()
        {
            // Creates the clickable refresh icon; its click handler drives the whole method
            // selection flow.
            var updatePathIconField = new FieldPath(_updatePathIcon, 20, 20, 64, 64);
            updatePathIconField.Control.Cursor = Cursors.Arrow;
            updatePathIconField.Control.ToolTip = ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_UpdateFunctionsList");

            // Hover handlers dim the icon to half opacity and restore it on leave.
            updatePathIconField.Control.MouseEnter += OnPathIconMouseEnter;
            updatePathIconField.Control.MouseLeave += OnPathIconMouseLeave;
            updatePathIconField.Control.MouseLeftButtonDown += this.OnUpdatePathIconMouseLeftButtonDown;

            return updatePathIconField;
        }

        /// <summary>
        /// Copies this block's connection, the cached State keys and the selected OBJECT/METHOD
        /// values onto a marker block. State keys are copied only when non-empty, so a marker keeps
        /// its own values for keys this block has not set.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("CONNECTION"), "CONNECTION");

            var methodsJson = State?.Get("MethodsJson");
            if (!string.IsNullOrWhiteSpace(methodsJson))
            {
                markerBlock.State.Set("MethodsJson", methodsJson);
            }

            var isResetted = State?.Get("IsConnectionReseted");
            if (!string.IsNullOrWhiteSpace(isResetted))
            {
                markerBlock.State.Set("IsConnectionReseted", isResetted);
            }

            var parameterCount = State?.Get("ParametersCount");
            if (!string.IsNullOrWhiteSpace(parameterCount))
            {
                markerBlock.State.Set("ParametersCount", parameterCount);
            }

            var methodsInputAdded = State?.Get("MethodsInputAdded");
            if (!string.IsNullOrWhiteSpace(methodsInputAdded))
            {
                markerBlock.State.Set("MethodsInputAdded", methodsInputAdded);
            }

            // Restore previously selected object / method values (if present)
            try
            {
                // No OBJECT field is appended in this class, so this lookup may fail; the failure
                // is caught and ignored.
                if (GetFieldValue("OBJECT") is string objVal && !string.IsNullOrWhiteSpace(objVal))
                {
                    markerBlock.SetFieldValue(objVal, "OBJECT");
                }
            }
            catch { /* ignore field non-existence */ }

            try
            {
                // The METHOD field exists only after a method list was built; the catch covers the
                // case where it is missing.
                if (GetFieldValue("METHOD") is string methodVal && !string.IsNullOrWhiteSpace(methodVal))
                {
                    markerBlock.SetFieldValue(methodVal, "METHOD");
                }
            }
            catch { /* ignore field non-existence */ }
        }

        /// <summary>
        /// When the button is clicked, the connection to the device is reset and the available functions are queried again.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private async void OnUpdatePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs the refresh in order: reconnect, show the browse dialog preselected with the
            // previous choice, disconnect, then replace the method row and parameter inputs and
            // store the new cache in State. The finally block stops the spinner and marks the
            // click handled on every path, including cancel and errors.
            if (GetFieldValue("CONNECTION") is not string selectedConnectName || string.IsNullOrEmpty(selectedConnectName))
            {
                return;
            }

            // The connection name from the dropdown must resolve to an OpcUaConnectionInfo in the
            // current package; otherwise the click does nothing.
            if (MainWindow.Current?.ViewModel?.Package?.Connections?[selectedConnectName] is not OpcUaConnectionInfo selectedConnection)
            {
                return;
            }

            if (GetField("UPDATEICON") is not FieldPath updatePathFieldIcon)
            {
                return;
            }

            try
            {
                // The icon spins while the connection is re-established and the dialog is open.
                updatePathFieldIcon.StartRotate();

                // reset all functions
                await selectedConnection.InitializeConnectionAsync(selectedConnection.Endpoint?.URL);

                var selectedNodeIds = new List<Opc.Ua.NodeId>();
                // Restores the previous selection so the dialog opens with it preselected.
                if (!string.IsNullOrEmpty(State.Get("SelectedNodeIds")))
                {
                    selectedNodeIds = JsonConvert.DeserializeObject<List<Opc.Ua.NodeId>>(State.Get("SelectedNodeIds"));
                }

                // Browses only method nodes in single selection mode, so SelectedNodeData normally
                // holds at most one method.
                var selectDialog = new SelectOpcUaObjectModelNodeMultipleDialog(selectedConnection.Client, SelectOpcUaObjectModelNodeDialogBrowseType.OnlyMethods, [], selectedNodeIds, SelectOpcUaObjectModelNodeMultipleDialog.SelectionMode.Single)
                {
                    Owner = MainWindow.Current
                };

                var dResult = selectDialog.ShowDialog();
                // A cancelled or empty selection returns before disconnecting and leaves the
                // cached State untouched.
                if (dResult.GetValueOrDefault() == false)
                {
                    return;
                }

                var selectedMethods = selectDialog.SelectedNodeData;
                if (selectedMethods.Length == 0)
                {
                    updatePathFieldIcon.StopRotate();
                    return;
                }


                // The connection is closed once the dialog no longer needs the client; the call is
                // made from the cached metadata alone.
                await selectedConnection.DisconnectAsync();

                // remove existing method code input field
                bool.TryParse(State.Get("MethodsInputAdded"), out var inputAdded);
                // The method row is removed only when State records that it was added, so a first
                // refresh on a fresh block does not try to remove it.
                if (inputAdded == true)
                {
                    RemoveAndDisconnectInput(MethodInputName);
                }

                updatePathFieldIcon.StopRotate();

                // Convert selected to OpcUaMethodInfo objects
                var methods = selectedMethods
                    .Select(n => new OpcUaMethodInfo
                    {
                        MethodId = n.NodeId,
                        MethodName = n.DisplayName ?? n.Name,
                        MethodNamespaceUri = n.NamespaceUri,
                        ObjectId = n.ObjectId,
                        InputArguments =
                            n.MethodInputParameters?.Select(p => new OpcUaArgumentInfo
                            {
                                Name = p.Name,
                                DataType = p.Type,
                                ValueRank = n.ValueRank,
                                Description = p.Description
                            }).ToList() ?? [],
                        OutputArguments =
                            n.MethodOutputParameters?.Select(p => new OpcUaArgumentInfo
                            {
                                Name = p.Name,
                                DataType = p.Type,
                                ValueRank = n.ValueRank,
                                Description = p.Description
                            }).ToList() ?? []
                    })
                    .ToList();

                // canonical JSON
                var methodsJson = JsonConvert.SerializeObject(methods);

                // Store only list of nodes so we can restore the selection dialog on a new PBOpcUACallMethodWithConnectionBlock, also in redo-mode
                var selectedNodeIdsList = methods.Select(m => m.MethodId).ToList();
                // Stores only the selected node IDs, so the dialog can preselect them on the next
                // refresh.
                var selectedNodeIdsJson = JsonConvert.SerializeObject(selectedNodeIdsList);

                State.Set("SelectedNodeIds", selectedNodeIdsJson);
                State.Set("MethodsJson", methodsJson);
                // Marks the refresh as done; GenerateCode refuses to emit a call until this is
                // "true".
                State.Set("IsConnectionReseted", "true");

                // The dropdown is rebuilt from the new list, and its first method's parameters
                // become the inputs.
                await CreateMethodsFieldAsync(methods);

                // Create input field only for the first method
                await CreateInputFieldsForParametersAsync(methods.FirstOrDefault());

                UpdateAfterContentChange();


                // Inform other blocks that this block has changed
                // this is useful if multiple call methods blocks are in the workspace
                var eventInfo = new PBOpcUACallMethodWithConnectionEventInfo();
                // Raises a custom changed event so other blocks in the workspace learn that this
                // block's method selection changed.
                Blockx.Events.RaiseBlockChangedCustomEvent(this, eventInfo);

            }
            catch (Exception ex)
            {
                // Any failure while reconnecting, browsing or rebuilding is shown to the user
                // instead of being thrown out of the async void handler.
                Workspace.ShowErrorMessageBox(ex.Message);
            }
            finally
            {
                e.Handled = true;
                updatePathFieldIcon.StopRotate();
            }
        }

        /// <summary>
        /// Detaches whatever block is plugged into the named input, pushes it away, then deletes
        /// the input. A missing input is ignored.
        /// </summary>
        private void RemoveAndDisconnectInput(string inputName)
        {
            var methodInput = GetInput(inputName);
            if (methodInput == null) return;

            if (methodInput.IsConnected())
            {
                // The target is captured before Disconnect so the detached block can still be
                // moved away afterwards.
                var connection = methodInput.Connection.TargetConnection;
                methodInput.Connection.Disconnect();

                if (connection == null) return;
                connection.BumpAwayFrom(methodInput.Connection);
            }

            RemoveInput(inputName);
        }

        /// <summary>
        /// Builds the METHOD dropdown from entries that have both an ID and a name, using
        /// "NodeId~Name" values that GenerateCode and the selection handler split on '~'.
        /// </summary>
        private async Task CreateMethodsFieldAsync(List<OpcUaMethodInfo> objectWithMethodsList)
        {
            // build dropdown items safely
            var items = (objectWithMethodsList ?? [])
                .Where(m => m?.MethodId != null && m.MethodName != null)
                .Select(m => m.MethodId.ToString() + "~" + m.MethodName)
                .ToArray();

            if (items.Length == 0)
            {
                // A placeholder keeps the dropdown non-empty; having no '~', it makes GenerateCode
                // ask for a method.
                items = ["(no methods)"];
            }

            var methodsField = new FieldDropdown(items);

            // attach selection handler
            methodsField.Control.SelectionChanged += this.MethodsFieldSelectionChanged;

            AppendDummyInput(MethodInputName).AppendField("method").AppendField(methodsField, "METHOD");
            // Recorded so the next refresh knows to remove this row before building a new one.
            State.Set("MethodsInputAdded", "true");
        }

        /// <summary>
        /// Selected method has changed, so the input fields must be adjusted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MethodsFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilds the parameter inputs for the newly chosen method by looking it up in the
            // cached MethodsJson by its NodeId prefix; missing or unreadable cache data leaves the
            // inputs unchanged.
            var selectedFunction = (string)GetFieldValue("METHOD");
            if (string.IsNullOrEmpty(selectedFunction) || !selectedFunction.Contains('~'))
            {
                return;
            }

            var methodId = selectedFunction.Split('~')[0];

            // retrieve cached methods
            var methodsJson = State?.Get("MethodsJson");
            if (string.IsNullOrWhiteSpace(methodsJson))
            {
                return;
            }

            List<OpcUaMethodInfo> methods;
            try
            {
                methods = JsonConvert.DeserializeObject<List<OpcUaMethodInfo>>(methodsJson);
                if (methods == null || methods.Count == 0)
                {
                    return;
                }
            }
            catch (JsonException)
            {
                return;
            }

            var selectedObjectWithMethods = methods.FirstOrDefault(m => m.MethodId.ToString() == methodId);

            if (selectedObjectWithMethods != null)
            {
                CreateInputFieldsForParametersAsync(selectedObjectWithMethods).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Removes the current parameter inputs using the old ParametersCount, then appends one
        /// value input per non-null argument, named Parameter-0, Parameter-1 and so on. It then
        /// stores the new count so the next clear and GenerateCode see the same inputs.
        /// </summary>
        private async Task CreateInputFieldsForParametersAsync(OpcUaMethodInfo objectWithMethods)
        {
            ClearParameters();

            if (objectWithMethods?.InputArguments == null)
            {
                // With no argument list the count is reset to zero, so GenerateCode emits no
                // parameters.
                State.Set("ParametersCount", "0");
                return;
            }

            var parameterIndex = 0;
            foreach (var inputArgument in objectWithMethods.InputArguments)
            {
                if (inputArgument is null) continue;

                // An argument with ValueRank above zero is accepted as a String; otherwise the
                // check comes from its built-in data type.
                if (inputArgument.ValueRank > 0)
                {
                    AppendValueInput($"Parameter-{parameterIndex}").SetCheck("String").AppendField(inputArgument.Name ?? "Parameter");
                }
                else
                {
                    var inputType = ParseOpcUaBuiltInTypeToSimple(inputArgument.DataType);
                    AppendValueInput($"Parameter-{parameterIndex}").SetCheck(inputType).AppendField(inputArgument.Name ?? "Parameter");
                }

                parameterIndex++;
            }

            State.Set("ParametersCount", parameterIndex.ToString());
        }

        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Viewbox).Opacity = 1;
        }

        /// <summary>
        /// Relies on ParametersCount matching the inputs that exist; an unparsable value removes
        /// nothing.
        /// </summary>
        private void ClearParameters()
        {
            if (int.TryParse(State.Get("ParametersCount"), out var parametersCount))
            {
                for (int i = 0; i < parametersCount; i++)
                {
                    RemoveAndDisconnectInput($"Parameter-{i}");
                }
            }
        }

        /// <summary>
        /// Maps OPC UA built-in type names to one of three input checks: "Boolean", "Number" or
        /// "String". For example, "Int32" gives "Number", and unlisted names such as an empty
        /// string fall through to "String", just like the listed string-like types.
        /// </summary>
        private string ParseOpcUaBuiltInTypeToSimple(string builtInType)
        {
            switch (builtInType)
            {
                case "Boolean":
                    return "Boolean";
                case "SByte" or "Int16" or "Int32" or "Int64" or "Float" or "Byte" or "UInt16" or "UInt32" or "UInt64" or "Double":
                    return "Number";
                case "Variant" or "Guid" or "String" or "NodeId" or "DateTime" or "ByteString" or "XmlElement" or "StatusCode"
                    or "ExpandedNodeId" or "DiagnosticInfo" or "QualifiedName" or "LocalizedText" or "ExtensionObject" or "DataValue":
                    return "String";
                default:
                    return "String";
            }
        }
    }
}
