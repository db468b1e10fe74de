/*
 * Supplies a Swashbuckle example body: an array holding one network connection with adapter,
 * address and wireless fields.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostApiConnections : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            // An array rather than one object, so the example shows a list body. The property
            // names are lower camel case exactly as written, and the id keeps its braces.
            return new[]
            {
                  new
                    {
                        id = "{DF337AD3-46CF-4127-B9D8-8DC6BEEEA51D}",
                        networkName = "Bluetooth-Netzwerkverbindung",
                        adapterName = "Bluetooth Device (Personal Area Network)",
                        adapterType = "Ethernet",
                        macAddress = "04-7B-CB-BD-4B-0B",
                        ipv4Address = "169.254.6.235",
                        ipSubnetMask = "255.255.0.0",
                        supports80211 = false,
                        isWireless = false
                    }
            };
        }
    }
}
