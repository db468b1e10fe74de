using Common = Obdenix.Common;
using System.Net.Http;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Connection type for direct RFC calls with SAP.
    /// </summary>
    public class SapDirectRfcConnection : SapConnection
    {
        /// <summary>
        /// Every string property of this class turns null into an empty string.
        /// </summary>
        private string _userName;

        /// <summary> Set this to null if you want to use sso login</summary>
        public string UserName
        {
            get { return _userName; }
            // A null assignment is stored as an empty string, so this property never reads back as
            // null, even when null is set as the summary describes.
            set { SetProperty(value ?? string.Empty, ref _userName, nameof(UserName)); }
        }

        /// <remarks>
        /// This uses the PasswordJsonConverter to encrypt the 
        /// password wwhen serialing the object to Json. 
        /// </remarks>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get { return _password; }
            set { SetProperty(value ?? string.Empty, ref _password, nameof(Password)); }
        }
        /// <summary>
        /// Held as given in memory. The PasswordJsonConverter on the property takes part when
        /// Newtonsoft.Json reads or writes it.
        /// </summary>
        private string _password;

        /// <summary>
        /// Hostname of the application server the SAP JCO shall connect to. 
        /// </summary>
        public string AppServer
        {
            get { return _appServer; }
            set { SetProperty(value ?? string.Empty, ref _appServer, nameof(AppServer)); }
        }
        private string _appServer;

        /// <summary>
        /// Systemnumber for discovering the called SAP system
        /// </summary>
        public string SystemNumber
        {
            get { return _systemNumber; }
            set { SetProperty(value ?? string.Empty, ref _systemNumber, nameof(SystemNumber)); }
        }
        private string _systemNumber;

        /// <summary>
        /// Address for the SAP router/message server in the form "host:2025:/H/111.222.333.444:3299/H/"
        /// </summary>
        public string MessageServer
        {
            get { return _messageServer; }
            set { SetProperty(value ?? string.Empty, ref _messageServer, nameof(MessageServer)); }
        }
        private string _messageServer;

        /// <summary>
        /// If logon groups are configured, they can be called by defining the logon group for the call
        /// </summary>
        public string LogonGroup
        {
            get { return _logonGroup; }
            set { SetProperty(value ?? string.Empty, ref _logonGroup, nameof(LogonGroup)); }
        }
        private string _logonGroup;

        /// <summary>
        /// ID for the used SAP system if the system id is passed to the customizing settings
        /// </summary>
        public string SID
        {
            get { return _sid; }
            set { SetProperty(value ?? string.Empty, ref _sid, nameof(SID)); }
        }
        private string _sid;

        /// <summary>
        /// Ctor
        /// </summary>
        public SapDirectRfcConnection()
        {
            // Runs after the base constructor has set AccessType to empty, so every direct RFC
            // connection starts with "Direct".
            AccessType = "Direct";
        }
    }
}
