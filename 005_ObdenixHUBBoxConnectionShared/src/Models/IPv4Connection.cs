namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    /// <summary>
    /// IPv4 settings of one network adapter; every address is kept as a string.
    /// </summary>
    public class IPv4Connection
    {
        public string UpdateStatus { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string PhysicalAddress { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string GatewayAddress { get; set; }
        public string PreferredDnsAddress { get; set; }
        public string AlternateDnsAddress { get; set; }
    }
}
