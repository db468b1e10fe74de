/*
 * Defines a Number-valued block that calls `getluadate()` on a chosen time element and emits
 * `data.<element>.getluadate()`. The block is flagged invalid when no time elements exist, and
 * ValidationHelper checks the selection.
 */
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_time_get_lua_date")]
    [BlockDescription(
        "Get date value for further calculations.",
        ReturnInfo = "Number",
        Parameters = "TIME:Name of the data source of type TimeElementInfo",
        Example = "<block type=\"pb_time_get_lua_date\"><field name=\"TIME\">Time</field></block>")]
    public class PBTimeGetLuaDateBlock : Block
    {
        public PBTimeGetLuaDateBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            string[] timeElements = DataHelper.GetTimeElements();
            if (timeElements == null || timeElements.Length == 0)
            {
                SetIsValid(false);
            }

            // This dummy input has no socket; it only carries the labels and the TIME dropdown.
            AppendDummyInput("FORMAT")
                .AppendField(Loc("_General_From"))
                .AppendFieldDropdown(timeElements, "TIME")
                .AppendField(Loc("PBTimeGetLuaDateBlock_GetDate"));
            SetColour(Constants.BlocksHueDate);
            SetOutput(true, "Number");
            SetToolTip(Loc("PBTimeGetLuaDateBlock_GetDateForFurtherCalculations"));
        }

        public override CodeInfo GenerateCode()
        {
            // Variable
            string timeElement = (string)this.GetFieldValue("TIME");
            // A null TIME selection yields an empty string literal.
            if (timeElement == null)
            {
                return ("''", Order.Atomic);
            }
            // For example, TIME = Time gives data.Time.getluadate() with atomic order.
            return ("data." + timeElement + ".getluadate()", Order.Atomic);
        }

        protected override bool ValidateCore()
        {
            // Override default validation for warning

            string timeElementName = (string)this.GetFieldValue("TIME");
            // ValidationHelper decides whether the chosen time element is valid.
            return ValidationHelper.IsTimeElementValid(timeElementName);
        }
    }
}
