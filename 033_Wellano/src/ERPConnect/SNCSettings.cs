using System;

namespace ERPConnect
{
  /// <summary>
  /// Represents SNC settings for R/3 connections.
  /// </summary>
  /// <seealso href="https://www.sap.com/training-certification.html">
  /// The usage of SNC is described in SAP course ADM940.
  /// </seealso>
  public sealed class SNCSettings
  {
    /// <summary>Name of the partner, in case of a trusted sever authentication this is the server name.</summary>
    public string PartnerName { get; set; }

    /// <summary>If set, this name overrides the default client name.</summary>
    public string OwnName { get; set; }

    /// <summary>Filename or path to a security library containing the SNC provider.</summary>
    /// <example><code>
    /// var conn = new R3Connection
    /// {
    ///   SncSettings =
    ///   {
    ///     LibraryPath = @"C:\Program Files\SAP\CommonCryptoLib\sapcrypto.dll"
    ///   }
    /// };
    /// </code></example>
    public string LibraryPath { get; set; }

    /// <summary>Enables or disables SNC for the connection.</summary>
    public bool Enabled { get; set; }

    /// <summary>SNC mechanism to be used to authenticate.</summary>
    public SNCMechanism Mechanism { get; set; }

    public ExternalIdType ExternalIdType { get; set; }

    /// <summary>
    /// Maps the identity type to the two-letter code the RFC layer expects. Unspecified, Email and
    /// Transient all map to "SA".
    /// </summary>
    internal string ExternalIdTypeString
    {
      get
      {
        switch (ExternalIdType)
        {
          case ExternalIdType.Unspecified:
          case ExternalIdType.Email:
          case ExternalIdType.Transient:
            return "SA";
          case ExternalIdType.Kerberos:
            return "KB";
          case ExternalIdType.WindowsName:
            return "NT";
          case ExternalIdType.X509SubjectName:
            return "DN";
          case ExternalIdType.SapUserName:
            return "UN";
          default:
            // Throws for any enum value not listed above, including values cast from plain
            // integers.
            throw new InvalidOperationException(
              $"Cannot convert External ID Type {ExternalIdType}");
        }
      }
    }

    /// <summary>
    /// Data used to identify the user, the type of which is specified in
    /// <see cref="ExternalIdType"/>.
    /// </summary>
    public string ExternalIdData { get; set; }

    /// <summary>
    /// When SNC is disabled this is always empty. An explicit LibraryPath wins. Otherwise a default
    /// library is picked by mechanism and by the process pointer size: 8 means a 64-bit process.
    /// </summary>
    internal string EffectiveLibraryPath
    {
      get
      {
        if (!Enabled) { return string.Empty; }

        if (!string.IsNullOrEmpty(LibraryPath)) { return LibraryPath; }

        if (SNCMechanism.Kerberos5 == Mechanism)
        {
          return IntPtr.Size == 8 ? "GX64KRB5.DLL" : "GSSKRB5.DLL";
        }

        // NTLM 1.2
        return IntPtr.Size == 8 ? "GX64NTLM.DLL" : "GSSNTLM.DLL";
      }
    }

    /// <summary>
    /// For usage with certificate bound access tokens. Use to run the SNC
    /// initialization as an impersonated user with a certificate bound
    /// access token. Setting <see cref="ExternalIdData"/> is not required
    /// when using an impersonated thread principal with a certificate bound
    /// token. If more than one token is present, which should *not* be the
    /// case, the client name will be taken from the first thread security
    /// token.
    /// </summary>
    /// <example><code>
    /// R3Connection conn = new R3Connection();
    /// conn.SncSettings.RunImpersonated =
    ///   action => SecurityContext.Run(
    ///     sspiCredentials.ConnectionToken.ObtainClaimsIdentity(),
    ///     _ => action());
    /// </code></example>
    /// https://github.com/dotnet/wcf/blob/d5b0074bf60fc51de5862530ecaa0d38c8dde5e0/src/System.IdentityModel/tests/unit/MachineScenarios/Scenarios.cs#L113
    public Action<Action> RunImpersonated { get; set; }

    /// <summary>
    /// Protection level for trans RFC, CPIC, and DIAG connections when SNC is
    /// enabled. The default value is <see
    /// cref="SNCQualityOfProtection.Maximum"/>.
    /// </summary>
    /// <seealso href="https://help.sap.com/viewer/c6b09fac405f42b4ae60fb590e618c49/760.02/en-US/49ab2bf79b2842e4e10000000a421937.html">
    /// Quality of Protection Levels
    /// (login/snc_qop)
    /// </seealso>
    public SNCQualityOfProtection QualityOfProtection { get; set; }
      = SNCQualityOfProtection.Maximum;
  }
}
