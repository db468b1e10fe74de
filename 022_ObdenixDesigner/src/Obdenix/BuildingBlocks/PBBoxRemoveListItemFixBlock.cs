/*
 * Builds a statement block that removes the row at a given index from a selected box list and
 * generates data.<list>.removeentry(<index>). The Number-checked VALUE input carries the list
 * dropdown, which offers the names from GetPBBoxNamesForList.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [BlockDescription("Removes the specified line from the ObdenixDsListElementInfo.", "Statement", "VALUE:dynamic; LIST:Enum",
         "Only used for type ObdenixDsListElementInfo",
         "<block type=\"pb_box_remove_listitem_fix\"> <field name=\"LIST\">MyPBD</field> <value name=\"VALUE\"> <block type=\"math_number\"> <field name=\"NUM\">2</field> </block> </value></block>")]
    [TypeName("pb_box_remove_listitem_fix", "pb_box_remove_listitem_fix_2")]
    public class PBBoxRemoveListItemFixBlock : ListBlock
    {
        public PBBoxRemoveListItemFixBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            //All List Elements
            Lists = DataHelper.GetPBBoxNamesForList();
            // With no lists the block is marked invalid but is still built.
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
            }

            AppendValueInput("VALUE")
                .SetCheck("Number")
                .AppendField(Loc("_General_InList"))
                .AppendFieldDropdown(Lists, "LIST")
                .AppendField(Loc("_General_RemoveItemAtIndex"));

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_RemoveItemFromSelectedListAtGivenIndex_"));
        }

        #region Code Generation

        /// <summary>
        /// Returns a Lua comment line when no list is selected. When no index is connected, the
        /// index is 0, so list MyPBD gives data.MyPBD.removeentry(0) followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {

            string list = GetFieldValue<string>("LIST");
            if (list == null) return "-- !!! The block lacks the list !!!\n";

            string deposit = Lua.ValueToCode(this, "VALUE", Order.None) ?? "0";

            return $"data.{list}.removeentry({deposit})\n";
        }
        #endregion
    }
}
