/*
 * Builds a statement block that calls a SQL Server stored procedure and maps its output parameters
 * to variables. The constructor restores procedure metadata from the block's METADATA state, drops
 * it when its connection no longer exists, and builds a connection dropdown plus a link dropdown
 * of procedure names. Choosing a procedure rebuilds one value input per input parameter (PARMINP-)
 * and one variable dropdown per output parameter (PARMOUT-). Choosing another connection clears
 * those rows and reloads metadata asynchronously. GenerateCode reads the same rows to emit a Lua
 * parameter table, the connection calls and data.<var> assignments for outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_sql_executestoredprocedure", "pb_sql_executestoredprocedure_2")]
    [BlockDescription("Not used anymore")]
    public class PBSqlExecuteStoredProcedureBlock : ListBlock
    {
        /// <summary>
        /// CreatePathIconField handles only Update; any other value makes it throw
        /// NotSupportedException.
        /// </summary>
        private enum IconType
        {
            Add,
            Delete,
            Update,
        }

        private class ParameterInfo
        {
            public int Index { get; set; }

            public string Name { get; set; }

            public string DataType { get; set; }

            public ParameterInfo(int index, string name, string dataType)
            {
                this.Index = index;
                this.Name = name;
                this.DataType = dataType;
            }
        }

        /// <summary>
        /// Path geometry for the refresh icon that CreatePathIconField passes to FieldPath.
        /// </summary>
        private const string UpdatePathIcon = "M12.14,28.52a1.51,1.51,0,0,0,1.92.84l9.49-3.63a1.5,1.5,0,0,0-1.07-2.8l-6.41,2.45c7-14.79,28.85-12.93,33.16,3a1.5,1.5,0,0,0,2.9-.78c-5-18.42-30.2-20.78-38.61-3.81l-2.23-5.83A1.5,1.5,0,0,0,8.49,19S12.1,28.49,12.14,28.52Z M55.51,44.44,52.09,35.5a1.59,1.59,0,0,0-.45-.61,1.51,1.51,0,0,0-1.49-.25l-8.94,3.42a1.5,1.5,0,0,0,1.07,2.8l5.86-2.24c-7,14.79-28.85,12.93-33.17-3a1.5,1.5,0,0,0-1.83-1.06,1.52,1.52,0,0,0-1.07,1.84c5,18.42,30.21,20.78,38.61,3.8l2,5.29A1.5,1.5,0,0,0,55.51,44.44Z";
        /// <summary>
        /// Value of the "-" entry in output-variable dropdowns; GenerateCode and ValidateCore treat
        /// it as no target variable.
        /// </summary>
        private const string NoneVarDDValue = "~NONE";
        
        /// <summary>
        /// Connection dropdown entries whose values are connection ids; set to null when no SQL
        /// Server connection exists.
        /// </summary>
        private IDictionary<string, string> _connections;
        /// <summary>
        /// Connection id last applied; OnConnectionFieldSelectionChanged compares the dropdown
        /// against it to tell a real change from a repeated selection.
        /// </summary>
        private string _connectionId;
        private string[] _storedProcedureNames;
        /// <summary>
        /// Null means no metadata is loaded; when loaded it is also serialized into the METADATA
        /// state so a rebuilt block can restore it.
        /// </summary>
        private SqlStoredProceduresInfo _metadata;

        public PBSqlExecuteStoredProcedureBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
        {
            // The state string is the JSON written by ReloadMetadataAsync; JSON that fails to
            // deserialize clears the whole state and is logged instead of failing construction.
            var connectionsStr = State.Get("METADATA");
            if (connectionsStr != null)
            {
                try
                {
                    _metadata = JsonConvert.DeserializeObject<SqlStoredProceduresInfo>(connectionsStr);
                    _storedProcedureNames = CreateStoredProcedureNameArray();
                }
                catch (Exception e)
                {
                    ResetState();
                    LogHelper.Error(e);
                }
            }
            
            _connections = ConnectionHelper.GetConnections<SqlServerConnectionInfo>();
            if (_connections == null || _connections.Count == 0)
            {
                SetIsValid(false);
            }
            
            // check validity of last search results
            if (_connections == null || _connections.Count == 0 ||
                (_metadata != null && (_metadata.ConnectionId.IsNullOrWhiteSpace() || !_connections.Any(c => c.Value.Equals(_metadata.ConnectionId)))))
            {
                // Cached metadata is discarded when no connections exist, or when its ConnectionId
                // is blank or matches no dropdown value, e.g. a connection removed after the block
                // was saved.
                ResetState();
            }
            
            // prepare
            FieldDropdown connectionField = null;
            if (_connections == null || _connections.Count == 0)
            {
                // An empty dictionary is normalized to null before it reaches FieldDropdown.
                _connections = null;
                connectionField = new FieldDropdown(this._connections);    
            }
            else
            {
                // Preselects the connection recorded in the metadata when the block is valid and
                // one is recorded; otherwise the first dictionary entry is chosen.
                _connectionId = string.IsNullOrEmpty(_metadata?.ConnectionId) ||  !IsValid 
                    ? _connections.First().Value 
                    : _metadata.ConnectionId;
                connectionField = new FieldDropdown(this._connections, _connectionId);
            }
            // The link dropdown starts with the cached names (null when nothing is loaded) and
            // shows <select> as its placeholder; ValidateStoredProcedure vets each new value.
            var storedProcedureField = new FieldLinkDropdown(
                _storedProcedureNames,
                "<select>", 
                ValidateStoredProcedure);
            storedProcedureField.Control.Foreground = Brushes.Black;
            // Text changes rebuild the parameter rows; clicks load the name list lazily through
            // CreateStoredProcedureOptions.
            storedProcedureField.Control.LinkTextChanged += OnControlLinkTextChanged;
            storedProcedureField.Control.LinkTextClicked += OnControlLinkTextClicked;
            
            // create
            AppendDummyInput()
                .AppendField(Loc("_General_ForConnectionOfList"))
                .AppendField(connectionField, "CONNECTION")
                .AppendField(Loc("_General_Execute"));
            
            AppendDummyInput()
                .AppendField(Loc("_General_StoredProcedure"))
                .AppendField(storedProcedureField, "SP")
                .AppendField(CreatePathIconField(IconType.Update), "UPDATEICON");

            string sp = State.Get("SP");
            // Restores the parameter rows for the saved procedure with raiseEvent false, since the
            // block is only being constructed; nothing is built when metadata or the saved name is
            // missing.
            UpdateStoredProcedureInputs(sp, false);
            
            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_ExecuteASQLStoredProcedure_"));
            
            // events
            connectionField.Control.SelectionChanged += OnConnectionFieldSelectionChanged;
        }
        
        public override CodeInfo GenerateCode()
        {
            // Without metadata the parameter layout is unknown, so only a Lua comment is emitted.
            if (_metadata == null)
            {
                return "-- !!! The block lacks of metadata for the stored procedure !!!\n";
            }

            string connectionId = GetFieldValue("CONNECTION") as string;
            string storedProcedure = GetFieldValue("SP") as string;
            // The <select> placeholder counts as no procedure chosen.
            if (connectionId.IsNullOrEmpty() || storedProcedure.IsNullOrEmpty() || storedProcedure == "<select>")
            {
                return "-- !!! The block lacks the connection or stored procedure !!!\n";
            }
            
            var connVarName = Blockx.Lua.Names.GetDistinctName("con", NameType.Variable);
            var paramVarName = Blockx.Lua.Names.GetDistinctName("params", NameType.Variable);
            // Only the dashed prefix matches value inputs; the PARMINP header and the invalid-type
            // rows, named without the dash, are left out.
            var inputParamInputs = GetInputsWhereNameStartsWith("PARMINP-").ToArray();
            var luaParams = new Dictionary<string, string>();
            var csharpOut = new Dictionary<string, string>();
            
            // The chosen procedure must be a key of StoredProcedureToParametersMap, and each
            // parameter name read below must be present in its collection.
            var parameterMetadataCollection = _metadata.StoredProcedureToParametersMap[storedProcedure];

            foreach (var input in inputParamInputs)
            {
                // Data holds the parameter name set in UpdateStoredProcedureInputs; inputs without
                // it are skipped.
                string paramName = input.Data as string;
                if (paramName == null)
                {
                    continue;
                }
                
                var paramValue = Blockx.Lua.ValueToCode(this, input.Name, Order.None);
                if (paramValue == null)
                {
                    // With nothing plugged in, the first check type picks a Lua literal default,
                    // e.g. a Number input gets 0.
                    var check = input.GetCheck()[0];
                    paramValue = GetDefaultValueAsString(check);
                }

                var parameterMetadata = parameterMetadataCollection[paramName];
                // Output parameters are passed as a table so their value can be read back after
                // the call, e.g. an unconnected Number parameter Total becomes Total={ Value=0,
                // SqlType='...', Length=..., ParamType='InputOutput' }.
                if (parameterMetadata.Output)
                {
                    var inOutDef =
                        "{ " +
                        $"Value={paramValue}, " +
                        $"SqlType='{parameterMetadata.SqlType}', " +
                        $"Length={parameterMetadata.Length}, " +
                        "ParamType='InputOutput'" +
                        " }";
                    luaParams.Add(paramName, inOutDef);
                    
                    var csharpOutVarFieldName = "PARMOUT-VAR-" + paramName;
                    var varName = GetFieldValue(csharpOutVarFieldName) as string;
                    // A mapping is recorded only when a real variable is chosen, not the "-"
                    // entry.
                    if (varName.IsNotNullOrEmpty() && varName != NoneVarDDValue)
                    {
                        csharpOut.Add(paramName, varName);
                    }
                }
                else
                {
                    // Plain inputs become name=value pairs, with nil as the fallback value.
                    luaParams.Add(paramName, paramValue ?? "nil");
                }
            }
            
            // The PARMOUT-RETVAL row exists only when the metadata lists an output parameter of
            // that name with a supported type, since the input section skips RETVAL.
            var retvalInput = GetInput("PARMOUT-RETVAL");
            if (retvalInput != null)
            {
                // When that row exists, the return value is requested with an initial Value of 0
                // and ParamType ReturnValue.
                luaParams.Add("RETVAL", "{ Value=0, ParamType='ReturnValue' }");
                
                var csharpOutVarFieldName = "PARMOUT-VAR-RETVAL";
                var varName = GetFieldValue(csharpOutVarFieldName) as string;
                if (varName.IsNotNullOrEmpty() && varName != NoneVarDDValue)
                {
                    csharpOut.Add("RETVAL", varName);
                }
            }

            // build lua parameter block
            var luaParametersBuilder = new StringBuilder();
            if (luaParams.Count > 0)
            {
                foreach (var keyValuePair in luaParams)
                {
                    // Pairs are joined with the marker ~##!~, later turned into separators, e.g.
                    // A='x' and B=0 give A='x'~##!~B=0~##!~.
                    luaParametersBuilder
                        .Append(keyValuePair.Key)
                        .Append("=")
                        .Append(keyValuePair.Value)
                        .Append("~##!~");
                }
            }
            
            // build C# target block
            var csharpBuilder = new StringBuilder();
            if (csharpOut.Count > 0)
            {
                foreach (var keyValuePair in csharpOut)
                {
                    // Each mapping copies a result back, e.g. Total mapped to variable Sum with a
                    // table named params gives data.Sum = params.Total.Value.
                    csharpBuilder.AppendLine($"data.{keyValuePair.Value} = {paramVarName}.{keyValuePair.Key}.Value");
                }
            }
                            
            // build complete code
            var codeBuilder = new StringBuilder();
            // TrimEnd strips the marker's characters off the end and Replace turns the inner
            // markers into a comma, newline and tab, so the example above becomes local params={
            // with A='x' and B=0 on their own lines, then }.
            codeBuilder.AppendLine(
                $"local {paramVarName}={{\n" +
                $"\t{luaParametersBuilder.ToString().TrimEnd("~##!~".ToCharArray()).Replace("~##!~", ",\n\t")}\n" +
                "}");
            // The connection id is quoted with double quotes here, while the procedure name below
            // uses single quotes.
            codeBuilder.AppendLine($"local {connVarName}=connections.getfromid(\"{connectionId}\")");
            codeBuilder.AppendLine($"{connVarName}.open()");
            codeBuilder.AppendLine($"{connVarName}.executestoredprocedure('{storedProcedure}', {paramVarName})");
            codeBuilder.AppendLine($"{connVarName}.close()");
            // Output assignments come after close(), once the procedure has filled the parameter
            // table.
            if (csharpBuilder.Length > 0)
            {
                codeBuilder.AppendLine(csharpBuilder.ToString());
            }
            
            return codeBuilder.ToString();
        }

        protected override bool ValidateCore()
        {
            // Every output row whose dropdown names a real variable must pass
            // ValidationHelper.IsVariableValid; the first failure fails the block before base
            // validation runs, and the PARMOUT header is skipped by the dashed prefix.
            foreach (var input in GetInputsWhereNameStartsWith("PARMOUT-"))
            {
                string paramName = input.Data as string;
                if (paramName == null)
                {
                    continue;
                }
                
                var csharpOutVarFieldName = "PARMOUT-VAR-" + paramName;
                var varName = GetFieldValue(csharpOutVarFieldName) as string;
                if (varName.IsNotNullOrEmpty() && varName != NoneVarDDValue)
                {
                    bool result = ValidationHelper.IsVariableValid(varName);
                    if (!result)
                    {
                        return false;
                    }
                }
            }
            
            return base.ValidateCore();
        }
        
        /// <summary>
        /// Rebuilds all parameter rows for procedure sp: existing rows are removed, then a header
        /// and one row per input parameter, then an optional header and one row per output
        /// parameter. Nothing changes when metadata is missing or sp is empty.
        /// </summary>
        private void UpdateStoredProcedureInputs(string sp, bool raiseEvent = true)
        {
            if (_metadata != null && sp.IsNotNullOrEmpty())
            {
                RemoveStoredProcedureInputs();
                
                // create new stored procedure inputs
                var metadata = _metadata.StoredProcedureToParametersMap[sp];
                if (metadata.Count > 0)
                {
                    // - add input params
                    AppendDummyInput("PARMINP").AppendField(Loc("_General_WithParameters"));
                    foreach (var paramMetadata in metadata)
                    {
                        // RETVAL, in any casing, is not offered as an input; it can appear only in
                        // the output section.
                        if (paramMetadata.Name.Equals("RETVAL", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        
                        // Types the blocks can carry get a checked value input; others get a dummy
                        // row marked invalid, named without the dash so code generation skips it.
                        if (SqlHelper.IsColumnClrTypeValidInBlocks(paramMetadata.ClrType))
                        {
                            var check = SqlHelper.ConvertColumnClrTypeToCheckTypeInBlocks(paramMetadata.ClrType);
                            var newInput = AppendValueInput("PARMINP-" + paramMetadata.Name);
                            newInput.SetCheck(check);
                            newInput.AppendField(" ·");
                            newInput.AppendField(paramMetadata.Name);

                            // Data carries the raw parameter name that GenerateCode uses as the
                            // Lua key and for the metadata lookup.
                            newInput.Data = paramMetadata.Name;
                        }
                        else
                        {
                            var newDummyInput = AppendDummyInput("PARMINP" + paramMetadata.Name);
                            newDummyInput.AppendField(" ·");
                            newDummyInput.AppendField(paramMetadata.Name);
                            newDummyInput.AppendField(Loc("_General__invalidType_"));
                        }
                    }
                    
                    // - add header for csharp parameter section
                    bool containsOut = metadata.Any(p => p.Output);
                    if (containsOut)
                    {
                        AppendDummyInput("PARMOUT").AppendField(Loc("_General_AndReturnParameters"));
                    }
                    
                    // - add parameter section for csharp interop
                    foreach (var paramMetadata in metadata)
                    {
                        if (!paramMetadata.Output)
                        {
                            continue;
                        }
                        
                        if (SqlHelper.IsColumnClrTypeValidInBlocks(paramMetadata.ClrType))
                        {
                            var check = SqlHelper.ConvertColumnClrTypeToCheckTypeInBlocks(paramMetadata.ClrType);
                            
                            // dropdown for csharp output
                            var varPathDropdownField = new FieldDropdown(GetVariableListOfType(check), NoneVarDDValue);
                            varPathDropdownField.Control.Foreground = Brushes.Black;
                            
                            // input and output entries
                            var newparamInput = AppendDummyInput("PARMOUT-" + paramMetadata.Name);
                            newparamInput.AppendField(" ·");
                            newparamInput.AppendField(paramMetadata.Name);
                            newparamInput.AppendField("→");
                            newparamInput.AppendField(Loc(""));
                            newparamInput.AppendField(varPathDropdownField, "PARMOUT-VAR-" + paramMetadata.Name);
                            
                            newparamInput.Data = paramMetadata.Name;
                        }
                        else
                        {
                            var outputParam = AppendDummyInput("PARMOUT" + paramMetadata.Name);
                            outputParam.AppendField(" ·");
                            outputParam.AppendField(paramMetadata.Name);
                            outputParam.AppendField(Loc("_General__invalidType_"));
                        }
                    }
                }
                
                // The constructor and OnControlLinkTextChanged pass false; the latter raises its
                // own event afterwards.
                if (raiseEvent)
                {
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBSqlExecuteStoredProcedureCustomEventInfo());
                }
            }
            
        }

        /// <summary>
        /// Builds dropdown options: the "-" entry mapping to NoneVarDDValue, followed by variable
        /// names for String, Number or Boolean; any other check type yields only the "-" entry.
        /// </summary>
        private OptionList GetVariableListOfType(string dataType)
        {
            var options = new OptionList();
            options.Add("-", NoneVarDDValue);
            
            string[] variableNames = null;
            if (dataType == "String")
            {
                variableNames = DataHelper.GetStringVariableNames();
            }
            else if (dataType == "Number")
            {
                variableNames = DataHelper.GetNumberVariableNames();
            }
            else if (dataType == "Boolean")
            {
                variableNames = DataHelper.GetBooleanVariableNames();
            }
            
            if (variableNames != null && variableNames.Length > 0)
            {
                foreach (var variableName in variableNames)
                {
                    options.Add(variableName, variableName);
                }
            }

            return options;
        }

        /// <summary>
        /// Maps a check type to a Lua literal used when a parameter input is empty; an unknown type
        /// gives nil.
        /// </summary>
        private string GetDefaultValueAsString(string dataType)
        {
            if (dataType == "String")
            {
                return "''";
            }

            if (dataType == "Number")
            {
                return "0";
            }
            
            // Boolean
            if (dataType == "Boolean")
            {
                return "false";
            }
            
            return "nil";
        }
        
        /// <summary>
        /// Passes the new value through once a connection id is known; before that it returns null.
        /// </summary>
        private object ValidateStoredProcedure(Field field, object newValue)
        {
            if (_connectionId.IsNullOrEmpty())
            {
                return null; // a value needs to be selected
            }
            
            return newValue;
        }
        
        /// <summary>
        /// Clears the whole State store, the saved SP as well as METADATA, and drops cached
        /// metadata and names; _connectionId is left as it is.
        /// </summary>
        private void ResetState()
        {
            this.State.Clear();
            _metadata = null;
            _storedProcedureNames = null;
        }

        /// <summary>
        /// Reads the link text shown in the control rather than the field value, so it sees a pick
        /// before SetFieldValue runs; blank text or &lt;select&gt; in any casing counts as no
        /// selection.
        /// </summary>
        private bool IsStoredProcedureSelected(out string storedProcedure)
        {
            var storedProcedureField = (FieldLinkDropdown)GetField("SP");
            if (storedProcedureField != null)
            {
                string text = storedProcedureField.Control.LinkText;
                if (text.IsNotNullOrWhiteSpace() && !text.Equals("<select>", StringComparison.OrdinalIgnoreCase))
                {
                    storedProcedure = text;
                    return true;
                }
            }
            storedProcedure = null;
            return false;
        }

        /// <summary>
        /// Blocks plugged into parameter inputs are disconnected and bumped away before the rows
        /// go; the PARMINP prefix also covers the header and invalid-type rows, and PARMOUT rows
        /// are dummy inputs without connections.
        /// </summary>
        private void RemoveStoredProcedureInputs()
        {
            var connectedInputs = GetInputsWhereNameStartsWith("PARMINP");
            foreach (var input in connectedInputs)
            {
                if (input.IsConnected())
                {
                    var conB = input.Connection.TargetConnection;
                    input.Connection.Disconnect();
                    conB.BumpAwayFrom(input.Connection);
                }
            }
                        
            RemoveInputWhereNameStartsWith("PARMINP", true, false);
            RemoveInputWhereNameStartsWith("PARMOUT", true, false);
        }

        /// <summary>
        /// Fetches metadata for the selected connection id, matched ignoring case, stamps it with
        /// that id and saves it as JSON in METADATA. Any failure, including no procedure list, ends
        /// in ResetState and a log entry instead of an exception, so callers check _metadata
        /// afterwards. If no connection matches, _metadata keeps its earlier value.
        /// </summary>
        private async Task ReloadMetadataAsync()
        {
            try
            {
                var connectionId = GetFieldValue("CONNECTION") as string;
                if (connectionId != null)
                {
                    // get connection info for connection
                    var conInfos = Designer.Helpers.ConnectionManagerHelper.GetAllOfType(typeof(SqlServerConnectionInfo), null);
                    var conInfo = conInfos.FirstOrDefault(c => c.Id.Equals(connectionId, StringComparison.InvariantCultureIgnoreCase));
                
                    if (conInfo != null)
                    {
                        _metadata = await SqlHelper.GetStoredProcedureMetadataAsync(conInfo, CancellationToken.None);
                        _metadata.ConnectionId = connectionId;
                    }

                    if (_metadata == null || _metadata.StoredProcedures == null)
                    {
                        throw new BlockException("Unable to read stored procedures names.");
                    }
                    
                    var connectionsStr = JsonConvert.SerializeObject(_metadata);
                    State.Set("METADATA", connectionsStr);

                    // Refreshes _storedProcedureNames; the returned array is not needed here.
                    CreateStoredProcedureNameArray();
                }
            }
            catch (Exception e)
            {
                ResetState();
                LogHelper.Error(e);
            }
        }
        
        /// <summary>
        /// Sets _storedProcedureNames from the metadata's procedure names, or to null when nothing
        /// is loaded, and returns that same array.
        /// </summary>
        private string[] CreateStoredProcedureNameArray()
        {
            if (_metadata != null && _metadata.StoredProcedures != null)
            {
                _storedProcedureNames =
                    _metadata
                        .StoredProcedures
                        .Select(t => t.Name)
                        .ToArray() 
                    ?? Array.Empty<string>();
            }
            else
            {
                _storedProcedureNames = null;
            }

            return _storedProcedureNames;
        }

        /// <summary>
        /// Fills the link dropdown, loading metadata first when none is cached. Being async void,
        /// it reports errors only through the dropdown.
        /// </summary>
        private async void CreateStoredProcedureOptions(FieldLinkDropdown linkDropdownField)
        {
            try
            {
                if (_metadata == null)
                {
                    linkDropdownField.SetItemsLoadingState();
                    
                    await ReloadMetadataAsync();
                    
                    if (_metadata == null || _metadata.StoredProcedures == null)
                    {
                        // ReloadMetadataAsync catches its own errors, so a failed load shows up
                        // here as missing metadata and is turned into the exception whose message
                        // the catch below matches.
                        throw new BlockException("Unable to read stored procedures names.");
                    }
                }

                var spList = CreateStoredProcedureNameArray();
                var prevValue = GetFieldValue("SP") as string;
                // Unless the current value is already <select>, a value missing from the new list
                // (compared ignoring case) is reset to the placeholder.
                if (prevValue.IsNullOrEmpty() || prevValue != "<select>")
                {
                    if (spList == null || spList.Length == 0 || !spList.Contains(prevValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SetFieldValue("<select>", "SP");
                    }
                }

                linkDropdownField.Control?.SetItems(spList);
            }
            catch (Exception e)
            {
                // The message must match the text thrown above for the localized "not available"
                // message to appear; other errors get a generic error state and are logged.
                if (e is BlockException && e.Message == "Unable to read stored procedures names.")
                {
                    linkDropdownField.SetItemsError(Loc("_General_theListIsNotAvailable_"));
                }
                else
                {
                    linkDropdownField.SetItemsError();
                    LogHelper.Error(e);
                }
            }
        }
        
        /// <summary>
        /// Builds the clickable icon: geometry, tooltip and click handler come from the switch, and
        /// hover handlers dim it.
        /// </summary>
        private FieldPath CreatePathIconField(IconType iconType)
        {
            string geometry;
            string tooltip;
            MouseButtonEventHandler leftclickEventHandler;
            switch (iconType)
            {
                case IconType.Update:
                    (geometry, tooltip, leftclickEventHandler) = (
                        UpdatePathIcon, 
                        "Update the stored procedure list.",
                        OnUpdatePathIconMouseLeftButtonDown
                    );
                    break;
                
                default:
                    throw new NotSupportedException();
            }

            var field = iconType == IconType.Update 
                ? new FieldPath(geometry, 20, 20, 64, 64) 
                : new FieldPath(geometry, 20, 20);
            field.Control.Cursor = Cursors.Arrow;
            field.Control.ToolTip = tooltip;
            
            field.Control.MouseEnter += OnPathIconMouseEnter;
            field.Control.MouseLeave += OnPathIconMouseLeave;
            field.Control.MouseLeftButtonDown += leftclickEventHandler;

            return field;
        }
        
        /// <summary>
        /// Hover feedback halves the icon's opacity; the sender is cast to Viewbox.
        /// </summary>
        private void OnPathIconMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 0.5;
        }

        private void OnPathIconMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Viewbox).Opacity = 1;
        }
        
        /// <summary>
        /// Refresh click: shows the loading state, spins the icon, reloads metadata, then keeps
        /// spinning 800 ms before stopping. Whether or not the reload worked, the block is re-laid
        /// out and a change event is raised. Nothing happens without a chosen connection.
        /// </summary>
        private async void OnUpdatePathIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GetField("SP") is FieldLinkDropdown linkDropdownField)
            {
                if ((GetFieldValue("CONNECTION") as string).IsNullOrEmpty())
                {
                    return; // no SQL connection available
                }

                if (GetField("UPDATEICON") is FieldPath updatePathIconField)
                {
                    try
                    {
                        linkDropdownField.Control.SetItemsLoadingState();
                        updatePathIconField.StartRotate();
                    
                        await ReloadMetadataAsync();
                        
                        // small wait duration for smooth icon rotation
                        await Task.Delay(800);
                        updatePathIconField.StopRotate();

                        if (_metadata == null || _metadata.StoredProcedures == null)
                        {
                            throw new BlockException("Unable to read stored procedure names.");
                        }
                    
                        linkDropdownField.Control.SetItems(_storedProcedureNames);
                    }
                    catch (Exception ex)
                    {
                        linkDropdownField.Control.SetItemsError();
                        LogHelper.Error(ex);
                    }

                    UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBSqlExecuteStoredProcedureCustomEventInfo());
                }
            }
        }        
        
        /// <summary>
        /// Acts only when the selected id differs from _connectionId. It drops the parameter rows,
        /// sets SP to &lt;select&gt; in field and state, raises a change event, then clears state
        /// and metadata so CreateStoredProcedureOptions reloads names for the new connection.
        /// </summary>
        private void OnConnectionFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string connectionId = GetFieldValue("CONNECTION") as string;
            if (connectionId != _connectionId)
            {
                if (GetField("SP") is FieldLinkDropdown linkDropdownField)
                {
                    _connectionId = connectionId;
                    RemoveStoredProcedureInputs();

                    SetFieldValue("<select>", "SP");
                    State.Set("SP", "<select>");
                    
                    UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBSqlExecuteStoredProcedureCustomEventInfo());
                    
                    ResetState();
                    CreateStoredProcedureOptions(linkDropdownField);    
                }
            }
        }

        /// <summary>
        /// Runs only for a real selection that differs from the SP field. Field, state and rows are
        /// updated with events disabled, then one layout update and one custom change event follow,
        /// so listeners see a single change.
        /// </summary>
        private void OnControlLinkTextChanged(object sender, LinkTextChangedRoutedEventArgs e)
        {
            if (IsStoredProcedureSelected(out string sp) && (string) GetFieldValue("SP") != sp)
            {
                using (Blockx.Events.BeginDisable())
                {
                    SetFieldValue(sp, "SP");
                    State.Set("SP", sp);
                
                    // build inputs to note specific inputs for sp, but don't raise event
                    UpdateStoredProcedureInputs(sp, false);
                }

                UpdateAfterContentChange();
                Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBSqlExecuteStoredProcedureCustomEventInfo());
            }
        }

        /// <summary>
        /// Each click repopulates the list, reusing cached metadata when present.
        /// </summary>
        private void OnControlLinkTextClicked(object sender, LinkTextClickedRoutedEventArgs e)
        {
            if (GetField("SP") is FieldLinkDropdown linkDropdownField)
            {
                CreateStoredProcedureOptions(linkDropdownField);
            }
        }
    }
}
