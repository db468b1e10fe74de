/*
 * A URL resource connection that holds a host, the authentication and a flag for untrusted server
 * certificates. The Authentication and AcceptUntrustedCertificates setters both push the flag into
 * a WebAuthTokenRequest authentication, so the flag stays in step whichever is assigned last.
 * ApplyCertificatePolicy applies the same flag to an HttpClientHandler.
 */
using Newtonsoft.Json;
using Obdenix.Runtime.Json;
using System.Net.Http;

namespace Obdenix.Runtime.ConnectionManager
{
    public class UrlResourceConnection : Connection
    {
        private WebAuth _authentication;
        private string _host;
        private bool _acceptUntrustedCertificates;

        public WebAuth Authentication
        {
            get
            {
                return _authentication;
            }
            set
            {
                SetProperty(value, ref _authentication, nameof(Authentication));
                // Runs after the value is stored, so a newly assigned token request receives the
                // current flag. For example, with AcceptUntrustedCertificates true, a new
                // WebAuthTokenRequest gets true here.
                PassCertificatePolicyToAuthentication();
            }
        }
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                SetProperty(value, ref _host, nameof(Host));
            }
        }
        public bool AcceptUntrustedCertificates {
            get {
                return _acceptUntrustedCertificates;
            }
            set {
                SetProperty(value, ref _acceptUntrustedCertificates, nameof(AcceptUntrustedCertificates));
                PassCertificatePolicyToAuthentication();
            }
        }

        public void ApplyCertificatePolicy(HttpClientHandler handler)
        {
            TokenRequestHelper.ApplyCertificatePolicy(handler, AcceptUntrustedCertificates);
        }

        private void PassCertificatePolicyToAuthentication()
        {
            // Other authentication types are left unchanged.
            if (_authentication is WebAuthTokenRequest tokenRequest)
            {
                tokenRequest.AcceptUntrustedCertificates = _acceptUntrustedCertificates;
            }
        }
    }
}
