/*
 * Lists two box view modes; DefaultMode is 0, SelectBoxesMode is 1.
 */
namespace Obdenix.Designer.ViewModels.ManageBox
{
    internal enum ManageBoxViewMode
    {
        DefaultMode,
        SelectBoxesMode
    }
}
