/*
 * Migrates visualization JSON from older packages by moving connection settings out of list
 * elements and resources and into a shared connections object, keyed by connection id. The text is
 * parsed first, then a version gate runs, then two passes follow. The first pass covers
 * Data.Elements and builds a connection for each supported element type. The second covers the
 * top-level Resources array and builds a connection for each file source. Both passes write into
 * the caller's connectionsObject in place and stamp the id onto the element or resource as
 * ConnectionId, so the returned JSON refers to entries in that object, and any failure during
 * migration surfaces as one MessageException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// Contains all exit points in the context of loading packages
    /// </summary>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// ExitPoint that allows the product to be customized to extract the connection information from the visualization data during package loading.
        /// This is a multi-step process: first the connections section and then the resource section are updated. The goal is to remove the 
        /// connection information from the respective elements and instead store it in the connection section. With each element there is an 
        /// attribute called 'ConnectionId' which must be set to the id of the added connection information.
        /// Connections that already exist in the destination package should not be added again, even if they are identical. The same applies to resources.
        /// </summary>
        /// <param name="json">Json representation of the visualization data</param>
        /// <param name="connectionsObject">The Json object to which the connections(list and resource) should be added</param>
        /// <param name="tempPackageFolderPath">Temporary path to the unzipped package (required to access ApplicationInstanceInfo OPC UA connections)</param>
        /// <param name="version">Version of the temporary package</param>
        /// <returns>Modified Json representation of the visualization data</returns>
        public static string ExtractConnectionsFromVisualizationData(string json, JObject connectionsObject, string tempPackageFolderPath, ProductVersion version)
        {
            // The check sits outside the try block, so a null connectionsObject reaches the caller
            // as ArgumentNullException rather than being turned into the generic MessageException
            // at the end.
            if (connectionsObject == null)
            {
                throw new ArgumentNullException("connectionsObject");
            }

            // Everything inside is caught at the end, logged and replaced by a MessageException.
            // That includes JSON parse errors, enum parse failures and the id mismatch thrown
            // further down.
            try
            {
                // Parsing happens before the version gate, so unparsable text fails through the
                // catch even for packages that need no migration. If the root is not a JSON
                // object, the as-cast yields null.
                var vistionObject = JsonConvert.DeserializeObject(json) as JObject;

                // Packages at 2.11.0.0.0 or later are returned as the original string, unchanged
                // and not reformatted. A null version counts as old and goes through the full
                // migration.
                if (version != null && version >= new ProductVersion(2, 11, 0, 0, 0))
                {
                    return json;
                }


                // A missing Data or Elements property leaves elements null through the
                // null-conditional lookup, and the element pass is skipped.
                JArray elements = vistionObject["Data"]?["Elements"] as JArray;
                if (elements is not null)
                {
                    // Each array item is cast to JObject and edited in place, so the removals and
                    // the new ConnectionId end up in vistionObject and therefore in the returned
                    // text.
                    foreach (JObject element in elements)
                    {
                        // Only the JSON, CSV and XML case sets resource. When it is non-null, the
                        // storing step puts the ConnectionId on that nested resource instead of on
                        // the element.
                        JObject resource = null;
                        ConnectionInfo connectionInfo = null;

                        // The name seeds the generated connection id when the built connection
                        // carries no id of its own.
                        string name = element.Value<string>("Name");
                        string connectionId = element.Value<string>("ConnectionId");
                        string elementTypeName = element.Value<string>("ElementTypeName");

                        //connection info not yet migrated
                        if (string.IsNullOrEmpty(connectionId) || 
                            (elementTypeName.Equals("MqttListElementInfo", StringComparison.InvariantCulture) && version != null && version < new ProductVersion(2, 8, 0, 0, 0)))
                        {
                            // Reached when the element has no ConnectionId yet, or when it is an
                            // MQTT element from a package older than 2.8. That MQTT element is
                            // migrated again despite its id, so its element-level settings are
                            // merged into the stored connection. For example, an MQTT element with
                            // ConnectionId "m1" enters at version 2.7 but is skipped at 2.9. Cases
                            // that leave connectionInfo null store no connection and give the
                            // element no ConnectionId.
                            switch (elementTypeName)
                            {
                                case "ExcelListElementInfo":
                                    // An Excel element without FileSourceType is skipped through
                                    // continue, so it gets no connection and keeps all of its
                                    // fields.
                                    string fileSourceType = element.Value<string>("FileSourceType");
                                    if (fileSourceType == null)
                                    {
                                        continue;
                                    }
                                    // Enum.Parse needs the exact enum member name, so an unknown
                                    // value throws and aborts the whole migration through the
                                    // catch.
                                    connectionInfo = ConnectionManager.ExcelConnectionInfo.CreateFromFileSourceType((FileSourceType)Enum.Parse(typeof(FileSourceType), fileSourceType));

                                    if (connectionInfo is ExcelTokenConnectionInfo expTokenCi)
                                    {
                                        // The exact type check excludes subclasses, which only
                                        // receive DisplayName and FileIdentifier below.
                                        // DecryptText has no try variant here, so a token that
                                        // cannot be decrypted fails the whole call.
                                        if (connectionInfo.GetType().Equals(typeof(ConnectionManager.ExcelTokenConnectionInfo)))
                                        {
                                            expTokenCi.RefreshToken = CryptoBase.DecryptText(element.Value<string>("RefreshToken"));
                                        }
                                    }
                                    else if (connectionInfo is ExcelUsernamePasswordConnectionInfo expUsernameCi)
                                    {
                                        // Same exact-type restriction as above, applied to the
                                        // user name and password variant.
                                        if (connectionInfo.GetType().Equals(typeof(ConnectionManager.ExcelUsernamePasswordConnectionInfo)))
                                        {
                                            // FileIdentifier holds up to three parts separated by
                                            // '§': the file id, the encrypted user name and the
                                            // encrypted password. For "file§u§p" the element keeps
                                            // "file", and the two encrypted parts are decrypted
                                            // into the connection.
                                            string[] Files = element.Value<string>("FileIdentifier").Split('§');
                                            if (Files.Length >= 1)
                                            {
                                                // The property is replaced with the first part
                                                // before FileIdentifier is read into the connection
                                                // further down, so the connection gets the bare file
                                                // id rather than the packed string. Split always
                                                // returns at least one part, so this runs whenever
                                                // Split itself succeeds.
                                                element.Remove("FileIdentifier");
                                                element.Add("FileIdentifier", Files[0]);
                                            }
                                            if (Files.Length >= 2)
                                            {
                                                string id = string.Empty;
                                                // The boolean result of TryDecryptText is ignored,
                                                // and whatever it writes to id becomes the user
                                                // name.
                                                CryptoHelper.TryDecryptText(Files[1], out id);
                                                expUsernameCi.Username = id;
                                            }
                                            if (Files.Length >= 3)
                                            {
                                                // As with the user name, the decryption outcome is
                                                // not checked, and the output value is stored as the
                                                // password.
                                                string pass = string.Empty;
                                                CryptoHelper.TryDecryptText(Files[2], out pass);
                                                expUsernameCi.Password = pass;
                                            }
                                        }
                                    }

                                    (connectionInfo as ExcelConnectionInfo).DisplayName = element.Value<string>("DisplayName") ?? string.Empty;
                                    (connectionInfo as ExcelConnectionInfo).FileIdentifier = element.Value<string>("FileIdentifier") ?? string.Empty;

                                    // The settings are removed once they have been copied, so the
                                    // migrated element keeps only a ConnectionId reference to
                                    // them. BridgeServer is dropped without being copied anywhere.
                                    element.Remove("RefreshToken");
                                    element.Remove("Username");
                                    element.Remove("Password");
                                    element.Remove("BridgeServer");
                                    element.Remove("DisplayName");
                                    element.Remove("FileIdentifier");

                                    break;
                                case "MailListElementInfo":
                                    connectionInfo = new MailConnectionInfo();

                                    (connectionInfo as MailConnectionInfo).Server = element.Value<string>("Server") ?? string.Empty;
                                    // A missing or non-numeric Port makes Int32.Parse throw, and
                                    // this catch turns that into port 0 instead of aborting the
                                    // migration. For example, "587" gives 587, while "abc" or no
                                    // Port gives 0.
                                    try
                                    {
                                        (connectionInfo as MailConnectionInfo).Port = Int32.Parse(element.Value<string>("Port"), System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        (connectionInfo as MailConnectionInfo).Port = 0;
                                    }
                                    (connectionInfo as MailConnectionInfo).UserName = element.Value<string>("UserName") ?? string.Empty;

                                    string pwt = string.Empty;
                                    // The password is decrypted where possible, and a value that
                                    // cannot be decrypted is taken exactly as stored. The SAP
                                    // direct, SQL Server, nested resource and top-level resource
                                    // cases use the same fallback.
                                    if (!CryptoHelper.TryDecryptText(element.Value<string>("Password") ?? string.Empty, out pwt))
                                    {
                                        pwt = element.Value<string>("Password") ?? string.Empty;
                                    }

                                    (connectionInfo as MailConnectionInfo).Password = pwt;

                                    element.Remove("Server");
                                    element.Remove("Port");
                                    element.Remove("UserName");
                                    element.Remove("Password");

                                    break;
                                case "SapListElementInfo":
                                    // AccessType selects between the gateway and the direct RFC
                                    // connection types. A missing value becomes empty and matches
                                    // neither.
                                    string accessType = element.Value<string>("AccessType") ?? string.Empty;
                                    if (accessType.Equals("Gateway", StringComparison.InvariantCulture))
                                    {
                                        // Authentication falls back to a basic auth object when
                                        // the element has none or when deserializing it returns
                                        // null.
                                        connectionInfo = new SapGatewayConnectionInfo
                                        {
                                            Uri = element.Value<string>("Uri") ?? string.Empty,
                                            Authentication = (element.Value<JObject>("Authentication") is JObject sapAuthJson ? JsonHelper.DeserializeModel<WebAuthInfo>(sapAuthJson.ToString()) : null) ?? new WebAuthBasicInfo(),
                                        };
                                    }
                                    else if (accessType.Equals("Direct", StringComparison.InvariantCulture))
                                    {
                                        // Direct RFC settings are copied one by one, and the
                                        // element's upper-case "SID" key maps to Sid.
                                        SapDirectRfcConnectionInfo directRfcConnection = new SapDirectRfcConnectionInfo
                                        {
                                            UserName = element.Value<string>("UserName") ?? string.Empty
                                        };
                                        string password = string.Empty;
                                        if (!CryptoHelper.TryDecryptText(element.Value<string>("Password") ?? string.Empty, out password))
                                        {
                                            password = element.Value<string>("Password") ?? string.Empty;
                                        }
                                        directRfcConnection.Password = password;
                                        directRfcConnection.MessageServer = element.Value<string>("MessageServer") ?? string.Empty;
                                        directRfcConnection.LogonGroup = element.Value<string>("LogonGroup") ?? string.Empty;
                                        directRfcConnection.Sid = element.Value<string>("SID") ?? string.Empty;
                                        directRfcConnection.SystemNumber = element.Value<string>("SystemNumber") ?? string.Empty;
                                        directRfcConnection.AppServer = element.Value<string>("AppServer") ?? string.Empty;

                                        connectionInfo = directRfcConnection;
                                    }

                                    // Any AccessType other than Gateway or Direct leaves
                                    // connectionInfo null, so the element keeps all its SAP fields
                                    // and gets no ConnectionId.
                                    if (connectionInfo is not SapConnectionInfo)
                                    {
                                        break;
                                    }

                                    (connectionInfo as SapConnectionInfo).Client = element.Value<string>("Client") ?? string.Empty;
                                    (connectionInfo as SapConnectionInfo).Language = element.Value<string>("Language") ?? string.Empty;

                                    // The removal list covers the fields of both access types, so
                                    // it is the same whichever variant was built.
                                    element.Remove("AccessType");
                                    element.Remove("Uri");
                                    element.Remove("Authentication");
                                    element.Remove("UserName");
                                    element.Remove("Password");
                                    element.Remove("MessageServer");
                                    element.Remove("LogonGroup");
                                    element.Remove("SID");
                                    element.Remove("SystemNumber");
                                    element.Remove("AppServer");
                                    element.Remove("Client");
                                    element.Remove("Language");

                                    break;
                                case "SqlServerNativeListElementInfo":
                                    // Unlike most other cases, Server, UserName and Catalog are
                                    // copied without an empty-string default, so missing values
                                    // stay null on the connection.
                                    SqlServerConnectionInfo sqlServerConnectionInfo = new SqlServerConnectionInfo
                                    {
                                        Server = element.Value<string>("Server"),
                                        UserName = element.Value<string>("UserName"),
                                        Catalog = element.Value<string>("Catalog")
                                    };
                                    string sqlPassword = string.Empty;
                                    if (!CryptoHelper.TryDecryptText(element.Value<string>("Password") ?? string.Empty, out sqlPassword))
                                    {
                                        sqlPassword = element.Value<string>("Password") ?? string.Empty;
                                    }

                                    sqlServerConnectionInfo.Password = sqlPassword;

                                    element.Remove("Server");
                                    element.Remove("UserName");
                                    element.Remove("Password");
                                    element.Remove("Catalog");

                                    connectionInfo = sqlServerConnectionInfo;

                                    break;
                                case "GenericOdbcListElementInfo":
                                    GenericOdbcConnectionInfo GenericOdbcConnectionInfo = new GenericOdbcConnectionInfo();
                                    string connStr = string.Empty;
                                    // A connection string that cannot be decrypted becomes empty
                                    // rather than falling back to the stored text, unlike the
                                    // password handling in the mail, SAP and SQL Server cases.
                                    if (!CryptoHelper.TryDecryptText(element.Value<string>("ConnectionString"), out connStr))
                                    {
                                        connStr = string.Empty;
                                    }
                                    GenericOdbcConnectionInfo.ConnectionString = connStr;
                                    element.Remove("ConnectionString");
                                    connectionInfo = GenericOdbcConnectionInfo;
                                    break;
                                case "OracleListElementInfo":
                                     OracleConnectionInfo OracleConnectionInfo = new OracleConnectionInfo();
                                     string connectionStr = string.Empty;
                                     // Oracle follows the same rule for undecryptable connection
                                     // strings and also carries the IsCustomConnection flag over
                                     // to the connection.
                                     if (!CryptoHelper.TryDecryptText(element.Value<string>("ConnectionString"), out connectionStr))
                                     {
                                         connectionStr = string.Empty;
                                     }
                                     OracleConnectionInfo.ConnectionString = connectionStr;
                                     OracleConnectionInfo.IsCustomConnection = element.Value<bool>("IsCustomConnection");
                                     element.Remove("ConnectionString");
                                     element.Remove("IsCustomConnection");
                                     connectionInfo = OracleConnectionInfo;
                                     break;
                                 case "GoogleSpreadsheetElementInfo":
                                     GoogleSpreadsheetConnectionInfo GSCI = new GoogleSpreadsheetConnectionInfo();
                                     string refreshToken = string.Empty;
                                     // A refresh token that cannot be decrypted is replaced by an
                                     // empty string. FileIdentifier and DisplayName are copied as
                                     // stored, including null.
                                     if (!CryptoHelper.TryDecryptText(element.Value<string>("RefreshToken"), out refreshToken))
                                     {
                                         refreshToken = string.Empty;
                                     }
                                     GSCI.RefreshToken = refreshToken;
                                     GSCI.FileIdentifier = element.Value<string>("FileIdentifier");
                                     GSCI.DisplayName = element.Value<string>("DisplayName");
                                     connectionInfo = GSCI;
                                     element.Remove("RefreshToken");
                                     element.Remove("FileIdentifier");
                                     element.Remove("DisplayName");
                                     break;
                                case "JSonListElementInfo":
                                case "CsvListElementInfo":
                                case "XmlListElementInfo":
                                    // For these three element types the connection settings sit on
                                    // the nested Resource object rather than on the element
                                    // itself.
                                    resource = element.Value<JObject>("Resource");

                                    // A nested resource that already has a ConnectionId is skipped
                                    // with continue, so the element is not processed further.
                                    if(resource.Value<string>("ConnectionId") != null)
                                    {
                                        continue;
                                    }

                                    var tspResource = resource.Value<string>("ResourceTypeName");
                                    var tspHost = resource.Value<string>("Host") ?? string.Empty;
                                    var tspUserName = resource.Value<string>("UserName") ?? string.Empty;
                                    var tspPassword = resource.Value<string>("Password") ?? string.Empty;

                                    var authJson = resource.Value<JObject>("Authentication");
                                    var tspAuth = authJson != null ? JsonHelper.DeserializeModel<WebAuthInfo>(authJson.ToString()) : null;

                                    // Host, user name and password are removed from the resource
                                    // as soon as they have been read, before the resource type is
                                    // examined.
                                    resource.Remove("Host");
                                    resource.Remove("UserName");
                                    resource.Remove("Password");

                                    string tspDecrypted;
                                    // A password that cannot be decrypted is used exactly as
                                    // stored.
                                    if(!CryptoHelper.TryDecryptText(tspPassword, out tspDecrypted))
                                    {
                                        tspDecrypted = tspPassword;
                                    }

                                    // Url resources keep the host and authentication, while
                                    // network share resources keep the user name and decrypted
                                    // password. Any other resource type sets connectionInfo to
                                    // null, so nothing is stored for that element.
                                    switch(tspResource)
                                    {
                                        case "UrlResourceInfo":
                                            connectionInfo = new UrlResourceConnectionInfo
                                            {
                                                Host = tspHost,
                                                Authentication = tspAuth
                                            };
                                            break;
                                        case "NetworkShareFileDirectResourceInfo":
                                            connectionInfo = new NetworkShareFileDirectResourceConnectionInfo
                                            {
                                                UserName = tspUserName,
                                                Password = tspDecrypted
                                            };
                                            break;
                                        default:
                                            connectionInfo = null;
                                            break;
                                    }

                                    break;
                                case "MqttListElementInfo":
                                    // When the element's ConnectionId names an entry already in
                                    // connectionsObject, that stored connection is the starting
                                    // point and the element's values are laid over it. Otherwise a
                                    // fresh MqttConnectionInfo is used.
                                    var mqttConnectionInfo = !string.IsNullOrEmpty(connectionId) && connectionsObject.ContainsKey(connectionId)
                                    ? JsonHelper.DeserializeObject<MqttConnectionInfo>(connectionsObject.GetValue(connectionId, StringComparison.InvariantCulture).ToString())
                                    : new MqttConnectionInfo();
                                    string mqttPassword;
                                    // A password that cannot be decrypted becomes empty, and an
                                    // empty result keeps the stored connection's password instead
                                    // of overwriting it.
                                    if (!CryptoHelper.TryDecryptText(element.Value<string>("Password"), out mqttPassword))
                                    {
                                        mqttPassword = string.Empty;
                                    }

                                    // Keeping the element's ConnectionId as Id makes the storing
                                    // step reuse it rather than derive one from the name, so the
                                    // merged connection replaces the stored entry under the same
                                    // key. Example: an element "m1" with Server "b", over a stored
                                    // "m1" with Server "a" and Port 1883, yields "m1" with Server
                                    // "b" and Port 1883.
                                    mqttConnectionInfo.Id = connectionId ?? mqttConnectionInfo.Id;
                                    mqttConnectionInfo.Password = string.IsNullOrEmpty(mqttPassword) ? mqttConnectionInfo.Password : mqttPassword;
                                    // Each field is overwritten only when the element actually has
                                    // that property, and absent properties keep the stored or
                                    // default value.
                                    mqttConnectionInfo.Server = element.ContainsKey("Server") ? element.Value<string>("Server") : mqttConnectionInfo.Server;
                                    mqttConnectionInfo.Port = element.ContainsKey("Port") ? element.Value<Int32>("Port") : mqttConnectionInfo.Port;
                                    mqttConnectionInfo.UserName = element.ContainsKey("UserName") ? element.Value<string>("UserName") : mqttConnectionInfo.UserName;
                                    mqttConnectionInfo.ClientID = element.ContainsKey("ClientID") ? element.Value<string>("ClientID") : mqttConnectionInfo.ClientID;
                                    mqttConnectionInfo.CleanSession = element.ContainsKey("CleanSession") ? element.Value<bool>("CleanSession") : mqttConnectionInfo.CleanSession;

                                    // The MQTT settings are removed from the element once they
                                    // have been merged into the connection.
                                    element.Remove("Server");
                                    element.Remove("Port");
                                    element.Remove("UserName");
                                    element.Remove("Password");
                                    element.Remove("ClientID");
                                    element.Remove("CleanSession");

                                    connectionInfo = mqttConnectionInfo;
                                    break;
                                case "OpcUaListElementInfo":
                                    // OPC UA elements are migrated only when all three sections
                                    // are present. Otherwise connectionInfo stays null and the
                                    // element is left as it is.
                                    if (element.ContainsKey("Session") && 
                                        element.ContainsKey("ApplicationInstance") && 
                                        element.ContainsKey("Endpoint"))
                                    {
                                        var opcUaConnectionInfo = new OpcUaConnectionInfo();
                                        var session = (JObject)element.GetValue("Session", StringComparison.InvariantCulture);
                                        // The session name defaults to "ObdenixSession" when the
                                        // session section has no Name.
                                        opcUaConnectionInfo.SessionName = session.Value<string>("Name") ?? "ObdenixSession";
                                        opcUaConnectionInfo.SessionTimeout = session.Value<uint>("Timeout");

                                        var endpoint = (JObject)element.GetValue("Endpoint", StringComparison.InvariantCulture);
                                        var securityModeString = endpoint.Value<string>("SecurityMode");
                                        // SecurityMode must be an exact MessageSecurityMode member
                                        // name. A missing or unknown value throws and aborts the
                                        // whole migration through the catch.
                                        var securityMode = (MessageSecurityMode)Enum.Parse(typeof(MessageSecurityMode), securityModeString);
                                        var endpointInfo = new OpcUaListElementEndpointInfo
                                        {
                                            URL = endpoint.Value<string>("URL"),
                                            SecurityMode = securityMode,
                                            SecurityLevel = endpoint.Value<string>("SecurityLevel"),
                                            SecurityPolicyURI = endpoint.Value<string>("SecurityPolicyURI"),
                                            TransportProfileURI = endpoint.Value<string>("TransportProfileURI")
                                        };

                                        // UserTokenPolicy and UserToken are read from the endpoint
                                        // with GetValue and used without a null check, so both
                                        // must be present in the endpoint section.
                                        var userTokenPolicyValue = endpoint.GetValue("UserTokenPolicy", StringComparison.InvariantCulture);
                                        var userTokenPolicyInfo = new OpcUaListElementEndpointUserTokenPolicyInfo
                                        {
                                            PolicyID = userTokenPolicyValue.Value<string>("PolicyID"),
                                            TokenType = userTokenPolicyValue.Value<string>("TokenType"),
                                            SecurityPolicyURI = userTokenPolicyValue.Value<string>("SecurityPolicyURI")
                                        };
                                        endpointInfo.UserTokenPolicy = userTokenPolicyInfo;
                                        opcUaConnectionInfo.Endpoint = endpointInfo;

                                        var userTokenValue = endpoint.GetValue("UserToken", StringComparison.InvariantCulture);
                                        var userTokenTypeString = userTokenValue.Value<string>("Type");
                                        // The token type string is parsed into
                                        // OpcUaAuthenticationType in the same way. The token
                                        // password is copied as stored, with no decryption
                                        // attempt.
                                        var userTokenType = (OpcUaAuthenticationType)Enum.Parse(typeof(OpcUaAuthenticationType), userTokenTypeString);
                                        var userTokenInfo = new OpcUaListElementEndpointUserTokenInfo
                                        {
                                            Type = userTokenType,
                                            UserName = userTokenValue.Value<string>("UserName") ?? string.Empty,
                                            Password = userTokenValue.Value<string>("Password") ?? string.Empty,
                                            CertificateThumbprint = userTokenValue.Value<string>("CertificateThumbprint")
                                        };
                                        opcUaConnectionInfo.UserToken = userTokenInfo;

                                        var applicationInstance = (JObject)element.GetValue("ApplicationInstance", StringComparison.InvariantCulture);
                                        var certificateSubjectName = applicationInstance.Value<string>("CertificateSubjectName");

                                        // The client certificate is loaded from the unzipped
                                        // package folder by its subject name only to obtain its
                                        // thumbprint, and the thumbprint is what the migrated
                                        // connection stores.
                                        string certificateThumbprint = null;
                                        X509Certificate2 x509Certificate2 = null;
                                        try
                                        {
                                            // The async lookup is waited on synchronously through
                                            // Result, so this blocks until it completes, and a
                                            // failure surfaces wrapped in an AggregateException
                                            // that the outer catch handles. With no subject name,
                                            // no lookup happens and the thumbprint is empty.
                                            x509Certificate2 = !string.IsNullOrEmpty(certificateSubjectName)
                                                                ? new X509Certificate2(OpcUaHelper.GetClientCertificateRawDataBySubjectAsync(certificateSubjectName, tempPackageFolderPath).Result)
                                                                : null;
                                            certificateThumbprint = x509Certificate2 != null ? x509Certificate2.Thumbprint : string.Empty;
                                        }
                                        finally
                                        {
                                            // Disposing in finally releases the certificate even
                                            // when reading the thumbprint throws. Only the
                                            // thumbprint string outlives this block.
                                            x509Certificate2?.Dispose();
                                        }

                                        var applicationInstanceInfo = new OpcUaListElementApplicationInstanceInfo
                                        {
                                            ApplicationURI = applicationInstance.Value<string>("ApplicationURI"),
                                            AutoAcceptServerCertificates = applicationInstance.Value<bool>("AutoAcceptServerCertificates"),
                                            RejectSHA1SignedCertificates = applicationInstance.Value<bool>("RejectSHA1SignedCertificates"),
                                            MinimumCertificateKeySize = applicationInstance.Value<ushort>("MinimumCertificateKeySize"),
                                            NonceLength = applicationInstance.Value<ushort>("NonceLength"),
                                            ClientCertificateThumbprint = certificateThumbprint
                                        };
                                        opcUaConnectionInfo.ApplicationInstance = applicationInstanceInfo;

                                        connectionInfo = opcUaConnectionInfo;

                                        // The three sections are removed only after the connection
                                        // has been fully built from them.
                                        element.Remove("Session");
                                        element.Remove("Endpoint");
                                        element.Remove("ApplicationInstance");
                                    }
                                    break;
                                default:
                                    break;
                            }

                            if (connectionInfo is not null)
                            {
                                // An id already set on the connection, as the MQTT case does from
                                // the element, is kept. Otherwise an id is derived from the
                                // element name.
                                connectionInfo.Id = string.IsNullOrEmpty(connectionInfo.Id) ? ConnectionManagerHelper.CreateUniqueIdFromString(name) : connectionInfo.Id;

                                var connectionInfoObject = JObject.FromObject(connectionInfo);
                                // An entry with the same id is removed and then added again, so in
                                // this pass the last element mapped to an id wins. The resource
                                // pass below keeps the first entry instead.
                                if (connectionsObject.ContainsKey(connectionInfo.Id))
                                {
                                    connectionsObject.Remove(connectionInfo.Id);
                                }
                                connectionsObject.Add(connectionInfo.Id, connectionInfoObject);

                                string elementName = element.Value<string>("ElementTypeName");

                                // For JSON, CSV and XML elements the id goes on the nested
                                // resource, and other elements without a ConnectionId receive it
                                // directly. An element that already has one reaches this point
                                // only on the MQTT path, where the Id was taken from it. A
                                // mismatch therefore aborts the migration through the catch.
                                if(resource != null)
                                {
                                    resource["ConnectionId"] = connectionInfo.Id;
                                }
                                else if(string.IsNullOrEmpty(element.Value<string>("ConnectionId")))
                                {
                                    element["ConnectionId"] = connectionInfo.Id;
                                }
                                else if(!element.Value<string>("ConnectionId").Equals(connectionInfo.Id, StringComparison.InvariantCulture)) 
                                {
                                    throw new InvalidOperationException("Connection loading exit point, mismatching connection ids");
                                }
                            }
                        }
                    }
                }



                // The second pass handles top-level resources that have no ConnectionId yet. These
                // are separate from the nested Resource objects handled per element above.
                JArray resources = vistionObject["Resources"] as JArray;
                if (resources is not null)
                {
                    foreach (JObject resourceObject in resources)
                    {
                        ConnectionInfo connectionInfo = null;

                        string name = resourceObject.Value<string>("Name");
                        if (string.IsNullOrEmpty(resourceObject.Value<string>("ConnectionId")))
                        {
                            FileSourceType fileSourceType;
                            // The resource type name is mapped to a file source type, and any
                            // unlisted or missing name falls back to File.
                            switch (resourceObject.Value<string>("ResourceTypeName"))
                            {
                                case "DropboxResourceInfo":
                                    fileSourceType = FileSourceType.Dropbox;
                                    break;
                                case "GoogleDriveResourceInfo":
                                    fileSourceType = FileSourceType.GoogleDrive;
                                    break;
                                case "OneDriveResourceInfo":
                                    fileSourceType = FileSourceType.OneDrive;
                                    break;
                                case "SharePointResourceInfo":
                                    fileSourceType = FileSourceType.SharePoint;
                                    break;
                                case "UrlResourceInfo":
                                    fileSourceType = FileSourceType.URL;
                                    break;
                                case "NetworkShareFileDirectResourceInfo":
                                    fileSourceType = FileSourceType.NetworkShareFileDirect;
                                    break;
                                default:
                                    fileSourceType = FileSourceType.File;
                                    break;
                            }

                            // A null result from the helper leaves the resource unchanged, with no
                            // connection and no ConnectionId.
                            connectionInfo = ResourceHelper.CreateFromFileSourceType(fileSourceType);
                            if (connectionInfo is not null)
                            {
                                // The host defaults to empty. Authentication is set only when the
                                // resource has one; otherwise the created object keeps whatever it
                                // already holds.
                                if (connectionInfo is UrlResourceConnectionInfo urlResourceConnectionInfo)
                                {
                                    urlResourceConnectionInfo.Host = resourceObject.Value<string>("Host") ?? string.Empty;
                                    var authenticationJson = resourceObject.Value<JObject>("Authentication");
                                    if (authenticationJson is not null)
                                    {
                                        var webAuthInfo = JsonHelper.DeserializeModel<WebAuthInfo>(authenticationJson.ToString());
                                        urlResourceConnectionInfo.Authentication = webAuthInfo;
                                    }
                                }
                                else if (connectionInfo is CloudResourceConnectionInfo cloudResourceConnectionInfo)
                                {
                                    // A token that cannot be decrypted is used exactly as stored.
                                    var token = resourceObject.Value<string>("Token");
                                    string decrpytedToken;
                                    if (!CryptoHelper.TryDecryptText(token, out decrpytedToken))
                                    {
                                        decrpytedToken = token;
                                    }
                                    cloudResourceConnectionInfo.Token = decrpytedToken;
                                }
                                else if (connectionInfo is NetworkShareFileDirectResourceConnectionInfo networkShareFileDirectResourceConnectionInfo)
                                {
                                    // The user name is copied as stored, and a password that
                                    // cannot be decrypted is used exactly as stored.
                                    networkShareFileDirectResourceConnectionInfo.UserName = resourceObject.Value<string>("UserName");
                                    var password = resourceObject.Value<string>("Password");
                                    string decrpytedPassword;
                                    if (!CryptoHelper.TryDecryptText(password, out decrpytedPassword))
                                    {
                                        decrpytedPassword = password;
                                    }
                                    networkShareFileDirectResourceConnectionInfo.Password = decrpytedPassword;
                                }

                                // Unlike the element pass, the id here is always derived from the
                                // resource name, replacing any id the created object had.
                                connectionInfo.Id = ConnectionManagerHelper.CreateUniqueIdFromString(name);
                                var connectionInfoObject = JObject.FromObject(connectionInfo);
                                // If the id already exists in connectionsObject, the existing
                                // entry is kept and this connection is not stored, yet the
                                // resource is still linked to that id. The existing entry may come
                                // from an earlier resource, from the element pass or from what the
                                // caller passed in.
                                if (!connectionsObject.ContainsKey(connectionInfo.Id))
                                {
                                    connectionsObject.Add(connectionInfo.Id, connectionInfoObject);
                                }

                                if (string.IsNullOrEmpty(resourceObject.Value<string>("ConnectionId")))
                                {
                                    resourceObject["ConnectionId"] = connectionInfo.Id;
                                }

                                // With an ID present, the whole document, the resource ID and the
                                // connection id are handed to UpdateControlResourceConnections, so
                                // it works on the same object that is returned. Resources without
                                // an ID are linked only through their own ConnectionId.
                                var resourceId = resourceObject.Value<string>("ID");
                                if (!string.IsNullOrEmpty(resourceId))
                                {
                                    UpdateControlResourceConnections(vistionObject, resourceId, connectionInfo.Id);
                                }
                            }
                        }
                    }
                }

                // JToken.ToString gives indented JSON, so the output formatting can differ from
                // the input even when nothing changed.
                return vistionObject.ToString();
            }
            catch (Exception ex)
            {
                // The original exception is only logged. Callers receive a MessageException whose
                // text is looked up under the resource key shown, with no inner exception
                // attached.
                LogHelper.Error(ex);
                throw new MessageException(ResourcesHelper.GetValue("_General_AnErrorOccurredWhenAdjustingTheConnectionInformationOfTheVis"));
            }
        }
    }
}
