using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core;

namespace Obdenix.WebServer.LogicControllers;

/// <summary>
/// The web server's own environment: its service certificate and its restart.
/// </summary>
public class EnvironmentController : IDisposable
{
    public EnvironmentController(ControllerModel controllers)
    {
    }

    /// <summary>
    /// Raised when the web server asks to be restarted; Program stops the host and starts it
    /// again.
    /// </summary>
    public event EventHandler RestartRequested;

    /// <summary>
    /// True when the service certificate HOSTNAME.pfx exists and is valid now.
    /// </summary>
    public bool CertificateValid
    {
        get
        {
            var path = Path.Combine(Constants.ServiceCertificateDir, Dns.GetHostName() + ".pfx");
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                using var certificate = X509CertificateLoader.LoadPkcs12FromFile(path, null);
                return certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Restarts the web server after the given delay in seconds, so the answer of the current
    /// request still goes out.
    /// </summary>
    public async Task RestartServiceAsync(int delaySeconds)
    {
        await Task.Delay(TimeSpan.FromSeconds(delaySeconds)).ConfigureAwait(false);
        await Log.Info("The web server restarts.").ConfigureAwait(false);
        RestartRequested?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        RestartRequested = null;
    }
}
