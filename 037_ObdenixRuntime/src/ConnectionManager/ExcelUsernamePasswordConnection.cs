/*
 * An Excel connection for sources reached with a username and password. The password is serialized
 * through PasswordJsonConverter. Only the username setter turns null into an empty string, so
 * Username never reads null.
 */
using Obdenix.Runtime.Json;


using Newtonsoft.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public class ExcelUsernamePasswordConnection : ExcelConnection
    {
        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(value ?? string.Empty, ref _username, nameof(Username)); }
        }

        private string _password;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get { return _password; }
            set { SetProperty(value, ref _password, nameof(Password)); }
        }

        /// <summary>
        /// Without an argument the source type is File; CreateFromFileSourceType passes
        /// NetworkShareFileDirect instead.
        /// </summary>
        public ExcelUsernamePasswordConnection() : this(FileSourceType.File)
        {
        }

        public ExcelUsernamePasswordConnection(FileSourceType fileSourceType) : base(fileSourceType)
        {
            Username = string.Empty;
        }
    }
}
