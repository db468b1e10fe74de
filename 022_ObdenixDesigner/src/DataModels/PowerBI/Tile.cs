/*
 * Dashboard tile record filled from the tiles response by Dashboard.GetTilesAsync.
 */
namespace Obdenix.Designer.DataModels.PowerBI
{
    public class Tile
    {
        public string? Id { get; set; }

        public string? Title { get; set; }
    }
}
