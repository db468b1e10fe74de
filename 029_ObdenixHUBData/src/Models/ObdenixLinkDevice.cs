using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// A ObdenixLink device is a Obdenix device using the ObdenixLink protocol to communicate
    /// with ObdenixLink instances. New devices get a unique random key and can connect even when
    /// not licensed. When the key is shown to the user, it is paired (with a human-readable code for
    /// better readability). Only a licensed user (see settings page) can then redeem the pairing code
    /// to "claim" the device, which then can be connected to their ObdenixLink instances.
    /// Only licensed devices can open new sessions to a ObdenixLink instance; unlicensed devices
    /// are denied (e.g. :3002), but can still access the device manager UI to be licensed.
    /// </summary>
    public partial class ObdenixLinkDevice
    {
        public int ObdenixLinkDeviceId { get; set; }
        /// <summary>
        /// The random per-device key named in the summary. Devices are told apart by this value.
        /// </summary>
        public string DeviceKey { get; set; }
        /// <summary>
        /// The human-readable code a licensed user redeems to claim the device.
        /// </summary>
        public string PairingCode { get; set; }
        public string Name { get; set; }
        public bool IsLicensed { get; set; }
        /// <summary>
        /// Null until the device is licensed.
        /// </summary>
        public DateTime? LicensedAt { get; set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        /// <summary>
        /// LastIpAddress and LastUserAgent are overwritten on each contact, so they hold only the
        /// most recent values.
        /// </summary>
        public string LastIpAddress { get; set; }
        public string LastUserAgent { get; set; }
    }
}
