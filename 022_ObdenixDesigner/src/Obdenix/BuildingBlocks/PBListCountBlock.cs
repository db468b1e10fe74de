
/*
 * Defines a Number-output block that picks a list, preselecting the first one offered, and emits
 * Lua that reads that list's count.
 */
namespace Obdenix.BuildingBlocks;

[BlockDescription("Returns the number of elements in a list.", "Number", "LIST:Enum", "<block type=\"pb_list_count\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field></block>")]
[TypeName("pb_list_count")]
class PBListCountBlock : ListBlock
{
    public PBListCountBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (bool dataextensions, bool internallister) = DataHelper.SplitData(data, true, true);

        Lists = DataHelper.GetListNames(dataextensions, internallister, true);

        string? selectItem = null;
        // An empty list set marks the block invalid and leaves the dropdown with no preselected
        // item.
        if (Lists == null || Lists.Length == 0)
            SetIsValid(false);
        else
            selectItem = Lists[0];

        AppendDummyInput()
            .AppendField(Loc("_General_CountItemsInList"))
            .AppendFieldDropdown(Lists, selectItem, "LIST");

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, DataHelper.DataTypeNumber);
        SetToolTip(Loc("_General_DetermineTheNumberOfElementsInTheList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = (string)GetFieldValue("LIST");
        // A null or empty selection gives the literal 0 so the enclosing expression stays valid
        // Lua; otherwise the result is, for example, data.Orders.count.
        if (list.IsNullOrEmpty())
            return ("0", Order.Atomic);

        return ("data." + list + ".count", Order.Atomic);
    }
}
