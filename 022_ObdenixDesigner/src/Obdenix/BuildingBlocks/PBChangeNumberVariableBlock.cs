/*
 * Defines a statement block that adds a number to a chosen number variable by emitting a Lua
 * assignment on the data table. The dropdown lists the names from DataHelper, and validation
 * rechecks the chosen name.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Obdenix.BuildingBlocks
{
    [BlockDescription("Changes the variable by the specified value.", "Statement", "VALUE:dynamic; VAR:Enum", "<block type=\"pb_change_number_variable\"><field name=\"VAR\">TimerSeconds</field><value name=\"VALUE\"><block type=\"math_number\"><field name=\"NUM\">-1</field></block></value></block>"), TypeName("pb_change_number_variable", "pb_change_number_variable_2")]
    public class PBChangeNumberVariableBlock : Block
    {
        public PBChangeNumberVariableBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            string[] numberVariableNames = DataHelper.GetNumberVariableNames();
            string text = null;
            FieldDropdown field = null;
            // With no number variables the block is marked invalid and gets an empty dropdown;
            // otherwise the first listed name is the initial selection.
            if (numberVariableNames == null || numberVariableNames.Length == 0)
            {
                SetIsValid(false);
                field = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                text = numberVariableNames[0];
                field = new FieldDropdown(numberVariableNames, text);
            }

            AppendValueInput("VALUE")
                .SetCheck("Number")
                .AppendField(Loc("_General_IncreaseNumberVariable"))
                .AppendField(field, "VAR")
                .AppendField(Loc("_General_By"));

            this.SetColour(Constants.BlocksHueGlobalVariables);
            this.SetPreviousStatement(true);
            this.SetNextStatement(true);
            SetToolTip(Loc("_General_AddANumberToNumberAndReturnTheFinalValue_"));
        }

        /// <summary>
        /// For variable TimerSeconds and no attached value the result is data.TimerSeconds =
        /// data.TimerSeconds + 0. An empty selection produces a Lua comment line instead of an
        /// assignment, so the generated script still runs past this block.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string arg = Blockx.Lua.ValueToCode(this, "VALUE", Order.Exponentiation) ?? "0";
            var varName = (string)GetFieldValue("VAR");
            if (varName.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the variable !!!\n";
            }

            return $"data.{varName} = data.{varName} + {arg}\n";
        }

        /// <summary>
        /// Validity depends on whether the selected name still passes the number variable check, so
        /// a variable removed later makes the block invalid.
        /// </summary>
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsNumberVariableValid((string)GetFieldValue("VAR"));
        }
    }
}
