/*
 * Holds an immutable snapshot of one device's id, key, licensing flag, pairing code and name, all
 * fixed by the primary constructor.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public sealed class WebRuntimeDeviceState(
        int deviceId,
        string deviceKey,
        bool isLicensed,
        string pairingCode,
        string name)
    {
        public int DeviceId { get; } = deviceId;
        public string DeviceKey { get; } = deviceKey;
        public bool IsLicensed { get; } = isLicensed;
        public string PairingCode { get; } = pairingCode;
        public string Name { get; } = name;
    }
}
