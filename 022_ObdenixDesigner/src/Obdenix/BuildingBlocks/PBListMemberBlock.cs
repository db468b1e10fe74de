/*
 * Defines a block that reads one named member of a chosen list and outputs it with a type taken
 * from the data string. The data string supplies a localization key for the block text, the Lua
 * member name, the output type and two list filter flags. Only lists whose user-data object has a
 * property named like the member are offered. The localized text is split on semicolons, and a
 * token of the form #LIST...# becomes the list dropdown.
 */
using System.Reflection;
using Obdenix.Designer.Scripting;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Returns Boolean whether the data source is activated.", "Boolean", "LIST:Enum", "<block type=\"pb_log_text\"> <value name=\"VALUE\"> <block type=\"text_2\"> <field name=\"TEXT\">Datasource MyPBD is enabled? </field> <value name=\"VALUE\"> <block type=\"text_convert\"> <value name=\"VALUE\"> <block type=\"pb_list_member\" data=\"SnippetsCollection_IsList_LIST_enabled~isenabled~Boolean~True~False\"> <field name=\"LIST\">MyPBD</field> </block> </value> </block> </value> </block> </value></block>")]
[TypeName("pb_list_member", "pb_list_member_3")]
class PBListMemberBlock : ListBlock
{
    readonly string _luaMember;
    readonly string _outputType;

    public PBListMemberBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (string message, string luaMember, string outputType, bool showOnlyDataSources, bool showOnlyInternalLists) = DataHelper.SplitData<string, string, string, bool, bool>(data);

        // The property name is matched without regard to case through reflection on each list's
        // ToListUserData object, so a member isenabled matches a property IsEnabled.
        Lists = DataHelper.GetListNames(showOnlyDataSources, showOnlyInternalLists, true, e => e.ToListUserData().GetType().GetProperties().Any(p => p.Name.Equals(luaMember, StringComparison.InvariantCultureIgnoreCase)));

        if (Lists == null || Lists.Length == 0)
            SetIsValid(false);

        _luaMember = luaMember;
        _outputType = outputType;

        var dummyInput = AppendDummyInput();
        // A localized text such as "Is list;#LIST#;enabled" gives a label, the dropdown and
        // another label; empty tokens are dropped.
        foreach (string token in Loc(message).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string text = token.Trim();
            if (text.StartsWith("#LIST") && text.EndsWith("#"))
                dummyInput.AppendFieldDropdown(Lists, "LIST");
            else
                dummyInput.AppendField(text);
        }

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, outputType);
        SetToolTip(Loc("_General_ReadMemberValueForTheList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        if (list.IsNullOrEmpty())
            return (_outputType == DataHelper.DataTypeNumber ? "0" : _outputType == DataHelper.DataTypeBoolean ? "false" : "''", Order.Atomic);

        // For example, list MyPBD and member isenabled give data.MyPBD.isenabled.
        return ("data." + list + "." + _luaMember, Order.Atomic);
    }
}
