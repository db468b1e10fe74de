/*
 * Defines a String-valued block that formats a chosen time element using a format expression from
 * its FORMAT socket. The block offers a language choice of EN, DE, FR or ES. The TIME dropdown
 * comes from DataHelper.GetTimeElements, and the block is flagged invalid when that list is empty.
 * GenerateCode emits a format call on `data.<element>` and adds the language argument only for
 * non-EN choices.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_time_get_datetime_format")]
    [BlockDescription(
        "Get datetime in the given format.",
        ReturnInfo = "String",
        Parameters = "FORMAT:String; TIME:Name of the data source of type TimeElementInfo; LANG:Enum",
        Example = "<block type=\"pb_time_get_datetime_format\"><field name=\"TIME\">Time_DateTime</field><field name=\"LANG\">EN</field><value name=\"FORMAT\"><block type=\"text\"><field name=\"TEXT\">yyyyMMddHHmmss</field></block></value></block>")]
    public class PBTimeGetDateTimeFormatBlock : Block
    {
        public PBTimeGetDateTimeFormatBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            string[] timeElements = DataHelper.GetTimeElements();
            if (timeElements == null || timeElements.Length == 0)
            {
                SetIsValid(false);
            }

            var input=AppendValueInput("FORMAT")
                .SetCheck("String")
                .AppendField(Loc("_General_From"))
                .AppendFieldDropdown(timeElements, "TIME")
                .AppendField(Loc("_General_GetDatetimeWithFormat"));
            // Each language option uses the same code as both its label and its stored value.
            OptionList optionsLang = new OptionList();
            optionsLang.Add("EN", "EN");
            optionsLang.Add("DE", "DE");
            optionsLang.Add("FR", "FR");
            optionsLang.Add("ES", "ES");
            input.AppendFieldDropdown(optionsLang, "LANG");
            SetColour(Constants.BlocksHueGlobalVariables);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_GetDatetimeInTheGivenFormat_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Variable
            string format = Lua.ValueToCode(this, "FORMAT", Order.None) ?? "'HH:mm:ss dd.MM.yyyy'";
            // When the FORMAT socket is empty, the format falls back to the literal 'HH:mm:ss
            // dd.MM.yyyy'.
            string lang = (string)this.GetFieldValue("LANG");
            string timeElement = (string)this.GetFieldValue("TIME");
            // With no time element selected, the block yields an empty string literal.
            if (timeElement == null)
            {
                return ("''", Order.Atomic);
            }
            // EN omits the language argument. For example, TIME = Time_DateTime, LANG = DE and an
            // empty socket give data.Time_DateTime.format('HH:mm:ss dd.MM.yyyy', 'DE').
            if (lang=="EN")
            {
                return ($"data.{timeElement}.format({format})", Order.Atomic);
            }
            else
            {
                return ($"data.{timeElement}.format({format}, '{lang}')", Order.Atomic);
            }
        }

        protected override bool ValidateCore()
        {
            // Override default validation for warning

            string timeElementName = (string)this.GetFieldValue("TIME");
            // The selected time element name is checked by ValidationHelper, overriding the
            // default validation.
            return ValidationHelper.IsTimeElementValid(timeElementName);
        }
    }
}
