/*
 * Lists three certificate origins: All, ObdenixHub and Visualization. All is the default value,
 * zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Common.Logging;


namespace Obdenix.ManagementService.CertificateManagement
{
    public enum CertificateOrigin
    {
        All,
        ObdenixHub,
        Visualization
    }
}
