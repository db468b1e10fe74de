/*
 * Holds a device's name, IP address, device id and JWT key pair together with the id and
 * navigation of a user; both key arrays carry the Encrypted attribute.
 */
#pragma warning disable CS8632
using Obdenix.HUB.Data.Common.Attributes;

namespace Obdenix.HUB.Data.Models
{
    public class BoxTrustRequest
    {
        public int BoxTrustRequestsId { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string DeviceId { get; set; }

        [Encrypted]
        public byte[] JwtPrivateKey { get; set; }

        [Encrypted]
        public byte[] JwtPublicKey { get; set; }

        public int UserId { get; set; }
        public User User { get; set; }
    }
}
