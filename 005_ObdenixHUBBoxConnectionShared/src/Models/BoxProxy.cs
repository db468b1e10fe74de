/*
 * Proxy settings: address, whether to bypass local hosts, and a list of hosts to bypass.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxProxy
    {
        public string Address { get; set; }
        public bool BypassProxyOnLocal { get; set; }
        public string[] BypassList { get; set; }
    }
}
