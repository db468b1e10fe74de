namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// An edge device's cloud configuration as its "/cloudConnection" endpoint returns it; the
    /// names are those the endpoint's other calls use ("CloudId", "CloudHubUrl").
    /// </summary>
    public class CloudConnectionDescription
    {
        public bool CloudConnectionEnabled { get; set; }

        public string CloudId { get; set; }

        public string CloudHubUrl { get; set; }
    }
}
