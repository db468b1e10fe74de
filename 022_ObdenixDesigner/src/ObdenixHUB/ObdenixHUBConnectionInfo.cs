/*
 * Holds one shared connection record as it comes from the HUB: an id, a numeric connection type, a
 * name and its settings as Base64-encoded UTF-8 JSON. Property changes go through the InfoObject
 * SetProperty helper under the property's name. GetConnectionInfo decodes the settings and, based
 * on the type number, builds one of seven designer connection objects. Each object it builds is
 * marked as HUB-typed and hub-synchronized. When there is no type, or the number is not one of the
 * handled cases, it returns null.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ConnectionManager;
using Obdenix.Designer.DataModels.Core;
using System;
using System.ComponentModel;
using System.Text;

namespace Obdenix.Designer.ObdenixHUB
{
    public class ObdenixHUBConnectionInfo : InfoObject
    {
        #region Properties
        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
               // Null is stored as an empty string, so Id never holds null and the built
               // connection objects never receive a null id.
               if (value == null)
               {
                   value = string.Empty;
               }
               SetProperty(value, ref _id, "Id");
            }
        }


        /// <summary>
        /// When this has no value, GetConnectionInfo returns null without reading the Base64
        /// properties.
        /// </summary>
        private int? _sharedConnectionTypeID;
        public int? SharedConnectionTypeID
        {
            get
            {
                return _sharedConnectionTypeID;
            }

            set
            {
                SetProperty(value, ref _sharedConnectionTypeID, "SharedConnectionTypeID");
            }
        }


        private string? _name;
        public string? Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetProperty(value, ref _name, "Name");
            }
        }


        /// <summary>
        /// The text is Base64 of UTF-8 JSON whose keys, such as "Server", "Port" or "Username", are
        /// read per connection type in GetConnectionInfo.
        /// </summary>
        private string? _propertiesJSONBase64;
        public string? PropertiesJSONBase64
        {
            get
            {
                return _propertiesJSONBase64;
            }

            set
            {
                SetProperty(value, ref _propertiesJSONBase64, "PropertiesJSONBase64");
            }
        }
        #endregion

        /// <summary>
        /// Id and Name are copied into every built connection. Each type then reads its own keys
        /// from the decoded properties, and keys absent from the JSON are not added to the result.
        /// </summary>
        public ConnectionInfo? GetConnectionInfo()
        {
            if (!this.SharedConnectionTypeID.HasValue)
                return null;

            string base64EncodedData = this.PropertiesJSONBase64;
            // Convert.FromBase64String throws on null or malformed Base64, so when a type is set,
            // the properties must be present and well formed, or this call fails before any object
            // is built.
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
            DynamicObjectInfo props = DynamicObjectInfo.FromJson(json);

            ConnectionInfo connInfo = null;

            // Type numbers map to mail (1), generic ODBC (2), Oracle (3), SQL Server (4), SAP
            // direct RFC (5), URL resource (6) and network share file (7). Any other number leaves
            // connInfo null.
            switch (this.SharedConnectionTypeID.Value)
            {
                case 1:
                    var mailConnInfo = new MailConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB
                    };
                    mailConnInfo.Server = props.GetString("Server");
                    // The port is assigned only when the JSON has an integer "Port"; otherwise the
                    // new object keeps the value it was created with. The SMTP port below works
                    // the same way.
                    var mailServerPortNullable = props.TryGetInt32("Port");
                    if (mailServerPortNullable.HasValue)
                        mailConnInfo.Port = mailServerPortNullable.Value;
                    mailConnInfo.UserName = props.GetString("Username");
                    mailConnInfo.Password = props.GetString("Password");
                    mailConnInfo.ServerSMTP = props.GetString("ServerSMTP");
                    var mailServerPortSMTPNullable = props.TryGetInt32("PortSMTP");
                    if (mailServerPortSMTPNullable.HasValue)
                        mailConnInfo.PortSMTP = mailServerPortSMTPNullable.Value;

                    connInfo = mailConnInfo;
                    break;

                case 2:
                    connInfo = new GenericOdbcConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB,
                        ConnectionString = props.GetString("ConnectionString")
                    };
                    break;

                case 3:
                    var oracleConnInfo = new OracleConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB
                    };
                    // A custom Oracle connection takes "ConnectionString" verbatim. Otherwise the
                    // string is built from hostname, port, SID and credentials by
                    // OracleDataHelper.
                    oracleConnInfo.IsCustomConnection = props.GetBoolean("IsCustomConnection");
                    if (oracleConnInfo.IsCustomConnection == true)
                    {
                        oracleConnInfo.ConnectionString = props.GetString("ConnectionString");
                    }
                    else // generate connection string
                    {
                        string hostname = props.GetString("Hostname");
                        // Calling Value on the nullable result throws InvalidOperationException
                        // when "Port" is missing, so non-custom Oracle settings need a port.
                        int port = props.TryGetInt32("Port").Value;
                        string sid = props.GetString("Sid");
                        string username = props.GetString("Username");
                        string password = props.GetString("Password");

                        var dataHelper = new Helpers.OracleDataHelper();
                        string connString = dataHelper.CreateConnectionString(hostname, port, sid, username, password);
                        oracleConnInfo.ConnectionString = connString;
                    }

                    connInfo = oracleConnInfo;
                    break;

                case 4:
                    // The JSON keys differ from the property names here: "Hostname" feeds Server
                    // and "Database" feeds Catalog.
                    connInfo = new SqlServerConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB,
                        Server = props.GetString("Hostname"),
                        Catalog = props.GetString("Database"),
                        UserName = props.GetString("Username"),
                        Password = props.GetString("Password")
                    };
                    break;

                case 5:
                    var sapDirectRfcConnInfo = new SapDirectRfcConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB
                    };
                    sapDirectRfcConnInfo.UserName = props.GetString("Username");
                    sapDirectRfcConnInfo.Password = props.GetString("Password");
                    sapDirectRfcConnInfo.AppServer = props.GetString("AppServer");
                    sapDirectRfcConnInfo.SystemNumber = props.GetString("SystemNumber");
                    sapDirectRfcConnInfo.MessageServer = props.GetString("MessageServer");
                    sapDirectRfcConnInfo.LogonGroup = props.GetString("LogonGroup");
                    sapDirectRfcConnInfo.Sid = props.GetString("Sid");
                    // The integer is cast straight to SapAccessType with no range check; when
                    // "AccessType" is missing, the property is left untouched.
                    var sapAccessTypeNullable = props.TryGetInt32("AccessType");
                    if (sapAccessTypeNullable.HasValue)
                        sapDirectRfcConnInfo.AccessType = (SapAccessType)sapAccessTypeNullable.Value;
                    sapDirectRfcConnInfo.Client = props.GetString("Client");
                    sapDirectRfcConnInfo.Language = props.GetString("Language");

                    connInfo = sapDirectRfcConnInfo;
                    break;

                case 6:
                    var urlResourceConnInfo = new UrlResourceConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB
                    };

                    urlResourceConnInfo.Host = props.GetString("Host");

                    // Authentication is a nested object. It is turned back into JSON text and
                    // parsed on its own, and its type key is the lowercase "authenticationType".
                    object authObject = props.GetValue("Authentication");
                    if(authObject != null)
                    {
                        string authJson = Convert.ToString(authObject);
                        var authInfo = DynamicObjectInfo.FromJson(authJson);
                        var authType = authInfo.GetString("authenticationType");
                        // The match is exact and case-sensitive. Any other value, or a missing
                        // type, leaves Authentication unset on the URL resource connection.
                        switch(authType)
                        {
                            case "Basic":
                                var basicAuth = new WebAuthBasicInfo();
                                urlResourceConnInfo.Authentication = basicAuth;
                                // have to be set AFTER setting the authentication object because the setter resets all authentication info
                                urlResourceConnInfo.Authentication.AuthenticationType = "Basic";
                                // The credentials are written to the same object that was assigned
                                // above, so the connection sees them after the type has been set.
                                basicAuth.UserName = authInfo.GetString("Username");
                                basicAuth.Password = authInfo.GetString("Password");
                                break;
                            case "abas":
                                var abasAuth = new WebAuthAbasInfo();
                                urlResourceConnInfo.Authentication = abasAuth;
                                // have to be set AFTER setting the authentication object because the setter resets all authentication info
                                urlResourceConnInfo.Authentication.AuthenticationType = "abas";
                                abasAuth.UserName = authInfo.GetString("Username");
                                abasAuth.Password = authInfo.GetString("Password");
                                break;
                            case "Bearer":
                                var bearerAuth = new WebAuthBearerInfo();
                                urlResourceConnInfo.Authentication = bearerAuth;
                                // have to be set AFTER setting the authentication object because the setter resets all authentication info
                                urlResourceConnInfo.Authentication.AuthenticationType = "Bearer";
                                bearerAuth.Token = authInfo.GetString("Token");
                                break;
                        }
                    }

                    connInfo = urlResourceConnInfo;
                    break;

                case 7:
                    var networkShareFileDirectConnInfo = new NetworkShareFileDirectResourceConnectionInfo()
                    {
                        Id = this.Id,
                        Name = this.Name,
                        ConnectionType = ConnectionTypeEnum.HUB
                    };
                    // Only the credentials are read from the properties for a network share file
                    // connection.
                    networkShareFileDirectConnInfo.UserName = props.GetString("Username");
                    networkShareFileDirectConnInfo.Password = props.GetString("Password");
                    connInfo = networkShareFileDirectConnInfo;
                    break;
            }

            // Unhandled type numbers reach here with null, so only built connections are flagged
            // as hub-synchronized.
            if (connInfo != null)
            {
                connInfo.IsHubSynchronized = true;
            }

            return connInfo;
        }
    }
}
