/*
 * Builds a statement block that adds one row to a list and emits Lua code of the form list.add({
 * col=value, ... }). The list comes from whatever block is plugged into VALUE. UpdateColumnList
 * runs whenever the connection or the list definition changes, and rebuilds one numbered input
 * _p0, _p1, ... for each column of that list. GenerateCode later reads the same columns again and
 * pairs each column with the input at the same position. The updateInProgress flag and the
 * connectedList name are the only state the methods share.
 */
using System.Collections.Generic;
using System.Text;
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_add_listitem")]
    [BlockDescription("Not used anymore - use pb_add_listitem_fix instead")]
    public class PBAddListItemBlock : Block, IListChangedListener
    {
        /// <summary>
        /// Re-entrancy guard for UpdateColumnList: while a rebuild is running, any nested call
        /// returns at once instead of rebuilding the inputs a second time.
        /// </summary>
        private bool updateInProgress;
        /// <summary>
        /// Name of the list whose columns the _pN inputs were last built from. It is null when
        /// nothing usable is connected, and GenerateCode checks it before emitting code.
        /// </summary>
        private string connectedList;

        /// <summary>
        /// Only the fixed VALUE input, which accepts List values, is created here. The per-column
        /// inputs are added later by UpdateColumnList once a list is connected.
        /// </summary>
        public PBAddListItemBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck("List")
                .AppendField(Loc("_General_AddItemInList"));

            SetColour(Constants.BlocksHueListRelated);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_AddItemToList_"));
        }


        /// <summary>
        /// Emits one add call whose fields follow the column order returned by
        /// DataHelper.GetListColumns. An empty column array produces list.add({  }).
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string listArg = Lua.ValueToCode(this, "VALUE", Order.Additive);
            // With nothing connected, or no list name resolved yet, a Lua comment is emitted so
            // the generated script still parses.
            if (listArg == null || connectedList == null)
            {
                return "-- !!! connect add item block !!!\n";
            }

            // The columns are fetched again at generation time, so they must come back in the same
            // order as when the _pN inputs were built.
            var columnInfos = DataHelper.GetListColumns(connectedList);

            StringBuilder sb = new StringBuilder();
            sb.Append(listArg).Append(".add({ ");

            // append
            int count = 0;
            foreach (var columnInfo in columnInfos)
            {
                sb.Append(columnInfo.Name).Append("=");

                // Inputs are matched by position only: column 0 reads _p0, column 1 reads _p1, and
                // so on.
                var valueArg = Lua.ValueToCode(this, $"_p{count}", Order.Additive);
                if (valueArg != null)
                {
                    sb.Append(valueArg);
                }
                else
                {
                    // Unconnected inputs get a literal default. Text gives '' (the two quote
                    // appends with nothing between them), Number gives 0, Boolean gives false, and
                    // any other type gives nil.
                    if (columnInfo.DataType == DataElementInfoTypes.Text) sb.Append("'");
                    if (columnInfo.DataType == DataElementInfoTypes.Number) sb.Append("0");
                    else if (columnInfo.DataType == DataElementInfoTypes.Boolean) sb.Append("false");
                    else if (columnInfo.DataType != DataElementInfoTypes.Text) sb.Append("nil");
                    if (columnInfo.DataType == DataElementInfoTypes.Text) sb.Append("'");
                }

                // The separator goes after every column but the last. With 3 columns, count is 0
                // and 1 before the first two checks, so 0<2 and 1<2 add commas, and 2<2 adds none.
                if (count++ < columnInfos.Length - 1) sb.Append(", ");
            }

            // close
            sb.AppendLine(" })");

            return sb.ToString();
        }

        /// <summary>
        /// Copies the current column inputs onto a marker block, using the same _pN naming as this
        /// block.
        /// </summary>
        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            if (connectedList != null)
            {
                // only empty markers - do not touch "real" blocks
                AddColumnInputsForList(markerBlock, connectedList);
            }
        }

        public override void UpdateAfterConnectionChanged()
        {
            UpdateColumnList();
        }

        public virtual void UpdateAfterListChanged()
        {
            UpdateColumnList();
        }


        #region List handling

        /// <summary>
        /// Resolves the connected list name and rebuilds the column inputs only when it differs
        /// from connectedList. An unchanged name leaves existing inputs and their connections
        /// alone.
        /// </summary>
        private void UpdateColumnList()
        {
            if (updateInProgress)
                return;

            try
            {
                updateInProgress = true;

                var newConnectedList = BlockHelper.GetListNameIfAvailable(GetInput("VALUE")?.Connection?.TargetBlock);
                // A null name, when nothing is connected or no list name is available, also counts
                // as a change. In that case the old inputs are removed and none are added.
                if (newConnectedList != connectedList)
                {
                    // changed
                    RemoveColumnInputsForList();
                    // The old inputs are removed before the new ones are appended, so numbering
                    // restarts at _p0. connectedList is updated only after the new inputs exist.
                    AddColumnInputsForList(this, newConnectedList);
                    connectedList = newConnectedList;

                    // Raised only when the list actually changed, so listeners are not notified on
                    // every connection event.
                    Events.RaiseBlockChangedCustomEvent(this, new PBAddListItemCustomEventInfo());
                }
            }
            finally
            {
                // Cleared in finally, so an exception while rebuilding does not leave the block
                // permanently refusing updates.
                updateInProgress = false;
            }
        }

        /// <summary>
        /// Does nothing for a null or empty list name. Otherwise each column becomes input _pN,
        /// whose type check is the column's DataType name and whose label is the column name.
        /// </summary>
        private void AddColumnInputsForList(Block block, string list)
        {
            if (list.IsNotNullOrEmpty())
            {
                var columnInfos = DataHelper.GetListColumns(list);

                int inputIndex = 0;
                foreach (var c in columnInfos)
                {
                    block.AppendValueInput($"_p{inputIndex++}")
                        .SetCheck(c.DataType.ToString())
                        .AppendField(c.Name);
                }
            }
        }

        private void RemoveColumnInputsForList()
        {
            // The dynamic inputs are collected first and removed in a later loop, so Inputs is not
            // modified while it is being enumerated. Any input whose name starts with _p is
            // treated as dynamic.
            var dynInputs = new List<Input>();
            foreach (var i in Inputs)
            {
                if (i.Name?.StartsWith("_p") ?? false)
                {
                    dynInputs.Add(i);
                }
            }

            if (dynInputs.Count > 0)
            {
                foreach (var di in dynInputs)
                {
                    if (di.IsConnected())
                    {
                        var target = di.Connection.TargetConnection;
                        di.Connection.Disconnect();
                        // The detached block is moved away from this input so it does not sit on
                        // top of the block after the input disappears.
                        target.BumpAwayFrom(di.Connection);
                    }
                }

                foreach (var di in dynInputs)
                {
                    // Removal happens only after every dynamic input has been disconnected in the
                    // loop above.
                    RemoveInput(di.Name, true);
                }
            }
        }

        #endregion
    }
}
