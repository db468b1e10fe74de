namespace ERPConnect
{
  /// <summary>
  /// Represents TLS settings for R/3 connections.
  /// </summary>
  public sealed class TlsSettings
  {
    /// <summary>
    /// Enables TLS for client/server communication.
    /// The default is defined by the corresponding RFC parameter (usually 'off').
    /// </summary>
    /// <seealso href="https://help.sap.com/viewer/c6b09fac405f42b4ae60fb590e618c49/760.02/en-US/2c32e0cf741e1014961685cbc3cece2f.html">
    /// For the client side, you can enable or disable TLS dynamically
    /// (from SAP NetWeaver 6.10 Support Package 12 on) by setting the RFC_TLS=on and
    /// RFC_TLS=off environment variables respectively when stating a transaction.
    /// </seealso>
    public bool? IsEnabled { get; set; }

    /// <summary>
    /// Null leaves the setting to the RFC layer's default, as with IsEnabled.
    /// </summary>
    public bool? TrustAll { get; set; }

    /// <summary>
    /// Contains the path and name of a PSE file containing the user's PSE
    /// and private key.
    /// </summary>
    /// <seealso href="https://help.sap.com/doc/saphelp_nw731/7.31.19/en-US/cc/cd8c8806f211d5a611009027201a24/frameset.htm">
    /// RfcOpenEx via RFC API Functions
    /// </seealso>
    public string ClientPse { get; set; }

    /// <summary>
    /// Enables or disables client certificate logon.
    /// </summary>
    /// <seealso href="https://help.sap.com/doc/saphelp_nw741/7.41/en-us/c4/3a7f1df0974402abe199b96c29ef84/frameset.htm">
    /// RfcOpenEx via RFC API Functions
    /// </seealso>
    public bool? ClientCertificateLogon { get; set; }

    /// <summary>
    /// Name of a user-defined Crypto-library to be used. This field is optional.
    /// </summary>
    /// <seealso href="https://help.sap.com/doc/saphelp_nw741/7.41/en-us/c4/5f8bfdf0974402abc54e4bcdff0739/frameset.htm">
    /// RfcOpenEx via RFC API Functions
    /// </seealso>
    public string CryptoLibrary { get; set; }
  }
}
