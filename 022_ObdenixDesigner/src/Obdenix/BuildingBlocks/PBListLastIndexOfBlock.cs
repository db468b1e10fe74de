
/*
 * Supplies the lastindexof variant of the shared find-value block. It gives a Number output and
 * sets the labels placed around the list and column fields.
 */
namespace Obdenix.BuildingBlocks;

[BlockDescription("Returns the index of the last occurrence of an element in the list. Add further conditions to match on multiple columns.", "Number", "LIST:Enum, ITEM:Any", "<block type=\"pb_list_lastindexof\"><field name=\"LIST\">MyList</field><field name=\"COLUMN\">mystr</field><value name=\"VALUE\"><block type=\"text_2\"><field name=\"TEXT\">myval</field></block></value></block>")]
[TypeName("pb_list_lastindexof")]
public class PBListLastIndexOfBlock : PBListFindValueGrowableBlockBase
{
    public PBListLastIndexOfBlock(Workspace workspace, string typeName, string id, string data, string state) : base(workspace, typeName, id, data, state)
    {
    }

    /// <summary>
    /// The base GenerateCode uses this name to emit data.&lt;list&gt;.lastindexof({ ... }), built
    /// from every filled condition row.
    /// </summary>
    protected override string FunctionName => "lastindexof";
    protected override string OutputType => DataHelper.DataTypeNumber;
    protected override string LeadingLabel => Loc("_General_InList");
    protected override string TrailingLabel => Loc("_General_GetLastIndexOf");
    protected override string ToolTipText => Loc("_General_PBListLastIndexOfBlock_ToolTip");
}
