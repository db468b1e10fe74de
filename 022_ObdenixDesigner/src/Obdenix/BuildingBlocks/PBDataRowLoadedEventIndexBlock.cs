
/*
 * Defines a number-valued block with no inputs that yields the index of the currently loaded data
 * row as the Lua expression e.index.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_datarow_loaded_event_index")]
    [BlockDescription("Event parameteres not added yet")]
    public class PBDataRowLoadedEventIndexBlock : Block
    {
        public PBDataRowLoadedEventIndexBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
            AppendDummyInput()
                .AppendField(Loc("PBDataRowLoadedEventIndexBlock_RowIndex"));

            SetColour(Constants.BlocksHueMath);
            SetOutput(true, DataType.Number);
            SetToolTip(Loc("PBDataRowLoadedEventIndexBlock_RowIndexToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Returned with atomic order because it is a plain field access.
            return ("e.index", Order.Atomic);
        }
    }
}
