/*
 * A FlatPathButton with no added behaviour, using the base class's default style and Data unless
 * they are set.
 */
namespace Obdenix.BuildingBlocks
{
    public class QuickAddButton : FlatPathButton
    {
    }
}
