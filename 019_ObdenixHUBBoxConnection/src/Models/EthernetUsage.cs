/*
 * Byte counters for one network interface; the runtime subtracts consecutive samples to get
 * throughput.
 */
namespace Obdenix.HUB.BoxConnection.Models;

public class EthernetUsage
{
    public string Description { get; set; }
    public long BytesSent { get; set; }
    public long BytesReceived { get; set; }
}
