/*
 * Lists four data ports, from Port1 as 0 through Port4 as 3.
 */
namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public enum DataPort
    {
        Port1,
        Port2,
        Port3,
        Port4
    }
}
