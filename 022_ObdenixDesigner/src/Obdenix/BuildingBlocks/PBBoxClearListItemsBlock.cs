/*
 * Builds a statement block that removes all rows from a selected box list and generates
 * data.<list>.clear(). The dropdown offers the names returned by GetPBBoxNamesForList.
 */
using Obdenix.Common;
using ColorConstants = Obdenix.BuildingBlocks.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.ExtensionKit;


namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// This block allows to clear a ObdenixDsListElementInfo.
    /// </summary>
    [BlockDescription("Removes all lines from the selected ObdenixDsListElementInfo.", "Statement", "LIST:Enum", 
        "Only used for type ObdenixDsListElementInfo",
        "<block type=\"pb_box_clear_listitems\"> <field name=\"LIST\">MyPBD</field></block>")]
    [TypeName("pb_box_clear_listitems")]
    public class PBBoxClearListItemsBlock : ListBlock
    {
        public PBBoxClearListItemsBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            //All List Elements
            Lists = DataHelper.GetPBBoxNamesForList();
            // With no lists the block is marked invalid but keeps its dropdown.
            if (Lists == null || Lists.Length == 0)
            {
                SetIsValid(false);
            }

            AppendDummyInput()
                .AppendField(Loc("_General_InList"))
                .AppendFieldDropdown(Lists, "LIST")
                .AppendField(Loc("_General_RemoveAllItems"));

            SetColour(ColorConstants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_RemoveAllItemsFromSelectedList_"));
        }

        #region Code Generation

        /// <summary>
        /// Returns a Lua comment line when no list is selected; otherwise for list MyPBD it returns
        /// data.MyPBD.clear() followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string list = GetFieldValue<string>("LIST");
            if (list == null) return "-- !!! The block lacks the list !!!\n";

            return "data." + list + ".clear()\n";
        }

        #endregion
    }
}
