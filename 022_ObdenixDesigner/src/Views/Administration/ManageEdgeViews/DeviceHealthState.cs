/*
 * Lists edge device health states; the first six match the box view enum, followed by Warning,
 * ReachableVpn and ReachableLan.
 */
namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public enum DeviceHealthState
    {
        Loading,
        Running,
        Info,
        Failed,
        CanNotCheck,
        None,
        Warning,
        ReachableVpn,
        ReachableLan
    }
}
