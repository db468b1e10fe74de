namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The OPC UA certificate store folders under "System\OPCUA\CertificateStores" of a package
    /// (the folder is named after the value).
    /// </summary>
    public enum OpcUAStoreNames
    {
        MY,
        Trusted,
        Rejected,
    }
}
