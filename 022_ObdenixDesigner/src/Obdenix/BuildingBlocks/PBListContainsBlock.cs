
/*
 * Supplies the contains variant of the shared find-value block. The base builds the list, the
 * column and the growable condition rows, and these overrides set the Lua function, a Boolean
 * output and the labels around the fields.
 */
namespace Obdenix.BuildingBlocks;

[BlockDescription("Checks whether a list contains a specific element. Add further conditions to match on multiple columns.", "Boolean", "LIST:Enum, ITEM:Any", "<block type=\"pb_list_contains\"><field name=\"LIST\">PartsOrdered</field><field name=\"COLUMN\">Name</field><value name=\"VALUE\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"Name~String\" /></value></block>")]
[TypeName("pb_list_contains")]
public class PBListContainsBlock : PBListFindValueGrowableBlockBase
{
    public PBListContainsBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
    {
    }

    /// <summary>
    /// The base GenerateCode uses this name to emit data.&lt;list&gt;.contains({ ... }).
    /// </summary>
    protected override string FunctionName => "contains";
    protected override string OutputType => DataHelper.DataTypeBoolean;
    protected override string LeadingLabel => Loc("_General_DoesList");
    protected override string TrailingLabel => Loc("_General_Contain");
    protected override string ToolTipText => Loc("_General_PBListContainsBlock_ToolTip");
}
