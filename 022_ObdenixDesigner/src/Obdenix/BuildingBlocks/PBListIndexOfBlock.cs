
/*
 * Supplies the indexof variant of the shared find-value block. It gives a Number output and sets
 * the labels placed around the list and column fields.
 */
namespace Obdenix.BuildingBlocks;

[BlockDescription("Returns the index of the first occurrence of an element in the list. Add further conditions to match on multiple columns.", "Number", "LIST:Enum, ITEM:Any", "<block type=\"pb_list_indexof\"><field name=\"LIST\">Orders</field><field name=\"COLUMN\">Ordernumber</field><value name=\"VALUE\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"OrderNumber~String\" /></value></block>")]
[TypeName("pb_list_indexof")]
public class PBListIndexOfBlock : PBListFindValueGrowableBlockBase
{
    public PBListIndexOfBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
    {
    }

    /// <summary>
    /// The base GenerateCode uses this name to emit data.&lt;list&gt;.indexof({ ... }), built from
    /// every filled condition row.
    /// </summary>
    protected override string FunctionName   => "indexof";
    protected override string OutputType     => DataHelper.DataTypeNumber;
    protected override string LeadingLabel   => Loc("_General_InList");
    protected override string TrailingLabel  => Loc("_General_GetIndexOf");
    protected override string ToolTipText    => Loc("_General_PBListIndexOfBlock_ToolTip");
}
