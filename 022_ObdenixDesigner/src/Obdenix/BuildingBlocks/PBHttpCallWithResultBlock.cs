/*
 * Defines an editor block that builds an HTTP request as Lua code and also writes the response
 * status and error into two user-chosen variables. Its layout matches a plain HTTP call block,
 * with a dropdown for the method, another for the connection, an endpoint input, header rows
 * counted in the HEADERS state, and add/delete icons. An extra row holds the two variable fields.
 * GenerateCode passes a Lua callback as the last argument of the request. For GET and DELETE it
 * omits the body argument entirely, and in statement form it declares locals only for a headers
 * table or body that actually exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_http_call_with_result")]
[BlockDescription("TBD")]
public class PBHttpCallWithResultBlock : Block
{
    /// <summary>
    /// Path geometry given to FieldPath for the icon that adds a header row.
    /// </summary>
    private const string AddPathIcon = "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572    V102.858z";

    /// <summary>
    /// Path geometry given to FieldPath for the icon that removes the last header row.
    /// </summary>
    private const string DeletePathIcon =
        "m109.715,0h-82.286c-15.149,0-27.429,12.281-27.429,27.429v82.287c0,15.148 12.28,27.428 27.429,27.428h82.286c15.148,0 27.429-12.28 27.429-27.428v-82.287c0-15.148-12.28-27.429-27.429-27.429zm13.715,102.858c0,11.362-9.21,20.572-20.572,20.572h-68.572c-11.361,0-20.571-9.21-20.571-20.572v-68.572c0-11.361 9.21-20.572 20.571-20.572h68.572c11.362,0 20.572,9.21 20.572,20.572v68.572zm-36.604-61.545l-18.254,18.254-18.255-18.254-9.127,9.127 18.254,18.254-18.254,18.254 9.127,9.126 18.254-18.253 18.254,18.253 9.127-9.126-18.253-18.254 18.254-18.254-9.127-9.127z";

    /// <summary>
    /// True gives a value block returning the response content; false gives a statement block. It
    /// is parsed from the data string.
    /// </summary>
    private bool _withReturnValue;

    /// <summary>
    /// Header row count. Row i is HDRVAL{i} with name field HDRNAME{i}, indices 0 to _headers-1. It
    /// is kept equal to State "HEADERS".
    /// </summary>
    private uint _headers;

    public PBHttpCallWithResultBlock(Workspace workspace, string typeName, string id, string data, string state)
        : base(workspace, typeName, id, data, state)
    {
        // Missing or unparsable data yields false, i.e. a statement block.
        _withReturnValue = DataHelper.SplitData<bool>(data, false);

        if (!uint.TryParse(State.Get("HEADERS"), out _headers))
        {
            _headers = 0;
        }

        // Stores the parsed count back, so a missing or malformed entry becomes "0".
        State.Set("HEADERS", _headers.ToString());

        var methodDropdownOptions = new OptionList
        {
            { Loc("PBHttpCallBlock_GET"), "GET" },
            { Loc("PBHttpCallBlock_POST"), "POST" },
            { Loc("PBHttpCallBlock_PUT"), "PUT" },
            { Loc("PBHttpCallBlock_DELETE"), "DELETE" },
            { Loc("PBHttpCallBlock_PATCH"), "PATCH" }
        };

        var methodDropdownField = new FieldDropdown(methodDropdownOptions);

        // NOCON is added after the connection entries; both UpdateInputs and GenerateCode test
        // this value for a call to a raw URL.
        var resourceDropdownOptions = new OptionList(ConnectionHelper.GetUrlResourceConnections());
        resourceDropdownOptions.Add(Loc("PBHttpCallBlock_NOCON"), "NOCON");

        var resourceDropdownField = new FieldDropdown(resourceDropdownOptions);

        AppendDummyInput()
            .AppendField(Loc("PBHttpCallBlock_GetContentWith"))
            .AppendField(methodDropdownField, "METHOD")
            .AppendField(Loc("PBHttpCallBlock_RequestToConnection"))
            .AppendField(resourceDropdownField, "CONNECTION");

        AppendValueInput("ENDPOINT")
            .SetCheck("String")
            .AppendField(Loc("PBHttpCallBlock_ToEndpoint"), "EPTXT");

        // Variable fields, defaulting to httpStatusCode (Number) and httpError (String).
        // GenerateCode assigns them inside the callback it passes to the request.
        AppendDummyInput()
            .AppendField(Loc("PBHttpCallBlock_SaveStatusCodeTo"))
            .AppendFieldVariable("httpStatusCode", "Number", "HTTPSTATUSCODEVAR")
            .AppendField(Loc("PBHttpCallBlock_AndErrorTo"))
            .AppendFieldVariable("httpError", "String", "HTTPERRORTEXTSVAR");

        // Saved header rows are recreated before the HEADERS row, so the icons remain last.
        if (_headers > 0)
        {
            for (uint h = 0; h < _headers; h++)
            {
                AppendValueInput("HDRVAL" + h)
                    .AppendField(Loc("PBHttpCallBlock_AndHeaderWithName"))
                    .AppendFieldTextInput(string.Empty, "HDRNAME" + h)
                    .AppendField(Loc("PBHttpCallBlock_AndValue"))
                    .SetCheck("String");
            }
        }

        var addIcon = CreatePathIconField(true);
        var delIcon = CreatePathIconField(false);
        // Hidden when there are no rows, so deleting is offered only when a row exists.
        delIcon.Control.Visibility = _headers > 0 ? Visibility.Visible : Visibility.Hidden;

        AppendDummyInput("HEADERS")
            .AppendField(addIcon, "ICOADD")
            .AppendField(delIcon, "ICODEL");

        // Called once every input exists, so the endpoint label and BODY input match the initial
        // choices; false suppresses the change event.
        UpdateInputs(false);

        // Output versus previous/next connections mirrors the value and statement shapes in
        // GenerateCode.
        if (_withReturnValue)
        {
            SetOutput(true, "String");
        }
        else
        {
            SetPreviousStatement(true);
            SetNextStatement(true);
        }

        SetInputsInline(false);
        SetColour(Constants.BlocksHueFunctions);
        SetToolTip(() => Loc("PBHttpCallBlock_Tooltip", GetFieldValue("METHOD")));

        methodDropdownField.Control.SelectionChanged += OnMethodFieldSelectionChanged;
        resourceDropdownField.Control.SelectionChanged += OnConnectionFieldSelectionChanged;
    }

    /// <summary>
    /// Copies the method and connection choices onto the marker block.
    /// </summary>
    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        markerBlock.SetFieldValue(GetFieldValue("METHOD"), "METHOD");
        markerBlock.SetFieldValue(GetFieldValue("CONNECTION"), "CONNECTION");
    }

    /// <summary>
    /// Relabels the endpoint and adds or removes BODY to match the dropdowns; run at construction
    /// and on each selection change.
    /// </summary>
    private void UpdateInputs(bool raiseEvent)
    {
        // The selected item is a key/value pair whose Value is a connection id or NOCON.
        var selectedConnection = (KeyValuePair<string, string>)(GetField("CONNECTION").Control as FlatComboBox)
            ?.SelectedItem;

        var connectionUid = selectedConnection.Value;

        var endpointInput = GetInput("ENDPOINT");

        endpointInput.RemoveField("EPTXT");

        // Without a connection the label reads as a URL, otherwise as an endpoint on the
        // connection; the field is removed and re-added to swap it.
        if (connectionUid.IsNullOrWhiteSpace() || connectionUid == "NOCON")
        {
            endpointInput.AppendField(Loc("PBHttpCallBlock_ToURL"), "EPTXT");
        }
        else
        {
            endpointInput.AppendField(Loc("PBHttpCallBlock_ToEndpoint"), "EPTXT");
        }

        string method = GetFieldValue<string>("METHOD");

        // Only POST, PUT and PATCH get a BODY input, inserted after ENDPOINT once; the null check
        // stops duplicates on repeated calls.
        if (method == "GET" || method == "DELETE")
        {
            RemoveInput("BODY", true);
        }
        else if (GetInput("BODY") is null)
        {
            AppendValueInputAfter("BODY", "ENDPOINT", true)
                .SetCheck("String")
                .AppendField(Loc("PBHttpCallBlock_WithBody"));
        }

        if (raiseEvent)
        {
            Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBHttpCallCustomEventInfo());
        }
    }

    /// <summary>
    /// Example, statement form with POST, NOCON, one header and body b: "local H = {{name=...}}",
    /// then "local B = b", then http.post(endpoint, H, B, function(r) S = r.status E = r.error
    /// end). H, B, S and E stand for the generated names.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string method = GetFieldValue<string>("METHOD") ?? "GET";
        string connectionUid = GetFieldValue<string>("CONNECTION") ?? "NOCON";
        string endpoint = Blockx.Lua.ValueToCode(this, "ENDPOINT", Order.High) ?? "''";

        // Specials for GET/POST
        bool noBody = true;
        string body = null;
        string tmpBody = Blockx.Lua.Names.GetDistinctName("body", NameType.Variable);

        if (method != "GET" && method != "DELETE")
        {
            body = Blockx.Lua.ValueToCode(this, "BODY", Order.High);

            // A POST, PUT or PATCH with an empty BODY socket still passes a body argument, written
            // as nil, because noBody is already false.
            if (body.IsNullOrWhiteSpace())
            {
                body = null;
            }

            noBody = false;
        }

        if (body is null)
        {
            body = "nil";
        }
        
        
        // Handle headers
        string tmpHeaders = Blockx.Lua.Names.GetDistinctName("headers", NameType.Variable);
        var localhdrcode = new StringBuilder();
        int nValidHeaders = 0;

        // Builds a Lua table of {name=...,value=...} entries, skipping rows with blank names; an
        // unplugged value becomes ''. Example: one row named Accept with value 'x' gives
        // {{name='Accept',value='x'}}.
        if (_headers > 0)
        {
            localhdrcode.Append("{");

            for (int i = 0; i < _headers; i++)
            {
                string hdrname = GetFieldValue<string>("HDRNAME" + i);
                string hdrvalue = Blockx.Lua.ValueToCode(this, "HDRVAL" + i, Order.High);

                if (hdrname.IsNotNullOrWhiteSpace())
                {
                    nValidHeaders++;
                    localhdrcode.Append("{name='").Append(hdrname).Append("',value=").Append(hdrvalue ?? "''")
                        .Append("}");

                    if (i + 1 < _headers)
                    {
                        localhdrcode.Append(",");
                    }
                }
            }

            localhdrcode.Append("}");
        }

        // When no row has a usable name, the table text becomes nil.
        if (nValidHeaders == 0)
        {
            localhdrcode.Clear();
            localhdrcode.Append("nil");
        }
        
        // Success and Error variables
        var statusVar = Blockx.Lua.Names.GetName((string)GetFieldValue("HTTPSTATUSCODEVAR"), NameType.Variable);
        var errorVar = Blockx.Lua.Names.GetName((string)GetFieldValue("HTTPERRORTEXTSVAR"), NameType.Variable);
        // Lua callback passed as the request's last argument. It copies r.status and r.error into
        // the two variables, e.g. "function(r) S = r.status E = r.error end".
        var statusAndError = $"function(r) {statusVar} = r.status {errorVar} = r.error end";

        // Generate Code
        if (_withReturnValue)
        {
            // Value form: one inline call followed by .content, returned with Order.Atomic so it
            // can be nested as-is. Without a body the callback takes the body's place as the third
            // argument.
            string code = "";

            if (connectionUid != "NOCON")
            {
                if (noBody)
                {
                    code +=
                        $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {statusAndError})";
                }
                else
                {
                    code +=
                        $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {body}, {statusAndError})"; // http:post(geturl, headers, body)
                }
            }
            else
            {
                if (noBody)
                {
                    code += $"http.{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {statusAndError})";
                }
                else
                {
                    code += $"http.{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {body}, {statusAndError})"; // http:post(geturl, headers, body)
                }
            }

            code += ".content";

            return (code, Order.Atomic);
        }
        else
        {
            // Statement form. tmpHeaders2 and body2 start as literal values and switch to local
            // names only when a local is actually emitted.
            string code = string.Empty;
            var tmpHeaders2 = "nil";
            var body2 = body;

            // A headers local is declared only for a non-empty table; otherwise nil is passed
            // directly.
            if (nValidHeaders > 0)
            {
                code += $"local {tmpHeaders} = {localhdrcode}\n";
                tmpHeaders2 = tmpHeaders;
            }

            if (connectionUid != "NOCON")
            {
                if (noBody)
                {
                    code +=
                        $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {tmpHeaders2}, {statusAndError})\n";
                }
                else
                {
                    // A body local is declared only when a body expression exists; an empty body
                    // is passed as the literal nil.
                    if (body != "nil")
                    {
                        code += $"local {tmpBody} = {body}\n";
                        body2 = tmpBody;
                    }
                    
                    code +=
                        $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {tmpHeaders2}, {body2}, {statusAndError})\n";
                }
            }
            else
            {
                if (noBody)
                {
                    code +=
                        $"http.{method.ToLowerInvariant()}({endpoint}, {tmpHeaders2}, {statusAndError})\n";
                }
                else
                {
                    if (body != "nil")
                    {
                        code += $"local {tmpBody} = {body}\n";
                        body2 = tmpBody;
                    }

                    code +=
                        $"http.{method.ToLowerInvariant()}({endpoint}, {tmpHeaders2}, {body2}, {statusAndError})\n";
                }
            }

            return code;
        }
    }

    /// <summary>
    /// Creates an add or delete icon; the Tag and the attached click handler both follow the add
    /// flag.
    /// </summary>
    private FieldPath CreatePathIconField(bool add)
    {
        var icon = new FieldPath(add ? AddPathIcon : DeletePathIcon, 16, 16);
        icon.Control.Tag = add ? "ADDHDR" : "DELHDR";
        icon.Control.Cursor = Cursors.Arrow;
        icon.Control.ToolTip = add ? Loc("PBHttpCallBlock_AddNewHeaderInput") : Loc("_General_DeleteCurrentInput");

        icon.Control.MouseEnter += OnPathIconMouseEnter;
        icon.Control.MouseLeave += OnPathIconMouseLeave;

        if (add)
        {
            icon.Control.MouseLeftButtonDown += OnAddPathIconMouseLeftButtonDown;
        }
        else
        {
            icon.Control.MouseLeftButtonDown += OnDeletePathIconMouseLeftButtonDown;
        }

        return icon;
    }

    /// <summary>
    /// Halves the icon's opacity while hovered, and the leave handler restores it to 1.0.
    /// </summary>
    private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not Viewbox viewBox)
        {
            return;
        }

        viewBox.Opacity = 0.5;
    }

    private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not Viewbox viewBox)
        {
            return;
        }

        viewBox.Opacity = 1.0;
    }

    /// <summary>
    /// Example: with 1 row, a click sets the count to 2, stores "2", and inserts HDRVAL1 with
    /// HDRNAME1 before the HEADERS row. It also makes the delete icon visible.
    /// </summary>
    private void OnAddPathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Viewbox)
        {
            State.Set("HEADERS", (++_headers).ToString());

            uint hdr = _headers - 1;

            AppendValueInputBefore("HDRVAL" + hdr, "HEADERS", true)
                .AppendField(Loc("PBHttpCallBlock_AndHeaderWithName"))
                .AppendFieldTextInput(string.Empty, "HDRNAME" + hdr)
                .AppendField(Loc("PBHttpCallBlock_AndValue"))
                .SetCheck("String");

            GetField("ICODEL").Control.Visibility = Visibility.Visible;
            UpdateAfterContentChange();

            Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBHttpCallHeaderCustomEventInfo(true, hdr));
        }

        // Marks the routed click handled so parent elements do not also process it.
        e.Handled = true;
    }

    /// <summary>
    /// Removes the last row. Example: with 2 rows, HDRVAL1 is removed and the count becomes 1; at 0
    /// the delete icon is hidden.
    /// </summary>
    private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Viewbox)
        {
            uint hdr = _headers - 1;
            var input = GetInput("HDRVAL" + hdr);

            if (input is not null)
            {
                // A block plugged into the row is disconnected and bumped away before the input is
                // removed.
                if (input.IsConnected())
                {
                    var target = input.Connection.TargetConnection;
                    input.Connection.Disconnect();
                    target.BumpAwayFrom(input.Connection);
                }

                State.Set("HEADERS", (--_headers).ToString());
                RemoveInput(input.Name, true);

                if (_headers == 0)
                {
                    GetField("ICODEL").Control.Visibility = Visibility.Hidden;
                }

                UpdateAfterContentChange();

                Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBHttpCallHeaderCustomEventInfo(false, hdr));
            }
        }

        e.Handled = true;
    }

    /// <summary>
    /// Method and connection changes both rerun UpdateInputs(true), which raises the block-changed
    /// event.
    /// </summary>
    private void OnMethodFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateInputs(true);
    }

    private void OnConnectionFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateInputs(true);
    }
}
