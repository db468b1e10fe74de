/*
 * Defines two statement blocks that act on named lists and emit Lua text. The method block builds
 * its label from a semicolon-separated localized template, swapping a token of the form #LIST…#
 * for a dropdown of list names, and emits a call of a configured method on the chosen list. The
 * sort block offers a list dropdown, a column dropdown filled from the selected list, and an
 * ascending/descending choice, and refills the column options whenever the list selection changes.
 * Both mark themselves invalid when no list names are available, and both emit a Lua comment
 * instead of a call when no list is chosen.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using static Obdenix.BuildingBlocks.Constants;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_list_method", "pb_list_method_3")]
    [BlockDescription("TBD")]
    internal class PBListMethodBlock : ListBlock
    {
        /// <summary>
        /// Lua method name taken from the second data item and placed after "data.&lt;list&gt;." in
        /// the generated call.
        /// </summary>
        private string _luaMethod;

        public PBListMethodBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Data carries five values: the label template key, the method name and three flags
            // that filter which list names are offered. The sample data
            // "BS_reloadandawait_list_LIST~reloadandawait~True~False~True" in the Modbus
            // description would give method reloadandawait, allowEmpty true, allowVariable false
            // and allowRuntime true.
            var (dataItem1, dataItem2, dataItem3, dataItem4, dataItem5) = DataHelper.SplitData<string, string, bool, bool, bool>(data);
            var text = dataItem1;
            var method = dataItem2;
            bool allowEmpty = dataItem3;
            bool allowVariable = dataItem4;
            bool allowRuntime = dataItem5;

            // Only entries that are ReloadableListElementInfo pass the predicate, so this block
            // offers only reloadable lists.
            Lists = DataHelper.GetListNames(allowEmpty, allowVariable, allowRuntime, t => t is ReloadableListElementInfo);
            if (Lists == null || Lists.Length == 0)
            {
                // The block still builds its fields when invalid; the LIST dropdown then gets a
                // null or empty array.
                SetIsValid(false);
            }

            _luaMethod = method;
            var input = AppendDummyInput();
            // Each non-empty piece becomes either a plain label or the LIST dropdown. For example,
            // a template "Reload;#LIST#;now" yields a label, the dropdown and another label.
            foreach (var s in Loc(text).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var b = s.Trim();
                if (b.StartsWith("#LIST") && b.EndsWith("#"))
                {
                    input.AppendFieldDropdown(Lists, "LIST");
                }
                else
                {
                    input.AppendField(b);
                }
            }

            SetColour(BlocksHueListRelated, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_CallMethodForTheList_"));
        }

        public override CodeInfo GenerateCode()
        {
            var list = (string)GetFieldValue("LIST");
            // An empty or missing list name produces a Lua comment line, so the emitted script
            // stays free of a broken call.
            return list.IsNullOrEmpty() ? "-- !!! The block lacks the list !!!\n" : $"data.{list}.{_luaMethod}()\n";
        }
    }

    [TypeName("pb_list_sort", "pb_list_sort_2")]
    [BlockDescription(
        "Sort list.",
        "Statement",
        "LIST:Enum; COLUMN:Enum; ORDER:Enum(ASC|DESC)",
        "<block type=\"pb_list_sort\" data=\"false~true\"> <field name=\"LIST\">MyList</field> <field name=\"COLUMN\">mystr</field> <field name=\"ORDER\">ASC</field></block>")]
    public class PBListSortBlock : ListBlock
    {
        public PBListSortBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Two flags from data choose which list names are offered. The runtime flag is fixed
            // to true and no filter predicate is applied, unlike the method block.
            var (allowEmpty, allowVariable) = DataHelper.SplitData<bool, bool>(data, true, true);
            Lists = DataHelper.GetListNames(allowEmpty, allowVariable, true, null);
            string selectedValue = null;
            FieldDropdown dropdown = null;
            // An empty dropdown is still created so that the LIST field and its handler exist.
            // selectedValue then stays null, and the column dropdown is filled from
            // GetListColumnNames(null).
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
                dropdown = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                selectedValue = Lists[0];
                dropdown = new FieldDropdown(Lists, selectedValue);
            }

            // Keeps COLUMN in step with LIST; without this the column options would stay those of
            // the initially selected list.
            dropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

            // The initial column options come from the first list, with each column name used as
            // both label and value.
            AppendDummyInput()
                .AppendField(Loc("_General_InList"))
                .AppendField(dropdown, "LIST")
                .AppendField(Loc("_General_Sort"))
                .AppendFieldDropdown(DataHelper.GetListColumnNames(selectedValue).ToDictionary(k => k, k => k), "COLUMN")
                .AppendField(Loc("_General_In"))
                .AppendFieldDropdown(new OptionList { { Loc("PBListSortBlock_Ascending"), "ASC" }, { Loc("PBListSortBlock_Descending"), "DESC" } }, "ORDER")
                .AppendField(Loc("_General_Order"));

            SetColour(BlocksHueListRelated, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_SortTheList_"));
        }

        public override CodeInfo GenerateCode()
        {
            var listName = GetFieldValue("LIST") as string;
            var columnName = GetFieldValue("COLUMN") as string;
            var order = GetFieldValue("ORDER") as string;
            // ORDER is not checked here, so any value other than "ASC", including null, produces
            // sortdesc.
            if (listName.IsNullOrEmpty() || columnName.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the list !!!\n";
            }

            // For example, list MyList, column mystr and ASC give data.MyList.sortasc('mystr').
            return order == "ASC" ?
                        $"data.{listName}.sortasc('{columnName}')\n" :
                        $"data.{listName}.sortdesc('{columnName}')\n";
        }

        /// <summary>
        /// Reads the newly selected list and replaces the COLUMN options with its columns; an empty
        /// selection leaves COLUMN with no options.
        /// </summary>
        private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listName = (GetField("LIST") as FieldDropdown).GetValue() as string;
            var columnNames = listName.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetListColumnNames(listName);
            (GetField("COLUMN") as FieldDropdown).SetOptions(columnNames);
        }
    }
}
