// Stand-in for AudioSwitcher.AudioApi (the device abstractions of the AudioSwitcher library).
// Only the members Obdenix.Runtime calls.
using System.Threading.Tasks;

namespace AudioSwitcher.AudioApi
{
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public interface IDevice
    {
        string FullName { get; }
        DeviceState State { get; }
        bool IsDefaultDevice { get; }
        Task<bool> SetAsDefaultAsync();
    }
}
