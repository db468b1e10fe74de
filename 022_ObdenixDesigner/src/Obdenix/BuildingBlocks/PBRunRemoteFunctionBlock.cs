/*
 * Builds a block that calls a user function on another Obdenix device through that device's HTTP
 * API. The user picks a device from the user-data device list, then loads the device's
 * user-visible functions over GET api/functions. Picking a function reshapes the block: a value
 * block with a typed output if the function returns something, otherwise a statement block, plus
 * one PARAM_ input per parameter. The chosen device and function are stored as JSON in block state
 * under OBDENIXDEVICE and FUNCTIONDEF, and the constructor restores them. GenerateCode emits an
 * http.post to api/functions/{name} with a JSON body built from the parameter inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using static Obdenix.BuildingBlocks.Blockx;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Network.Http;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.Data.Extensions;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// This building block runs a function that is already defined on another Obdenix device.
    /// i.e. it calls an API function that the remote device provides, with the parameters specified.
    /// </summary>
    [TypeName("pb_run_remote_func")]
    [BlockDescription("Functions not added yet")]
    public class PBRunRemoteFunctionBlock : Block
    {
        /// <summary>
        /// Path data for the refresh icon created by CreateUpdatePathIconField.
        /// </summary>
        private const string _updatePathIcon =
            "M12.14,28.52a1.51,1.51,0,0,0,1.92.84l9.49-3.63a1.5,1.5,0,0,0-1.07-2.8l-6.41,2.45c7-14.79,28.85-12.93,33.16,3a1.5,1.5,0,0,0,2.9-.78c-5-18.42-30.2-20.78-38.61-3.81l-2.23-5.83A1.5,1.5,0,0,0,8.49,19S12.1,28.49,12.14,28.52Z M55.51,44.44,52.09,35.5a1.59,1.59,0,0,0-.45-.61,1.51,1.51,0,0,0-1.49-.25l-8.94,3.42a1.5,1.5,0,0,0,1.07,2.8l5.86-2.24c-7,14.79-28.85,12.93-33.17-3a1.5,1.5,0,0,0-1.83-1.06,1.52,1.52,0,0,0-1.07,1.84c5,18.42,30.21,20.78,38.61,3.8l2,5.29A1.5,1.5,0,0,0,55.51,44.44Z";


        /// <summary>
        /// Functions offered in the FUNCTION dropdown. After a load it holds only the user-visible
        /// functions; before one it holds at most the function restored from state.
        /// </summary>
        private List<FunctionScriptInfo> functions;
        private FunctionScriptInfo selectedFunction;
        /// <summary>
        /// Set only after a successful load and reset by ClearFunctions. While it is false, the
        /// first click on the function link triggers a load.
        /// </summary>
        private bool functionsLoaded;

        private Designer.Core.ObdenixDeviceCollection devices;
        /// <summary>
        /// The device the block targets, either restored from state or taken from the device
        /// dropdown. GenerateCode uses its address and credentials.
        /// </summary>
        private Designer.Core.ObdenixDevice selectedDevice = null;
        /// <summary>
        /// Static, so the localized prompt text is read once and shared by every instance.
        /// </summary>
        private static readonly string defaultLinkText = ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_Select");


        public PBRunRemoteFunctionBlock(Workspace workspace, string typeName, string id, string data, string state)
            : base(workspace, typeName, id, data, state)
        {
            functions = new List<FunctionScriptInfo>();
            selectedFunction = null;
            functionsLoaded = false;

            devices = Designer.Core.ObdenixDeviceCollection.CreateFromUserData();

            // load last selected devices from block state
            string devStr = State.Get("OBDENIXDEVICE");
            if (!string.IsNullOrEmpty(devStr))
            {
                try
                {
                    // Bad or outdated JSON in state is swallowed, which leaves selectedDevice
                    // null, so the block falls back to the dropdown's own selection.
                    selectedDevice = JsonHelper.DeserializeObject<Designer.Core.ObdenixDevice>(devStr);
                }
                catch { }

                if (selectedDevice != null)
                {
                    // Any user-data entry with the same BoxId is replaced by the stored copy,
                    // which is then put first. Each box therefore appears once, and the dropdown
                    // offers the device as it was saved.
                    var d = devices.FirstOrDefault(d => d.BoxId.Equals(selectedDevice.BoxId));
                    if (d != null)
                    {
                        devices.Remove(d);
                    }
                }

                if (selectedDevice != null)
                {
                    devices.Insert(0, selectedDevice);
                }
            }

            var deviceNameList = new Dictionary<string, string>();
            // Dropdown entries show "Name (BoxId)" and carry the BoxId as their value, which the
            // selection handlers compare case-insensitively.
            devices.ForEach(d => deviceNameList.Add($"{d.Name} ({d.BoxId})", d.BoxId));

            var boxField = new FieldDropdown(deviceNameList);
            boxField.Control.SelectionChanged += OnDeviceSelectionChanged;

            if (selectedDevice == null)
            {
                // With no stored device, the block adopts whichever device the new dropdown
                // currently has selected. This read depends on the dropdown having a selected
                // key/value pair at this point.
                selectedDevice = devices.FirstOrDefault(d =>
                    d.BoxId.Equals(((KeyValuePair<string, string>)boxField.Control.SelectedItem).Value,
                        StringComparison.InvariantCultureIgnoreCase));
            }


            // load last selected functions
            string funcStr = State.Get("FUNCTIONDEF");
            // A stored function is only restored when a device is known. It is added to functions
            // so the dropdown can show it before any remote load. functionsLoaded stays false, so
            // the first click still fetches the full list.
            if (!string.IsNullOrEmpty(funcStr) && selectedDevice != null)
            {
                try
                {
                    selectedFunction = JsonHelper.DeserializeObject<FunctionScriptInfo>(funcStr);
                }
                catch { }

                if (selectedFunction != null)
                {
                    functions.Add(selectedFunction);
                }
            }

            var functionDropdown = new FieldLinkDropdown(defaultLinkText);
            functionDropdown.Control.Foreground = Brushes.Black;
            functionDropdown.Control.LinkTextChanged += OnFunctionTextChanged;
            functionDropdown.Control.LinkTextClicked += OnFunctionTextClicked;


            AppendDummyInput()
                .AppendField(Loc("PbRunRemoteFunctionBlock_OnObdenixBox"))
                .AppendField(boxField, "BOX");

            AppendDummyInput()
                .AppendField(Loc("PbRunRemoteFunctionBlock_CallFunction"))
                .AppendField(functionDropdown, "FUNCTION")
                .AppendField(CreateUpdatePathIconField(), "UPDATEICON");

            if (selectedDevice != null)
            {
                // Moves the dropdown to the restored device's BoxId, so the displayed selection
                // matches selectedDevice.
                boxField.Control.SelectedIndex = deviceNameList.Values.IndexOf(v => v == selectedDevice.BoxId);
            }


            // Contains at most the one restored function at this point. The full list arrives from
            // ReloadFunctionsAndUpdateUiAsync.
            string[] funcNameList = functions.Any() ? functions.Select(f => f.Name).ToArray() : Array.Empty<string>();
            if (funcNameList.Any())
            {
                functionDropdown.SetItems(funcNameList);
                functionDropdown.Control.SelectedIndex = 0;
            }


            this.SetColour(Constants.BlocksHuePersonalFunctions);
            SetToolTip(Loc("PbRunRemoteFunctionBlock_RunTheSelectedRemoteFunctionToolTip"));
        }


        private FieldPath CreateUpdatePathIconField()
        {
            // The icon is a FieldPath built from _updatePathIcon. A left click on it reloads the
            // function list, and hovering dims it through the Opacity handlers below.
            var field = new FieldPath(_updatePathIcon, 20.0, 20.0, 64.0, 64.0);
            field.Control.Cursor = Cursors.Arrow;
            field.Control.ToolTip = ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_UpdateFunctionsList");
            field.Control.MouseEnter += OnPathIconMouseEnter;
            field.Control.MouseLeave += OnPathIconMouseLeave;
            field.Control.MouseLeftButtonDown += OnUpdatePathIconMouseLeftButtonDown;
            return field;
        }

        private async void OnUpdatePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // async void because it is an event handler. ReloadFunctionsAndUpdateUiAsync catches
            // exceptions from the load itself and shows them in the dropdown.
            await ReloadFunctionsAndUpdateUiAsync();
        }

        /// <summary>
        /// Requires both the FUNCTION and UPDATEICON fields to exist, otherwise nothing happens.
        /// Without a device, an error is shown in the dropdown and no request is made.
        /// </summary>
        private async Task ReloadFunctionsAndUpdateUiAsync()
        {
            if (GetField("FUNCTION") is FieldLinkDropdown linkDropdownField)
            {
                if (selectedDevice == null)
                {
                    linkDropdownField.Control.SetItemsError(ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_NoDeviceSelected"));
                    return;
                }

                if (GetField("UPDATEICON") is FieldPath updatePathIconField)
                {
                    try
                    {
                        // The dropdown shows a loading state and the icon spins until the load
                        // ends, whether it succeeds or fails.
                        linkDropdownField.Control.SetItemsLoadingState();
                        updatePathIconField.StartRotate();

                        // Awaited without ConfigureAwait, so the UI updates below resume on the
                        // caller's context.
                        await ReloadFunctionsAsync();

                        // just for user feedback
                        await Task.Delay(800);

                        updatePathIconField.StopRotate();

                        // Rebuilds the dropdown from the freshly loaded list, so a restored
                        // function that no longer exists on the device disappears from it.
                        string[] funcNameList = functions.Select(f => f.Name).ToArray();
                        linkDropdownField.Control.SetItems(funcNameList);

                        functionsLoaded = true;
                    }
                    catch (Exception exc)
                    {
                        // Walks to the innermost exception so the dropdown shows its specific
                        // message, while the full outer exception is logged.
                        var innerExc = exc;
                        while (innerExc.InnerException != null)
                        {
                            innerExc = innerExc.InnerException;
                        }
                        await Task.Delay(800);
                        updatePathIconField.StopRotate();
                        linkDropdownField.Control.SetItemsError(innerExc.Message);
                        LogHelper.Error(exc);
                    }

                    // Runs after both success and failure, so the block's layout reflects the new
                    // dropdown state either way.
                    UpdateAfterContentChange();
                }
            }
        }

        /// <summary>
        /// Fills functions from the device's api/functions endpoint and throws BlockException for
        /// missing device, 401, 404 or any other non-success status. The list is cleared first, so
        /// after a failure it is empty.
        /// </summary>
        private async Task ReloadFunctionsAsync()
        {
            functions?.Clear();

            if (selectedDevice != null)
            {
                // GetBaseUri's result is joined directly to api/functions, so it must end with a
                // slash.
                var url = $"{ObdenixDeviceExtensions.GetBaseUri(selectedDevice)}api/functions";

                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                // HTTP Basic authentication: "username:password" encoded as UTF-8 and then Base64,
                // per the Basic scheme.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(selectedDevice.Username + ":" + selectedDevice.Password)));

                using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, CancellationToken.None).ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new BlockException(ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_InvalidCredentials"));
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new BlockException(
                        ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_MethodNotFoundPleaseUpdateTheRemoteObdenixBox"));
                }
                else if (response.IsSuccessStatusCode)
                {
                    // A null deserialization result adds nothing. Only functions with
                    // IsUserVisible set are kept.
                    var resp = JsonHelper.DeserializeObject<List<FunctionScriptInfo>>(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // filter out the builtin functions
                    if (resp != null)
                        functions.AddRange(resp.Where(f => f.IsUserVisible));
                }
                else
                {
                    throw new BlockException(ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_CouldNotReadFunctionsFromObdenixBoxHttpStatus_0_",
                        response.StatusCode.ToString()));
                }
            }
            else
            {
                throw new BlockException(
                    ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_TheBoxAddressAndCredentialsMustBeGiven"));
            }
        }


        /// <summary>
        /// Reacts only to a new key/value selection whose BoxId differs from the current device;
        /// re-selecting the same box keeps the loaded functions. Any exception is shown in a
        /// message box instead of propagating from the event.
        /// </summary>
        private void OnDeviceSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                KeyValuePair<string, string> newSelectionPair;
                if (args.AddedItems.Count > 0
                    && args.AddedItems[0] is KeyValuePair<string, string> pair)
                {
                    newSelectionPair = (KeyValuePair<string, string>)pair;
                }
                else
                {
                    return;
                }

                if (selectedDevice != null &&
                    selectedDevice.BoxId.Equals(newSelectionPair.Value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // Runs while selectedDevice still points at the previous box, so that box's
                // parameter inputs and output are removed before the switch.
                ClearFunctions();

                if (GetField("FUNCTION") is FieldLinkDropdown linkDropdownField)
                {
                    linkDropdownField.Control.SelectedIndex = 0;
                    // Clearing FUNCTIONDEF keeps the old box's function from being restored
                    // against the new box on the next load.
                    State.Set("FUNCTIONDEF", string.Empty);
                }


                selectedDevice =
                    devices.FirstOrDefault(d => d.BoxId.Equals(newSelectionPair.Value, StringComparison.InvariantCultureIgnoreCase));

                // Stores the full device object, credentials included, as JSON in block state. The
                // constructor reads it back from OBDENIXDEVICE.
                var stateDev = JsonHelper.SerializeObject(selectedDevice);
                State.Set("OBDENIXDEVICE", stateDev);
            }
            catch (Exception e)
            {
                Workspace.ShowErrorMessageBox(e.Message);
            }
        }

        private void OnFunctionTextChanged(object sender, LinkTextChangedRoutedEventArgs args)
        {
            // Runs before selectedFunction is replaced, because the inputs to remove are looked up
            // by the old function's parameter names. It also sets selectedFunction to null.
            ClearSelectedFunctionParameters();

            // Names are matched case-insensitively against the loaded list. When no function
            // matches, the block is left with no function and no parameter inputs.
            var func = functions.FirstOrDefault(f => f.Name.Equals(args.NewLinkText, StringComparison.InvariantCultureIgnoreCase));
            if (func == null && GetField("FUNCTION") is FieldLinkDropdown)
            {
                return;
            }

            selectedFunction = func;
            State.Set("FUNCTIONDEF", JsonHelper.SerializeObject(selectedFunction));

            // add new parameter inputs
            if (selectedFunction.ReturnType == FunctionScriptParameterType.None)
            {
                // A function without a return value turns the block into a statement, so any block
                // plugged into the output is detached and moved away first.
                if (HasOutput && OutputValueConnection.IsConnected())
                {
                    var target = OutputValueConnection.TargetConnection;
                    OutputValueConnection.Disconnect();
                    OutputValueConnection.BumpAwayFrom(target);
                }

                SetOutput(false);
                SetPreviousStatement(true);
                SetNextStatement(true);
            }
            else
            {
                SetPreviousStatement(false);
                SetNextStatement(false);
                // A function with a return value makes the block a value-only expression with an
                // output typed from the return type.
                SetOutputToReturnType(selectedFunction);
            }

            foreach (var p in selectedFunction.Parameters)
            {
                // Parameter types other than Number and Boolean get a String check, and
                // GenerateCode stringifies every value anyway.
                string paramType = p.ParameterType switch
                {
                    FunctionScriptParameterType.Number => "Number",
                    FunctionScriptParameterType.Boolean => "Boolean",
                    _ => "String"
                };

                AppendValueInput($"PARAM_{p.ParameterName}")
                    .AppendField(Loc("PbRunRemoteFunctionBlock_WithParameter_0_", p.ParameterName))
                    .SetCheck(paramType);
            }


            UpdateAfterContentChange();
            // Both updates run after the inputs and connectors have changed, so the editor re-lays
            // out the block and refreshes its connections.
            UpdateAfterConnectionChanged();
        }

        /// <summary>
        /// Only the first click triggers a load. Later loads come from the refresh icon, or from
        /// the next click after a device change resets functionsLoaded.
        /// </summary>
        private async void OnFunctionTextClicked(object sender, LinkTextClickedRoutedEventArgs e)
        {
            if (!functionsLoaded)
            {
                // initial load
                await ReloadFunctionsAndUpdateUiAsync();
            }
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
        /// Maps Number and Boolean return types to the matching check. Every other return type,
        /// including a null function, gives String.
        /// </summary>
        protected virtual void SetOutputToReturnType(FunctionScriptInfo func)
        {
            string outType = "String";
            if (func != null)
            {
                if (func.ReturnType == FunctionScriptParameterType.Number)
                {
                    outType = "Number";
                }
                else if (func.ReturnType == FunctionScriptParameterType.Boolean)
                {
                    outType = "Boolean";
                }
            }

            if (HasOutput)
            {
                var curCheck = OutputValueConnection.GetCheck();
                // SetOutput is skipped when the existing output's first check already equals the
                // wanted type.
                if (curCheck != null && curCheck.Length > 0 && curCheck[0] == outType)
                {
                    return;
                }
            }

            SetOutput(true, outType);
        }

        /// <summary>
        /// Resets the block to a bare state with no output, previous or next connector and no
        /// function items, until a function is picked again. functionsLoaded goes back to false so
        /// the next link click reloads.
        /// </summary>
        private void ClearFunctions()
        {
            ClearSelectedFunctionParameters();

            // detach output that most likely will not fit anymore
            if (HasOutput && OutputValueConnection.IsConnected())
            {
                var target = OutputValueConnection.TargetConnection;
                OutputValueConnection.Disconnect();
                OutputValueConnection.BumpAwayFrom(target);
            }

            SetOutput(false);
            SetPreviousStatement(false);
            SetNextStatement(false);

            functionsLoaded = false;
            functions.Clear();

            if (GetField("FUNCTION") is FieldLinkDropdown linkDropdownField)
            {
                linkDropdownField.SetItems(Array.Empty<string>());
            }
        }

        /// <summary>
        /// Removes each PARAM_ input of the current function, first detaching and moving away any
        /// block plugged into it, then sets selectedFunction to null. Does nothing when no function
        /// is selected.
        /// </summary>
        private void ClearSelectedFunctionParameters()
        {
            if (selectedFunction == null)
            {
                return;
            }

            foreach (var p in selectedFunction.Parameters)
            {
                var input = GetInput($"PARAM_{p.ParameterName}");
                if (input?.Connection?.IsConnected() == true)
                {
                    var target = input.Connection.TargetConnection;
                    input.Connection.Disconnect();

                    target.BumpAwayFrom(input.Connection);
                }

                RemoveInput($"PARAM_{p.ParameterName}", true);
            }

            selectedFunction = null;
        }


        /// <summary>
        /// Without a device or function, the localized resource text itself is returned as the
        /// generated code.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            if (selectedDevice == null)
            {
                return ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_TheBlockLacksTheDevice");
            }

            if (selectedFunction == null)
            {
                return ResourcesHelper.GetValue("PbRunRemoteFunctionBlock_TheBlockLacksTheFunction");
            }

            // Username and password are inserted between single quotes as Lua string literals in
            // the generated script.
            string basicAuth = $"http.createbasicauth('{selectedDevice.Username}', '{selectedDevice.Password}')";

            // Produces a Lua list of two header tables, e.g. {{name='content-type',
            // value='application/json'}, {name='Authorization', value=http.createbasicauth('u',
            // 'p')}}.
            var reqOptionsArg = "{{" +
                                $"name='content-type', value='application/json'" +
                                "}, {" +
                                $"name='Authorization', value={basicAuth}" +
                                "}}";

            // Builds a Lua string literal containing JSON. Each value is spliced in with "..", and
            // every value ends up quoted as a JSON string, numbers included. For example, with
            // parameters a and b the result is '{"a": "' .. tostring(x) .. '", "b": "' .. tostring(y) .. '"}'.
            string jsonArg = "'{";
            foreach (var p in selectedFunction.Parameters)
            {
                // An unconnected parameter falls back to 0, false, '' or nil depending on its
                // type. tostring then turns the value into the text inside the JSON quotes.
                var arg = Lua.ValueToCode(this, $"PARAM_{p.ParameterName}", Order.Additive);
                if (arg == null)
                {
                    arg = p.ParameterType switch
                    {
                        FunctionScriptParameterType.Number => "0",
                        FunctionScriptParameterType.Boolean => "false",
                        FunctionScriptParameterType.String => "''",
                        _ => "nil"
                    };
                }

                jsonArg += $"\"{p.ParameterName}\": \"' .. tostring({arg}) .. '\", ";
            }

            // Removes the trailing ", " after the last pair. For one parameter a the result is
            // '{"a": "' .. tostring(x) .. '"}', and with no parameters it is '{}'.
            jsonArg = jsonArg.TrimEnd(' ').TrimEnd(',');
            jsonArg += "}'";

            // Posts to the function's own endpoint and uses only the .content field of the
            // response.
            var code = $"http.post(" +
                       $"'{ObdenixDeviceExtensions.GetBaseUri(selectedDevice)}api/functions/{selectedFunction.Name}', " +
                       reqOptionsArg + ", " +
                       jsonArg +
                       ").content";

            // Functions with a return value are emitted as an atomic expression. Otherwise the
            // call becomes a statement line ending in a newline.
            if (selectedFunction.ReturnType != FunctionScriptParameterType.None)
            {
                return (code, Order.Atomic);
            }

            return (code + "\n");
        }
    }
}
