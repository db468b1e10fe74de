/*
 * Describes a box's proxy setup: whether it is on, its address, whether local addresses bypass it,
 * and the bypass list as one string.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxProxyResponse
    {
        public BoxProxyResponse()
        {
        }

        public bool Enabled { get; set; }
        public string Address { get; set; }
        public bool BypassProxyOnLocal { get; set; }
        public string BypassList { get; set; }
    }
}
