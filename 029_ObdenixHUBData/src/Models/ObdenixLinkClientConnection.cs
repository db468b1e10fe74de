using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// A Obdenix Link client (device) that has connected to a running Link instance.
    /// This record gets linked to an instance, so even after the instance ends,
    /// users can see the devices that had been connected to it for a while.
    /// </summary>
    public partial class ObdenixLinkClientConnection
    {
        /// <summary>
        /// A long key is used because a new row is written for every connection.
        /// </summary>
        public long ObdenixLinkClientConnectionId { get; set; }
        public int ObdenixLinkInstanceId { get; set; }
        public int ObdenixLinkDeviceId { get; set; }
        public DateTime ConnectedAt { get; set; }
        /// <summary>
        /// Null while the client is still connected.
        /// </summary>
        public DateTime? DisconnectedAt { get; set; }
        /// <summary>
        /// Number of sessions the client currently holds open on the instance.
        /// </summary>
        public int OpenSessions { get; set; }
        /// <summary>
        /// True when the connection was refused, which the device summary above links to unlicensed
        /// devices.
        /// </summary>
        public bool WasDenied { get; set; }
        
        /// <summary>
        /// If not null, the client authenticated with a user's token.
        /// </summary>
        public int? UserId { get; set; }

        public virtual ObdenixLinkInstance ObdenixLinkInstance { get; set; }
        public virtual ObdenixLinkDevice ObdenixLinkDevice { get; set; }
        public virtual User User { get; set; }
    }
}
