/*
 * A plain settings object for a mail account that opens no connection itself. The constructor
 * fills every field, so a new account starts with usable defaults.
 */
using Newtonsoft.Json;
using Obdenix.Common.Core.Enums;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Mail account with separate incoming (Server/Port) and outgoing (ServerSMTP/PortSMTP)
    /// endpoints. The password goes through PasswordJsonConverter, as the Designer's
    /// MailConnectionInfo writes it.
    /// </summary>
    public class MailConnection : Connection
    {
        private string _server;
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                SetProperty(value, ref _server, nameof(Server));
            }
        }

        /// <summary>
        /// Neither port setter checks its range, so zero or negative values are stored as given.
        /// </summary>
        private int _port;
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                SetProperty(value, ref _port, nameof(Port));
            }
        }

        private string _serverSMTP;
        public string ServerSMTP
        {
            get
            {
                return _serverSMTP;
            }
            set
            {
                SetProperty(value, ref _serverSMTP, nameof(ServerSMTP));
            }
        }

        private int _portSMTP;
        public int PortSMTP
        {
            get
            {
                return _portSMTP;
            }
            set
            {
                SetProperty(value, ref _portSMTP, nameof(PortSMTP));
            }
        }

        private string _userName;
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // UserName and Password turn null into an empty string, while Server and
                // ServerSMTP keep a null as given.
                SetProperty(value ?? string.Empty, ref _userName, nameof(UserName));
            }
        }

        private string _password;

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(value ?? string.Empty, ref _password, nameof(Password));
            }
        }

        private MailSecureSocketOption _secureSocketOption;
        public MailSecureSocketOption SecureSocketOption
        {
            get
            {
                return _secureSocketOption;
            }
            set
            {
                SetProperty(value, ref _secureSocketOption, nameof(SecureSocketOption));
            }
        }

        public MailConnection()
        {
            Server = string.Empty;
            // 993 and 587 are the standard ports for IMAP over implicit TLS and for SMTP message
            // submission, matching the incoming/outgoing split.
            Port = 993;
            ServerSMTP = string.Empty;
            PortSMTP = 587;
            UserName = string.Empty;
            Password = string.Empty;
            SecureSocketOption = MailSecureSocketOption.Auto;
        }
    }
}
