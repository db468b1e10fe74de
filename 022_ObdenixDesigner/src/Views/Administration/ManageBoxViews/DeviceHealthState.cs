/*
 * Lists six device health states, from Loading as the default 0 to None at 5.
 */
namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public enum DeviceHealthState
    {
        Loading,
        Running,
        Info,
        Failed,
        CanNotCheck,
        None
    }
}
