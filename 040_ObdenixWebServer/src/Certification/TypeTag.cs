namespace Obdenix.WebServer.Certification
{
    /// <summary>
    /// Each value is 0x80 plus the X.509 GeneralName choice number, e.g. DnsName = 0x80 + 2 = 130.
    /// </summary>
    public enum TypeTag
    {
        OtherName = 128, // 0x00000080
        Rfc822Name = 129, // 0x00000081
        DnsName = 130, // 0x00000082
        X400Address = 131, // 0x00000083
        DirectoryName = 132, // 0x00000084
        EdiPartyName = 133, // 0x00000085
        UniformResourceLocator = 134, // 0x00000086
        IpAddress = 135, // 0x00000087
        RegisteredId = 136, // 0x00000088
    }
}
