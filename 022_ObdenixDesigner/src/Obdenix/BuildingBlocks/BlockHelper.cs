namespace Obdenix.BuildingBlocks
{
    internal static class BlockHelper
    {
        /// <summary>
        /// The list a connected block names, e.g. the LIST field of a get-list block. Null when no
        /// block is connected or the block names no list.
        /// </summary>
        public static string GetListNameIfAvailable(Block block)
        {
            return (block as ISupportsListName)?.GetSelectedListName();
        }
    }
}
