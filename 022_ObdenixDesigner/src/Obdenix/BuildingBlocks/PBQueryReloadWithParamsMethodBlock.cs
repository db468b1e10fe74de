/*
 * Builds a statement block that lets the user pick a query with at least one parameter and emits a
 * Lua call that reloads that query with argument values. The constructor keeps only queries whose
 * Parameters list is non-empty, fills the QUERY dropdown from them and calls UpdateInputs to add
 * one value input per String, Number or Boolean parameter, named _p0, _p1 and so on. Picking
 * another query rebuilds those inputs and raises a change event. GenerateCode walks the same
 * parameter list with the same counter, so each argument is read from the input that was made for
 * it.
 */
using System.Linq;
using System.Text;

using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_query_reload_with_params_method")]
[BlockDescription("TBD")]
internal class PBQueryReloadWithParamsMethodBlock : Block
{
    /// <summary>
    /// Queries that have a non-empty Parameters list, keyed by Name. UpdateInputs and GenerateCode
    /// both look up the selected query here. ToDictionary throws if two queries share a name.
    /// </summary>
    private Dictionary<string, QueryListElementInfo> _queries;

    public PBQueryReloadWithParamsMethodBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        _queries = DataHelper.GetDataElementsOfType<QueryListElementInfo>(q => {
            return q.Parameters is not null && q.Parameters.Count > 0;
        }).ToDictionary(q => q.Name);
        var queryNames = _queries?.Keys.ToArray() ?? [];
        string? selectedQuery = null;

        FieldDropdown queryNamesDropdown;

        // With no parameterised queries, the block is marked invalid and the dropdown is empty.
        // selectedQuery stays null, so UpdateInputs adds no parameter inputs.
        if (queryNames.Length == 0)
        {
            SetIsValid(false);
            queryNamesDropdown = new FieldDropdown([]);
        }
        else
        {
            selectedQuery = queryNames[0];
            queryNamesDropdown = new FieldDropdown(queryNames, selectedQuery);
        }

        queryNamesDropdown.Control.SelectionChanged += OnQueryFieldSelectionChanged;

        _ = AppendDummyInput()
            .AppendField(Loc("_General_ReloadWithParamsBlock"))
            .AppendField(queryNamesDropdown, "QUERY");

        // raiseEvent is false because the block is still being built. This only creates the inputs
        // for the first query and fires no change notification.
        UpdateInputs(selectedQuery, false);

        SetColour(Constants.BlocksHueListRelated);

        SetToolTip(Loc("_General_RunTheSelectedFunction_"));
        SetPreviousStatement(true);
        SetNextStatement(true);
    }

    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        // Copies the selected query name onto the marker block.
        markerBlock.SetFieldValue(GetFieldValue("QUERY"), "QUERY");
    }

    protected virtual void UpdateInputs(string? query, bool raiseEvent = true)
    {
        // A null or blank query leaves the existing inputs as they are.
        if (query.IsNotNullOrWhiteSpace())
        {
            // Clears every earlier parameter input before rebuilding. For example, switching from
            // a three-parameter query to a one-parameter query leaves only _p0.
            RemoveInputWhereNameStartsWith("_p");

            if (_queries.TryGetValue(query, out QueryListElementInfo? queryInfo))
            {
                var parameters = queryInfo.Parameters;
                if (parameters is not null && queryInfo.Parameters.Count > 0)
                {
                    var index = 0;
                    foreach (var pInfo in parameters)
                    {
                        // A parameter of any other type gets no input and does not advance index.
                        // Parameters of String, another type and Number therefore get _p0 and _p1.
                        if (pInfo.Type == QueryListElementParameterInfoTypes.String
                            || pInfo.Type == QueryListElementParameterInfoTypes.Number
                            || pInfo.Type == QueryListElementParameterInfoTypes.Boolean)
                        {
                            _ = AppendValueInput($"_p{index++}")
                                .SetCheck([pInfo.Type.ToString()])
                                .AppendField(pInfo.Name);
                        }
                    }

                    // Only a user-driven selection change updates the layout and notifies
                    // listeners.
                    if (raiseEvent)
                    {
                        UpdateAfterContentChange();

                        Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBRunFunctionCustomEventInfo());
                    }
                }
            }
        }
    }

    public override CodeInfo GenerateCode()
    {
        var query = (string)GetFieldValue("QUERY");
        // An empty name, or a name no longer in _queries, falls through to the warning comment at
        // the end.
        if (query.IsNotNullOrEmpty() && _queries.TryGetValue(query, out QueryListElementInfo? queryInfo))
        {
            var parameters = queryInfo.Parameters;
            if (parameters is not null && queryInfo.Parameters.Count > 0)
            {
                var paramCode = new StringBuilder();
                var index = 0;
                foreach (var pInfo in parameters)
                {
                    if (pInfo.Type == QueryListElementParameterInfoTypes.String
                        || pInfo.Type == QueryListElementParameterInfoTypes.Number
                        || pInfo.Type == QueryListElementParameterInfoTypes.Boolean)
                    {
                        // index counts only supported types, matching how the inputs were
                        // numbered.
                        var code = Blockx.Lua.ValueToCode(this, $"_p{index++}", Order.Atomic);
                        // An unconnected input is replaced by a typed default: '' for String, 0
                        // for Number and false for Boolean.
                        if (code is not null)
                        {
                            _ = paramCode.Append(code)
                                .Append(", ");
                        }
                        else
                        {
                            if (pInfo.Type == QueryListElementParameterInfoTypes.String)
                            {
                                _ = paramCode.Append("'', ");
                            }
                            else if (pInfo.Type == QueryListElementParameterInfoTypes.Number)
                            {
                                _ = paramCode.Append("0, ");
                            }
                            else if (pInfo.Type == QueryListElementParameterInfoTypes.Boolean)
                            {
                                _ = paramCode.Append("false, ");
                            }
                        }
                    }
                    else
                    {
                        // Unsupported types still take their position as nil, so later arguments
                        // line up with the query's parameter order.
                        _ = paramCode.Append("nil, ");
                    }
                }

                // Trim removes the final space and TrimEnd removes the last comma. For example,
                // "5, true, " becomes "data.Orders.reloadwithparams(5, true)".
                return $"data.{query}.reloadwithparams({paramCode.ToString().Trim().TrimEnd(',')})" + "\n";
            }
        }

        return "-- !!! The block lacks the queries with parameters !!!\n";
    }

    private void OnQueryFieldSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Reads the newly selected query from the QUERY field rather than from the event
        // arguments.
        var query = (string?)((GetField("QUERY") as FieldDropdown)!).GetValue();
        UpdateInputs(query, true);
    }
}
