/*
 * Pairs a time server name with a bool State flag.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxTimeserverResponse
    {
        public string Timeserver { get; set; }
        public bool State { get; set; }
    }
}
