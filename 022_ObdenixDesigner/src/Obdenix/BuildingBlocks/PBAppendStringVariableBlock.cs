/*
 * Defines a statement block that appends text to a string variable picked from a dropdown, and
 * emits the Lua assignment that does the appending. The constructor fills the dropdown from
 * DataHelper's string variable names. GenerateCode turns the VAR field and TEXT input into code.
 * ValidateCore later rechecks that the chosen variable is still a valid string variable.
 */
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_append_string_variable", "pb_append_string_variable_2")]
    [BlockDescription("Append a string to variable.", "Statement", "TEXT:String",
        "<block type=\"pb_append_string_variable\"><field name=\"VAR\">StateStr</field>" +
            "<value name=\"TEXT\"><block type=\"text_2\">" +
            "<field name=\"TEXT\">Hello</field></block></value></block>")]
    public class PBAppendStringVariableBlock : Block
    {
        public PBAppendStringVariableBlock(Workspace workspace, string typeName, string id) :
            base(workspace, typeName, id)
        {
            string[] variableNames = DataHelper.GetStringVariableNames();
            string selectedValue = null;
            FieldDropdown dropDown = null;
            // When no string variables exist, the block is marked invalid at once and gets an
            // empty dropdown, so VAR starts with no selection.
            if (variableNames == null || variableNames.Length == 0)
            {
                SetIsValid(false);
                dropDown = new FieldDropdown(new string[0]);
            }
            else
            {
                // The first variable name becomes the default selection.
                selectedValue = variableNames[0];
                dropDown = new FieldDropdown(variableNames, selectedValue);
            }
            AppendValueInput("TEXT").SetCheck(DataType.String).AppendField(Loc("_General_To2")).AppendField(dropDown, "VAR")
                .AppendField(Loc("_General_AppendText"));

            SetColour(Constants.BlocksHueGlobalVariables);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_AppendSomeTextToVariable_"));
        }

        public override CodeInfo GenerateCode()
        {
            var name = (string)GetFieldValue("VAR");
            if (name.IsNullOrEmpty())
            {
                // An empty VAR yields a Lua comment line instead of an assignment, so the
                // generated script still runs.
                return "-- !!! The block lacks the variable !!!\n";
            }
            else
            {
                name = Lua.Names.GetName((string)GetFieldValue("VAR"), NameType.Variable);
            }

            // An unconnected TEXT input falls back to the Lua empty string, giving for example
            // data.x = data.x .. ''.
            string text = Lua.ValueToCode(this, "TEXT", Order.Concatenation) ?? "''";
            return $"data.{name} = data.{name} .. {text}\n";
        }

        protected override bool ValidateCore()
        {
            return ValidationHelper.IsStringVariableValid((string)GetFieldValue("VAR"));
        }
    }
}
