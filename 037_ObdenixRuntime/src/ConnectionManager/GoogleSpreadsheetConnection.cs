/*
 * A Google Sheets connection that holds a refresh token and a file identifier, with the token
 * serialized through PasswordJsonConverter. Both setters turn null into an empty string, but the
 * constructor assigns neither, so both read null until first set.
 */
using Newtonsoft.Json;

using Obdenix.Runtime.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public class GoogleSpreadsheetConnection : Connection
    {
        private string _refreshToken;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken
        {
            get { return _refreshToken; }
            set { SetProperty(value ?? string.Empty, ref _refreshToken, nameof(RefreshToken)); }
        }

        private string _fileIdentifier;
        public string FileIdentifier
        {
            get { return _fileIdentifier; }
            set { SetProperty(value ?? string.Empty, ref _fileIdentifier, nameof(FileIdentifier)); }
        }

        public GoogleSpreadsheetConnection()
        {

        }
    }
}
