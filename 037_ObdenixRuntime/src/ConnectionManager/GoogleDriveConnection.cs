/*
 * A Google Drive connection that stores an OAuth2 TokenResponse; the constructor assigns nothing,
 * so Token reads null until set.
 */
using Google.Apis.Auth.OAuth2.Responses;

namespace Obdenix.Runtime.ConnectionManager
{
    public class GoogleDriveConnection : Connection
    {
        private TokenResponse _token;
        public TokenResponse Token
        {
            get { return _token; }
            set { SetProperty(value, ref _token, nameof(Token)); }
        }

        public GoogleDriveConnection()
        {
        }
    }
}
