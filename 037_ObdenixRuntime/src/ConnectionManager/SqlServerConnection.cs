using System.Data.SqlClient;

using Common = Obdenix.Common;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Connection type for ODBC connections like SqlServer
    /// </summary>
    public class SqlServerConnection : Connection
    {
        private string _server;
        private string _catalog;
        private string _userName;
        /// <summary>
        /// The Password property goes through PasswordJsonConverter when it is serialized to or
        /// from JSON.
        /// </summary>
        private string _password;

        /// <summary> Name of the Server </summary>
        public string Server
        {
            get { return _server; }
            // Server and Catalog store null as given. UserName and Password, by contrast, turn
            // null into an empty string.
            set { SetProperty(value, ref _server, nameof(Server)); }
        }

        /// <summary> Name of the Catalog </summary>
        public string Catalog
        {
            get { return _catalog; }
            set { SetProperty(value, ref _catalog, nameof(Catalog)); }
        }

        /// <summary> Username to log in to database </summary>
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(value ?? string.Empty, ref _userName, nameof(UserName)); }
        }

        /// <summary> Password to log in to database</summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get { return _password; }
            set { SetProperty(value ?? string.Empty, ref _password, nameof(Password)); }
        }

        /// <summary> Ctor </summary>
        public SqlServerConnection()
        {
            // Starts every property as empty, so none is null after default construction.
            Server = string.Empty;
            Catalog = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Ctor for creating new connection with new values
        /// </summary>
        /// <param name="server"></param>
        /// <param name="catalog"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public SqlServerConnection(string server, string catalog, string userName, string password)
        {
            // A null server or catalog stays null here, while null credentials become empty
            // strings through the setters.
            Server = server;
            Catalog = catalog;
            UserName = userName;
            Password = password;
        }
    }
}
