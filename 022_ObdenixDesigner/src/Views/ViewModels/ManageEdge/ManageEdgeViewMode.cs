/*
 * Lists two edge view modes; DefaultMode is 0, SelectEdgeMode is 1.
 */
namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    internal enum ManageEdgeViewMode
    {
        DefaultMode,
        SelectEdgeMode
    }
}
