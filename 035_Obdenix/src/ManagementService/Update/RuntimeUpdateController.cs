using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.Administration;
using Obdenix.ManagementService.Core;
using Obdenix.ManagementService.ExitPoints;
using Obdenix.ManagementService.Helpers;


namespace Obdenix.ManagementService.Update;

/// <summary>
/// Installs updates of the display program and manages the lock file that tells a restart is
/// pending after an install.
/// </summary>
public sealed class RuntimeUpdateController
{
    #region fields

    private readonly ControllerModel _controllers;

    #endregion

    #region constructor

    public RuntimeUpdateController(ControllerModel controllers)
    {
        _controllers = controllers;
    }

    #endregion

    #region methods


        /// <summary>
    /// Executes the runtime istallation after certificate validation.
    /// </summary>
    /// <param name="version">New runtime version number.</param>
    /// <param name="dateTime">Date and time of update creation.</param>
    /// <param name="hash">Signed hash of the update installer.</param>
    /// <param name="signature">Registered user signature of this hash.</param>
    /// <param name="validationCertBytes">Certificate of another software module validating the given signature. Must be valid for code signing.</param>
    /// <param name="certificateUpdateXml">Certificate update xml file.</param>
    public async Task ExecuteRuntimeInstallationAsync(string version, string dateTime, string hash, 
        string signature, byte[] validationCertBytes, XElement certificateUpdateXml, NamedPipeClient pipeClient)
    {
        #region Check

        if (string.IsNullOrWhiteSpace(version))
        {
            throw new ParameterMissingException(nameof(version));
        }

        if (string.IsNullOrWhiteSpace(dateTime))
        {
            throw new ParameterMissingException("date");
        }

        if (string.IsNullOrWhiteSpace(hash))
        {
            throw new ParameterMissingException(nameof(hash));
        }

        if (string.IsNullOrWhiteSpace(signature))
        {
            throw new ParameterMissingException(nameof(signature));
        }

        if (validationCertBytes == null)
        {
            throw new ParameterMissingException("update validation certificate");
        }

        #endregion Check

        var updatePath = ConfigHelper.GetConfigValue("InstallPath");

        await Log.Verbose($"Update Path: {updatePath}");

        // Certificates are revoked and installed before the installer is checked, so the
        // validation below already uses the updated stores.
        await UpdateCertificatesAsync(certificateUpdateXml).ConfigureAwait(false);
        await Log.Verbose("Certificates updated.");
            
        string xmlData = FormToXml(version, dateTime, hash, signature);
            
        // The signature covers the Installer element that FormToXml rebuilt from the plain values,
        // not a document that was received.
        using var validationCertificate = new X509Certificate2(validationCertBytes);
        // The installer stays open with read-only sharing until it has been started, so it cannot
        // be written, renamed or deleted between the check and the launch.
        using var installerLock = new FileStream(@"C:\temp\ObdenixRuntimeSetup.exe", FileMode.Open,
            FileAccess.Read, FileShare.Read);
        if (!IsValidUpdateFile(@"C:\temp\ObdenixRuntimeSetup.exe", xmlData, Conversion.StringToByteArray(hash),
                    validationCertificate, out var validationError))
        {
            throw new UpdateException("The update files could not be validated: " + validationError);
        }

            // The lock file holds the install path and tells CheckRuntimeStatus that a restart is
            // still pending.
            await File.WriteAllTextAsync(
            @"C:\temp\runtime.lock",
            updatePath
        );

        //Restart service required to prevent npipe connection error caused by new certificates
        var pipeServerRequest = new PipeServerRequest() { MessageType = "StartRuntimeRestartTool" };
        await pipeClient.Request(pipeServerRequest).ConfigureAwait(false);
            
        await UpdateExitPoint.BeforeInstallingUpdateExitPointAsync(new Common.Core.Versioning.ProductVersion(version)).ConfigureAwait(false);

        await Log.Verbose("Starting update process.");
        bool processStarted = ProcessHelper.StartProcess(@"C:\temp\ObdenixRuntimeSetup.exe", StringConstants.InstallerArgs, true);

        if (!processStarted)
        {
            throw new UpdateException(@"Process C:\temp\ObdenixRuntimeSetup.exe could not be started.");
        }
    }

        /// <summary>
    /// Revokes and installs the certificates listed in the certificate update xml after validating its signature.
    /// </summary>
    /// <param name="certificateUpdateXml">Certificate update xml file.</param>
    public async Task UpdateCertificatesAsync(XElement certificateUpdateXml)
    {
        if (certificateUpdateXml == null)
        {
            throw new ParameterMissingException("certificate update file");
        }
            
        // Missing CertificateLists, Signature or SigningCertificate elements end in a
        // NullReferenceException, not a ParameterMissingException.
        XNamespace ns = certificateUpdateXml.GetDefaultNamespace();

        var certificateListsXml = certificateUpdateXml.Element(ns + "CertificateLists");
        var signature =
            ConvertHelper.StringToByteArray(
                certificateUpdateXml.Element(ns + "Signature")!
                    .Value);
        var signingCertificateBytes =
            ConvertHelper.StringToByteArray(
                certificateUpdateXml.Element(ns + "SigningCertificate")!
                    .Value);

        #region Validation

        // The lists are checked with a certificate that must already pass code-signing validation,
        // so a certificate from this file cannot vouch for itself.
        bool validationSuccessful =
                ValidateCertificateLists(certificateListsXml, signature, signingCertificateBytes,
                    out string validationError);

        if (!validationSuccessful)
        {
            throw new UpdateException($"Certificate update file invalid. {validationError}");
        }

        #endregion Validation

        // Revocations run before installs, so a certificate that appears in both lists ends up
        // installed.
        var revocationListCerts = certificateListsXml.Element(ns + "RevocationList");
        var newCertificateListCerts = certificateListsXml.Element(ns + "NewCertificateList");
            

        if (revocationListCerts.HasElements)
        {
            foreach (var cert in revocationListCerts.Elements())
            {
                using var certificate = new X509Certificate2(ConvertHelper.StringToByteArray(cert.Value));
                X509Certificate2Helper.RevokeCertificate(certificate);
            }
        }

        if (newCertificateListCerts.HasElements)
        {
            foreach (var cert in newCertificateListCerts.Elements())
            {
                using var certificate = new X509Certificate2(ConvertHelper.StringToByteArray(cert.Value));
                // StoreName is the numeric value of the enum; text that is not a number throws
                // FormatException.
                var storeName = (StoreName)int.Parse(cert.Attribute(ns + "StoreName")!.Value);
                X509Certificate2Helper.InstallCertificate(certificate, storeName);
            }
        }
    }

    /// <summary>
    /// Builds the signed update data xml from the given values.
    /// </summary>
    /// <param name="version">New runtime version number.</param>
    /// <param name="dateTime">Date and time of update creation.</param>
    /// <param name="hash">Hash of the update installer.</param>
    /// <param name="signature">Signature of the installer data.</param>
    /// <returns>The update data xml.</returns>
    private string FormToXml(string version, string dateTime, string hash, string signature)
    {
        var updateData = new XElement("UpdateData",
            new XElement("Installer",
                new XElement("Version", version),
                new XElement("Date", dateTime.Replace(' ', '+')),
                new XElement("Hash", hash)));

        if (updateData.Element("Installer") == null)
        {
            throw new XmlException("Update signature XML format invalid.");
        }

        updateData.Add(new XElement("Signature", signature));
        return updateData.ToString();
    }

        /// <summary>
    /// The given data is checked with the signature.
    /// </summary>
    /// <param name="installerPath">Path to the update installer.</param>
    /// <param name="xmlData">Xml data signed.</param>
    /// <param name="refHash">Reference hash.</param>
    /// <param name="validationCertificate">Validation certificate for the signature.</param>
    /// <param name="errorMessage">Error message. Empty if signature is valid.</param>
    /// <returns>True if the signature is valid. Otherwise false</returns>
    private bool IsValidUpdateFile(string installerPath, String xmlData, byte[] refHash,
        X509Certificate2 validationCertificate, out string errorMessage)
    {
        try
        {
            Log.Verbose("Updating: Try validate code signing certificate.");

            #region certificate validation
            if (validationCertificate == null)
            {
                errorMessage = @"Updating impossible. Code signing certificate not provided.";
                return false;
            }
                
            if (!X509Certificate2Helper.ValidateUpdateCertificate(
                    validationCertificate, X509ValidationReasons.CodeSigning, out var validationMessage))
            {
                errorMessage = $"Updating impossible. Code signing certificate invalid.\r\n{validationMessage}";
                return false;
            }
                
            Log.Verbose("Updating: code signing certificate valid.");
            #endregion certificate validation

            var hash = Crypto.GetSha512(installerPath);
            // Only as many bytes as refHash holds are compared, and an empty refHash always
            // matches; a longer refHash throws and is reported as an invalid signature.
            if (refHash.Where((t, i) => hash[i] != t).Any())
            {
                errorMessage = "Updating: Hashes did not match";
                return false;
            }

            var data = XElement.Parse(xmlData);
            var ns = data.GetDefaultNamespace();

            // CheckSignature is taken to throw on a mismatch; the catch below turns that into
            // false.
            Crypto.CheckSignature(Encoding.UTF8.GetBytes(data.Element(ns + "Installer")!.ToString()),
                Conversion.StringToByteArray(data.Element(ns + "Signature")!.Value), validationCertificate.PublicKey.Key.ToXmlString(false));
                
            Log.Verbose("Updating: signature valid.");

            errorMessage = string.Empty;
            return true;
        }
        catch
        {
            errorMessage = "Updating: signature invalid.";
        }

        return false;
    }

        /// <summary>Validates the certificate lists xml document against the signature using
    /// an approved signing certificate previously installed on the client</summary>
    /// <param name="certificateLists">Certificate lists xml.</param>
    /// <param name="signature">Signature of the certificate lists.</param>
    /// <param name="validationCertificateBytes">The validation certificate. Must be approved at the time of validation.</param>
    /// <param name="errorMessage">Returns the reason of the update file validation error.</param>
    /// <returns>True if the certificate lists are valid. Otherwise false.</returns>
    private bool ValidateCertificateLists(XElement certificateLists, byte[] signature, 
        byte[] validationCertificateBytes, out string errorMessage)
    {
        using var certificate = new X509Certificate2(validationCertificateBytes);
        bool validSignCertificate =
            X509Certificate2Helper.ValidateUpdateCertificate(certificate,
                X509ValidationReasons.CodeSigning,
                out string validationMessage);

            if (!validSignCertificate)
        {
            errorMessage = validationMessage;
            return false;
        }
            
        // The signature is checked against the serialized text of the element, so any change in
        // whitespace or attribute order makes it fail.
        byte[] data = Encoding.UTF8.GetBytes(certificateLists.ToString());

        try
        {
            Crypto.CheckSignature(data, signature, certificate.PublicKey.Key.ToXmlString(false));
        }
        catch
        {
            errorMessage = "Signature check failed.";
            return false;
        }

        errorMessage = string.Empty;
        return true;
    }

    #endregion
        /// <summary>
        /// Does nothing unless an update left the lock file. While the restart tool runs, the lock
        /// is renamed to startrt.lock and handed over to it; otherwise the lock is removed and the
        /// device restarts. Errors are ignored.
        /// </summary>
        public async Task CheckRuntimeStatus(bool startIfNotRunning, DeviceController devCont)
        {
            if (!LockFileExists())
                return;
            var runtimeRunning = Process.GetProcessesByName("Obdenix.Runtime.Wpf").Length > 0;
            if (!runtimeRunning && startIfNotRunning)
            {
                try
                {
                    if (Process.GetProcessesByName("RestartRuntime.exe".Replace(".exe", string.Empty)).Length > 0)
                    {
                        File.Move(@"C:\temp\runtime.lock", @"C:\temp\startrt.lock");
                    }
                    else
                    {
                        File.Delete(@"C:\temp\runtime.lock");
                        await devCont.RestartAsync();
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        public bool LockFileExists()
        {
            return File.Exists(@"C:\temp\runtime.lock");
        }
}
