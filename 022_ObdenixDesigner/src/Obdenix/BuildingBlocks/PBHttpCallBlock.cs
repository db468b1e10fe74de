/*
 * Defines an editor block that builds an HTTP request and turns it into Lua source. The
 * constructor lays out a method dropdown, a connection dropdown, an endpoint input, a variable
 * number of header rows and two icons for adding and removing rows. The header count is kept in
 * the block's HEADERS state. UpdateInputs reshapes the block when the method or connection
 * changes, and adds a body input only for methods that carry one. GenerateCode reads the same
 * fields and inputs. Depending on the flag parsed from the block data, it emits either a value
 * expression that yields the response content or a sequence of statements.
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

/// <summary>
/// Registers the block under the pb_http_call type. The description's XML is a preset of this
/// block: data True (the value form), no headers, GET, the NOCON connection and a joined-text
/// endpoint.
/// </summary>
[TypeName("pb_http_call")]
[BlockDescription("Executes a request of the selected type.", "String", "ENDPOINT:dynamic; ICOADD:Enum",
    "<block type=\"pb_http_call\" data=\"True\" HEADERS=\"0\"><field name=\"METHOD\">GET</field><field name=\"CONNECTION\">NOCON</field><value name=\"ENDPOINT\"><block type=\"text_join\" ITEMS=\"3\"><value name=\"ADD0\"><block type=\"text_2\"><field name=\"TEXT\">https://digidates.de/api/v1/germanpublicholidays?</field></block></value></block></value></block>")]
public class PBHttpCallBlock : Block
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
    /// True makes this a value block that returns the response content, and false makes it a
    /// statement block. It is read once, from the data string in the constructor.
    /// </summary>
    private bool _withReturnValue;

    /// <summary>
    /// Number of header rows. Row i owns input HDRVAL{i} and text field HDRNAME{i}, so indices run
    /// from 0 to _headers-1, and rows are only added or removed at the end. The count is mirrored
    /// into State "HEADERS" after every change.
    /// </summary>
    private uint _headers;

    public PBHttpCallBlock(Workspace workspace, string typeName, string id, string data, string state)
        : base(workspace, typeName, id, data, state)
    {
        // Missing or unparsable data falls back to false, giving a statement block.
        _withReturnValue = DataHelper.SplitData<bool>(data, false);

        if (!uint.TryParse(State.Get("HEADERS"), out _headers))
        {
            _headers = 0;
        }

        // Writing the parsed value back normalizes the state, so a missing or malformed HEADERS
        // entry is stored as "0".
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

        // Connection entries come first and NOCON is appended last. UpdateInputs and GenerateCode
        // both treat the value NOCON as a call to a raw URL.
        var resourceDropdownOptions = new OptionList(ConnectionHelper.GetUrlResourceConnections());
        resourceDropdownOptions.Add(Loc("PBHttpCallBlock_NOCON"), "NOCON");

        var resourceDropdownField = new FieldDropdown(resourceDropdownOptions);

        AppendDummyInput()
            .AppendField(Loc("PBHttpCallBlock_GetContentWith"))
            .AppendField(methodDropdownField, "METHOD")
            .AppendField(Loc("PBHttpCallBlock_RequestToConnection"))
            .AppendField(resourceDropdownField, "CONNECTION");

        // This EPTXT label is a placeholder; UpdateInputs replaces it further down, once the
        // selected connection is known.
        AppendValueInput("ENDPOINT")
            .SetCheck("String")
            .AppendField(Loc("PBHttpCallBlock_ToEndpoint"), "EPTXT");

        // Rebuilds one row per saved header. The rows are appended before the HEADERS dummy input,
        // so the icons stay at the bottom.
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
        // The delete icon stays hidden while there are no rows, so the delete handler is normally
        // reached only when at least one row exists.
        delIcon.Control.Visibility = _headers > 0 ? Visibility.Visible : Visibility.Hidden;

        AppendDummyInput("HEADERS")
            .AppendField(addIcon, "ICOADD")
            .AppendField(delIcon, "ICODEL");

        // Runs after all inputs exist, so the endpoint label and the BODY input match the initial
        // dropdown selection. Passing false keeps construction from raising a change event.
        UpdateInputs(false);

        // The value form exposes a String output, while the statement form gets previous/next
        // connections. These match the two code shapes GenerateCode produces.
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
        // The tooltip is a lambda, so it reflects the method selected at the time it is shown.
        SetToolTip(() => Loc("PBHttpCallBlock_Tooltip", GetFieldValue("METHOD")));

        methodDropdownField.Control.SelectionChanged += OnMethodFieldSelectionChanged;
        resourceDropdownField.Control.SelectionChanged += OnConnectionFieldSelectionChanged;
    }

    /// <summary>
    /// Copies the current method and connection onto the marker block so it shows the same choices.
    /// </summary>
    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        markerBlock.SetFieldValue(GetFieldValue("METHOD"), "METHOD");
        markerBlock.SetFieldValue(GetFieldValue("CONNECTION"), "CONNECTION");
    }

    /// <summary>
    /// Keeps the endpoint label and the BODY input in step with the dropdowns. It is called from
    /// the constructor and from both selection handlers.
    /// </summary>
    private void UpdateInputs(bool raiseEvent)
    {
        // The combo box items are key/value pairs; Value holds either a connection id or NOCON.
        var selectedConnection = (KeyValuePair<string, string>)(GetField("CONNECTION").Control as FlatComboBox)
            ?.SelectedItem;

        var connectionUid = selectedConnection.Value;

        var endpointInput = GetInput("ENDPOINT");

        // The label is removed and added again rather than edited. With NOCON or an empty id it
        // reads as a URL; otherwise it reads as an endpoint on the connection.
        endpointInput.RemoveField("EPTXT");

        if (connectionUid.IsNullOrWhiteSpace() || connectionUid == "NOCON")
        {
            endpointInput.AppendField(Loc("PBHttpCallBlock_ToURL"), "EPTXT");
        }
        else
        {
            endpointInput.AppendField(Loc("PBHttpCallBlock_ToEndpoint"), "EPTXT");
        }

        string method = GetFieldValue<string>("METHOD");

        // GET and DELETE lose the body input. For POST, PUT and PATCH, a BODY input is added after
        // ENDPOINT only if it is absent, so repeated calls never duplicate it.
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
    /// Example, statement form with GET, NOCON and one header named Accept: a local holding
    /// {{name='Accept',value=...}}, a local holding nil, then http.get(endpoint, thoseLocals) on
    /// one line each.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // Fallbacks for unset fields: GET as the method and a call to a raw URL.
        string method = GetFieldValue<string>("METHOD") ?? "GET";
        string connectionUid = GetFieldValue<string>("CONNECTION") ?? "NOCON";
        // An empty ENDPOINT socket becomes the Lua empty string ''.
        string endpoint = Blockx.Lua.ValueToCode(this, "ENDPOINT", Order.High) ?? "''";

        // Specials for GET/POST
        string body = null;
        // Asks the name registry for a local name distinct from other generated names, so several
        // blocks can share a scope.
        string tmpBody = Blockx.Lua.Names.GetDistinctName("body", NameType.Variable);

        // BODY is read only for methods that have one. An empty or missing body ends up as the Lua
        // literal nil.
        if (method != "GET" && method != "DELETE")
        {
            body = Blockx.Lua.ValueToCode(this, "BODY", Order.High);

            if (body.IsNullOrWhiteSpace())
            {
                body = null;
            }
        }

        if (body is null)
        {
            body = "nil";
        }

        // Handle headers
        string tmpHeaders = Blockx.Lua.Names.GetDistinctName("headers", NameType.Variable);
        var localhdrcode = new StringBuilder();
        int nValidHeaders = 0;

        // Builds a Lua table of {name=...,value=...} entries. Rows with a blank name are skipped,
        // and a value with nothing attached becomes ''. Example: rows A='1' and B unplugged give
        // {{name='A',value='1'},{name='B',value=''}}.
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

        // With no rows, or only blank-named rows, the table text is replaced by nil.
        if (nValidHeaders == 0)
        {
            localhdrcode.Clear();
            localhdrcode.Append("nil");
        }

        // Generate Code
        if (_withReturnValue)
        {
            // Value form: the call is written inline, and .content selects the response content.
            // Order.Atomic lets callers embed it without extra parentheses.
            string code = "";

            if (connectionUid != "NOCON")
            {
                code +=
                    $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {body})"; // http:get(geturl, headers, body)
            }
            else
            {
                code += $"http.{method.ToLowerInvariant()}({endpoint}, {localhdrcode}, {body})"; // http:get(geturl, headers, body)
            }

            code += ".content";

            return (code, Order.Atomic);
        }
        else
        {
            // Statement form: headers and body are first bound to the distinct locals, then passed
            // to the call.
            var code =
                $"local {tmpHeaders} = {localhdrcode}\n" +
                $"local {tmpBody} = {body}\n";

            if (connectionUid != "NOCON")
            {
                code +=
                    $"connections.getfromid(\"{connectionUid}\").{method.ToLowerInvariant()}({endpoint}, {tmpHeaders}, {tmpBody})\n";
            }
            else
            {
                code +=
                    $"http.{method.ToLowerInvariant()}({endpoint}, {tmpHeaders}, {tmpBody})\n";
            }

            return code;
        }
    }

    /// <summary>
    /// The Tag marks which icon this is; the click handler attached here depends on the add flag.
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
    /// Hover feedback: opacity 0.5 while the pointer is over the icon, restored to 1.0 on leave.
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
    /// Example: with 2 rows, a click raises the count to 3 and stores "3". It then inserts HDRVAL2
    /// with field HDRNAME2 before the HEADERS row and shows the delete icon.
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

        // Marks the routed click handled so it does not bubble on to the parent elements.
        e.Handled = true;
    }

    /// <summary>
    /// Removes the highest-numbered row. Example: with 3 rows, HDRVAL2 is removed and the count
    /// drops to 2; at 0 the delete icon is hidden again.
    /// </summary>
    private void OnDeletePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Viewbox)
        {
            uint hdr = _headers - 1;
            var input = GetInput("HDRVAL" + hdr);

            if (input is not null)
            {
                // A block plugged into the row is disconnected and bumped away from it before the
                // input is removed.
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
    /// Both dropdown handlers defer to UpdateInputs(true), which also raises the block-changed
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
