/*
 * Defines a statement block, marked as no longer used, that assigns a value to a named member of a
 * list rather than to a row and emits the Lua assignment. The member name, the VALUE check and the
 * label all come from the block's data string. Only lists whose user data type has a public
 * property with that name are offered.
 */
using System.Reflection;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Not used anymore")]
[TypeName("pb_set_list_property", "pb_set_list_property_2")]
internal class PBSetListPropertyBlock : ListBlock
{
    /// <summary>
    /// The VALUE check from the data string, reused in GenerateCode to choose a default when VALUE
    /// yields no code.
    /// </summary>
    private string _check;

    /// <summary>
    /// The Lua member written after the list name, e.g. list L and member m give "data.L.m = ".
    /// </summary>
    private string _luaMember;

    public PBSetListPropertyBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        {
            // The data string carries five parts in order: label text, Lua member, VALUE check and
            // the two list filter flags.
            var (msg, luaMember, check, onlyValid, onlyNotReadOnly) =
                data.SplitData<string, string, string, bool, bool>();

            Lists = DataHelper.GetListNames(onlyValid, onlyNotReadOnly,
                additionalSelector: e => e.ToListUserData().GetType().GetProperties().Any(p => p.Name.Equals(luaMember, StringComparison.InvariantCultureIgnoreCase)));

            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
            }

            _check = check;
            _luaMember = luaMember;

            AppendValueInput("VALUE")
                .SetCheck(check)
                .AppendField(Loc("_General_InList"))
                .AppendFieldDropdown(Lists, "LIST")
                .AppendField(Loc(""))
                .AppendField(Loc(msg))
                .AppendField(Loc("_General_To"));
        }

        SetColour(Constants.BlocksHueGetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetColumnInTheSpecifiedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic);
        var list = (string)GetFieldValue("LIST");

        if (string.IsNullOrEmpty(list))
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // Defaults apply only for the String, Boolean and Number checks: '' , false and 0
        // respectively.
        if (value == null)
        {
            if (_check == "String")
            {
                value = "''";
            }
            else if (_check == "Boolean")
            {
                value = "false";
            }
            else if (_check == "Number")
            {
                value = "0";
            }
        }

        return $"data.{list}.{_luaMember} = {value}\n";
    }
}
