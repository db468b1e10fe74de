/*
 * Holds server, catalog, user name and password for a database connection entry, with its edit
 * dialog and icon attached by attributes. The parameterless constructor chains to the
 * four-argument one with empty strings. Every setter goes through SetProperty. Server, catalog and
 * user name turn null into empty. CloneOverride creates a blank instance and CloneProperties
 * copies all four values onto it. The password is serialized to JSON through
 * PasswordJsonConverter.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Json;
using Obdenix.Designer.Views.ConnectionManager;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("SQLServer")]
    [AssociatedDialog(typeof(EditSqlServerConnectionInfo))]
    [DisplayIcon("pb_datasource_sql_server")]
    class SqlServerConnectionInfo : ConnectionInfo
    {
        private string _catalog;
        private string _password;
        private string _server;
        private string _userName;

        public SqlServerConnectionInfo()
            : this(string.Empty, string.Empty, string.Empty,
                string.Empty)
        {
        }

        public SqlServerConnectionInfo(string server, string catalog, string userName, string password)
        {
            Server = server;
            Catalog = catalog;
            UserName = userName;
            Password = password;
        }

        public string Server
        {
            get => _server;
            set => SetProperty(value ?? string.Empty, ref _server);
        }

        public string Catalog
        {
            get => _catalog;
            set => SetProperty(value ?? string.Empty, ref _catalog);
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(value ?? string.Empty, ref _userName);
        }

        [JsonConverter(typeof(PasswordJsonConverter))]
        public string Password
        {
            get => _password;
            // Unlike the other three setters, this one keeps a null password as null, so readers
            // of Password must allow null.
            set => SetProperty(value, ref _password);
        }


        protected override object CloneOverride()
        {
            return new SqlServerConnectionInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SqlServerConnectionInfo>(c =>
            {
                c.Server = Server;
                c.Catalog = Catalog;
                c.UserName = UserName;
                c.Password = Password;
            }));
        }
    }
}
