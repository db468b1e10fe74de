/*
 * Health states for a device check; Loading is zero and so the default.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public enum EDeviceHealthState
    {
        Loading,
        Running,
        Info,
        Failed,
        CanNotCheck
    }
}
