using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using ERPConnect.BW;
using ERPConnect.Classic;
using ERPConnect.Idocs;
using ERPConnect.NW;
using ERPConnect.Queries;
using Wellano.Common;

namespace ERPConnect
{
    public class R3Connection : IR3Connection, IDisposable
    {
        #region Private Fields

        private string host = string.Empty;
        private string messageServer = string.Empty;
        private string sid = string.Empty;
        private string logonGroup = string.Empty;
        private string userName = string.Empty;
        private string password = string.Empty;
        private string logonTicket = string.Empty;
        private string client = string.Empty;
        private string language = string.Empty;
        private SAPEncodingInfo initialEncoding;
        private string logDir = string.Empty;
        private string dynamicAbapCustomFunction = "RFC_ABAP_INSTALL_AND_RUN";
        private string readTableFunctionName;

        internal IClient implementation;
        internal readonly object connectionLock = new object();

        #endregion Private Fields

        #region Connection info

        internal bool MultithreadingEnvironment
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Defines which implementation of the SAP RFC library should be used.
        /// </summary>
        public ClientProtocol Protocol { get; set; }

        public bool IsOpen { get; internal set; }

        /// <summary>
        /// Only to be used for backwards compatibility. The connection string may not contain all necessary
        /// information.
        /// </summary>
        [Obsolete("Only to be used for backwards compatibility")]
        string ConnectionString { get; set; }

        /// <summary>
        /// name/IP of the SAP system
        /// </summary>
        public string Host
        {
            get
            {
                return this.host;
            }
            set
            {
                // Setters for text settings turn null into an empty string and trim, so getters
                // never return null.
                this.host = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// for connecting via SAP router, SAProuter String in the format /H/router.example/S/3299/H/sapserver.example
        /// </summary>
        public string SAProuterString { get; set; }

        /// <summary>
        /// use Web Socket RFC instead of classical SAP protocol
        /// </summary>
        public bool UsesWebSocket { get; set; }

        /// <summary>
        /// name/IP of the Web Dispatcher or ICM
        /// </summary>
        public string WebSocketHost { get; set; }

        /// <summary>
        /// port of the Web Dispatcher or ICM
        /// </summary>
        public ushort WebSocketPort { get; set; }

        public TlsSettings TlsSettings { get; set; }

        /// <summary>
        /// number of the SAP system
        /// </summary>
        public int SystemNumber { get; set; }

        /// <summary>
        /// Only for internal use.
        /// Indicates whether a connection should use Loadbalancing or not
        /// </summary>
        public bool UsesLoadBalancing { get; set; }

        /// <summary>
        /// name/IP of the message service
        /// </summary>
        public string MessageServer
        {
            get
            {
                return this.messageServer;
            }
            set
            {
                this.messageServer = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        public string MessageServerService { get; set; }

        /// <summary>
        /// System ID of the SAP-System (3 characters)
        /// </summary>
        public string SID
        {
            get
            {
                return this.sid;
            }
            set
            {
                this.sid = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// Name of the system group for load balancing.
        /// </summary>
        public string LogonGroup
        {
            get
            {
                return this.logonGroup;
            }
            set
            {
                this.logonGroup = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// the SAP user
        /// </summary>
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// For user impersonation with certificate-based logon
        /// </summary>
        public string AliasUser { get; set; }

        /// <summary>
        /// Password for the SAP user
        /// </summary>
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                // Password and ticket are not trimmed, since spaces may be significant.
                this.password = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// logon ticket from SSO process (Single Sign On)
        /// </summary>
        public string LogonTicket
        {
            get
            {
                return this.logonTicket;
            }
            set
            {
                this.logonTicket = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        /// <summary>
        /// Secure Network Communication Settings
        /// </summary>
        public SNCSettings SNCSettings { get; set; }

        /// <summary>
        /// for X509 certificate based logon
        /// </summary>
        public X509Certificate2 X509Certificate { get; set; }

        /// <summary>
        /// SAP client entry
        /// </summary>
        public string Client
        {
            get
            {
                return this.client;
            }
            set
            {
                this.client = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// the SAP language entry
        /// </summary>
        public string Language
        {
            get
            {
                return this.language;
            }
            set
            {
                this.language = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// Startet die SAP Logon Oberflaeche, um das Anmelden zu erleichzern (falls Connection explizit mit Open() geoeffnet
        /// wird)
        /// </summary>
        public bool UseGui { get; set; }

        /// <summary>
        /// Gets the endianness and the character encoding of the SAP server, can only be set to non-zero when
        /// connected to a SAP system running in Unicode mode
        /// </summary>
        public SAPEncodingInfo SAPEncodingInfo { get; internal set; }

        /// <summary>
        /// Set this only in those rare cases where you would like to open a connection in a specific endianness
        /// and character encoding, for example when using logon tickets / RFC trusted systems. In those cases the
        /// backwards compatibility settings of ERPConnect for .Net are in the way. A RFC trusted system for example
        /// cannot be opened using a logon ticket. Instead set InitialEncoding = SAPEncodingInfo.DefaultBigEndian after
        /// creating the R3Connection object but prior to calling Open(). Then you can open a connection using a logon
        /// ticket. This property can only be set if the underlying C library is NWRFC, otherwise a
        /// System.InvalidOperationException is thrown. When the connection is opened this is the default value used
        /// for SAPEncodingInfo. If it is set to SAPEncodingInfo.DefaultLittleEndian the property is reset to null
        /// which means no initial encoding setting is applied.
        /// </summary>
        public SAPEncodingInfo InitialEncoding
        {
            get
            {
                return this.initialEncoding ?? SAPEncodingInfo.DefaultLittleEndian;
            }
            // Setting a non-null value requires NWRFC, so set Protocol before InitialEncoding.
            // Null or any value with the DefaultLittleEndian code page is stored as null, and the
            // getter then reports DefaultLittleEndian again.
            set
            {
                // if someone wants to set an initial encoding, this probably means they are using RFC trusted systems
                // which are only available with NWRFC
                if (value != null && ClientProtocol.NWRFC != Protocol)
                {
                    throw new InvalidOperationException("Only supported for NWRFC");
                }

                // if and only if the value is DefaultLittleEndian will the initialEncoding simply be null
                if (value == null || SAPEncodingInfo.DefaultLittleEndian.SAPCodepage == value.SAPCodepage)
                {
                    this.initialEncoding = null;
                }
                else
                {
                    this.initialEncoding = value;
                }
            }
        }

        /// <summary>
        /// indicates whether the connection uses a double-byte character set encoding
        /// </summary>
        public bool IsUnicode
        {
            get
            {
                // This reads SAPEncodingInfo, which the constructor initialises to
                // DefaultLittleEndian. Setting it to null internally would make this and Codepage
                // throw.
                return this.SAPEncodingInfo.TwoBytesPerCharacter;
            }
        }

        /// <summary>
        /// indicates the code page of the connection as defined by the SAP RFC library
        /// </summary>
        public string Codepage
        {
            get
            {
                return this.SAPEncodingInfo.SAPCodepage.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SAP Kernel Version(r3Name@kernelRelease@codepage)
        /// </summary>
        public string KernelRelease { get; internal set; }

        /// <summary>
        /// SAP Release des angebundenen Systems
        /// </summary>
        public string PartnerRelease { get; internal set; }

        /// <summary>
        /// Cpic Conversation ID
        /// </summary>
        public string CpicConversationId { get; internal set; }

        /// <summary>
        /// If set to false, a RfcGetSystemInfo call is needed for Unicode Enabling, i.e. to find out whether
        /// the connection is Unicode or not, Default=false
        /// </summary>
        public bool SkipGetSystemInfo { get; set; }

        /// <summary>
        /// Indicates whether the delta manager is turned on.
        /// </summary>
        public bool? UseDeltaManager { get; set; }

        #endregion Connection info

        #region Logging

        public bool Logging
        {
            get
            {
                return this.TraceLevel != TraceLevel.Off;
            }
            // Logging is a view over TraceLevel. Setting true selects Full, and any level other
            // than Off reads back as true.
            set
            {
                this.TraceLevel = value ? TraceLevel.Full : TraceLevel.Off;
            }
        }

        public TraceLevel TraceLevel { get; set; }

        /// <summary>
        /// Das Verzeichnis zur Speicherung der Logdateien.Diese werden BENUTZERÜBERGREIFEND angelegt. Z.B. logs\ BENUTZER.log
        /// </summary>
        public string LogDir
        {
            get
            {
                return this.logDir ?? string.Empty;
            }

            // An empty, whitespace-only or non-existent directory is stored as null and read back
            // as empty. Valid paths get a trailing backslash, so "C:\logs" becomes "C:\logs\".
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.logDir = null;
                    return;
                }

                value = value.Trim();

                if (string.IsNullOrEmpty(value) || !Directory.Exists(value))
                {
                    this.logDir = null;
                    return;
                }

                if (!value.EndsWith("\\", StringComparison.Ordinal))
                {
                    value += "\\"; // needed to look for strLogdir during runtime
                }

                this.logDir = value;
            }
        }

        #endregion Logging

        #region Extended

        /// <summary>
        /// Sets a custom function module to use when reading a table dynamically.
        /// This function module must support all functionality by the BAPI_GET_TABLEDEFINITION and the RFC_READ_TABLE modules
        /// </summary>
        public string DynamicABAPCustomFunction
        {
            get
            {
                return this.dynamicAbapCustomFunction;
            }
            set
            {
                // Stored trimmed and upper-cased; null or empty becomes an empty string, not the
                // default function name.
                this.dynamicAbapCustomFunction = string.IsNullOrEmpty(value) ? string.Empty : value.Trim().ToUpperInvariant();
            }
        }

        /// <summary>
        /// Auto-load necessary RFC functions prior to the execution of any function by the Connection object.
        /// This considerably speeds up the call how (from nearly a second to about 70 milliseconds of the first call).
        /// </summary>
        public bool CacheMetadata { get; set; }

        /// <summary>
        /// Gets or sets the ABAP function module that should be used for reading table contents. This function module
        /// must support all functionality provided by the standard ABAP function module RFC_READ_TABLE.
        /// Can be "RFC_READ_TABLE" or your function module for tables that cannot be read with standard RFC_READ_TABLE,
        /// for e.g. (SAP BW) - table RSUMSELVAR
        /// </summary>
        /// <value>The ABAP Function module name for reading the table data.</value>
        public string ReadTableFunctionName
        {
            get
            {
                return this.readTableFunctionName ?? "RFC_READ_TABLE";
            }

            set
            {
                // The default name is stored as null, so the getter keeps returning
                // "RFC_READ_TABLE". The comparison is ordinal, so "rfc_read_table" is stored
                // upper-cased through StringHelper instead.
                this.readTableFunctionName = "RFC_READ_TABLE".Equals(value, StringComparison.Ordinal)
                    ? null
                    : StringHelper.ToUpperTrimNull(value);
            }
        }

        #endregion Extended

        /// <summary>
        /// Validation is ordered: protocol/WebSocket and load-balancing/WebSocket conflicts throw
        /// at once, and the missing-value checks are then collected into one message.
        /// </summary>
        private void CheckLogonProperties()
        {
            if (ClientProtocol.Classic == this.Protocol && this.UsesWebSocket)
            {
                throw new NotSupportedException("Cannot use WebSocket RFC with classic RFC library");
            }

            var invalidProperties = new StringBuilder();

            if (this.UsesWebSocket && this.UsesLoadBalancing)
            {
                throw new InvalidOperationException("Cannot simultaneously use load balancing and WebSocket RFC");
            }

            if (this.UsesWebSocket)
            {
                if (string.IsNullOrEmpty(this.WebSocketHost))
                {
                    invalidProperties.Append("WebSocketHost, ");
                }

                if (this.WebSocketPort == 0)
                {
                    invalidProperties.Append("WebSocketPort, ");
                }
            }
            else if (this.UsesLoadBalancing)
            {
                if (string.IsNullOrEmpty(this.MessageServer))
                {
                    invalidProperties.Append("MessageServer, ");
                }

                if (string.IsNullOrEmpty(this.SID))
                {
                    invalidProperties.Append("SID, ");
                }

                if (string.IsNullOrEmpty(this.LogonGroup))
                {
                    invalidProperties.Append("LogonGroup, ");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.Host))
                {
                    invalidProperties.Append("Host, ");
                }
            }

            // Credentials are only required when neither a logon ticket nor an X509 certificate is
            // set. With SNC enabled only a partner name is needed. Otherwise a user or alias user
            // is needed, and a password unless TLS client-certificate logon is on.
            if (string.IsNullOrEmpty(this.LogonTicket) && this.X509Certificate == null)
            {
                if (this.SNCSettings?.Enabled == true)
                {
                    if (string.IsNullOrEmpty(this.SNCSettings.PartnerName))
                    {
                        invalidProperties.Append("SNCSettings.PartnerName, ");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this.UserName) && string.IsNullOrEmpty(this.AliasUser))
                    {
                        invalidProperties.Append("UserName, ");
                    }

                    if (this.TlsSettings?.ClientCertificateLogon != true && string.IsNullOrEmpty(this.Password))
                    {
                        invalidProperties.Append("Password, ");
                    }
                }
            }

            // Each missing name is appended with ", ", so the last two characters are cut off. For
            // example "Host, UserName, " becomes "Host, UserName".
            var len = invalidProperties.Length;
            if (len > 0)
            {
                throw new InvalidParameterException("The following properties have invalid values: " + invalidProperties.ToString(0, len - 2));
            }
        }

        #region Clone

        /// <summary>
        /// Erzeugt ein Duplikat der vorhandenen Connection für Multithreading
        /// </summary>
        public R3Connection Clone()
        {
            // Settings are copied one by one. The certificate, encoding info and TLS settings are
            // new objects, and the SNC values are copied into the clone's own SNCSettings
            // instance. Runtime state such as IsOpen, the implementation and the cache is not
            // copied.
            var clone = new R3Connection();
            try
            {
                clone.ConnectionString = this.ConnectionString;
                clone.CacheMetadata = this.CacheMetadata;
                clone.Client = this.Client;
                clone.DynamicABAPCustomFunction = this.DynamicABAPCustomFunction;
                clone.Host = this.Host;
                clone.Language = this.Language;
                clone.LogDir = this.LogDir;
                clone.Logging = this.Logging;
                clone.LogonGroup = this.LogonGroup;
                clone.MessageServer = this.MessageServer;
                clone.MessageServerService = this.MessageServerService;
                clone.SAProuterString = this.SAProuterString;
                clone.Password = this.Password;
                clone.LogonTicket = this.LogonTicket;
                clone.Protocol = this.Protocol;
                var leObj = this.SAPEncodingInfo;
                clone.SAPEncodingInfo = leObj == null ? null : new SAPEncodingInfo(leObj);
                clone.SID = this.SID;
                clone.SkipGetSystemInfo = this.SkipGetSystemInfo;
                // This assumes both SNCSettings are non-null. The constructor sets one, but the
                // SNC constructor can pass in null.
                clone.SNCSettings.Enabled = this.SNCSettings.Enabled;
                clone.SNCSettings.LibraryPath = this.SNCSettings.LibraryPath;
                clone.SNCSettings.Mechanism = this.SNCSettings.Mechanism;
                clone.SNCSettings.PartnerName = this.SNCSettings.PartnerName;
                clone.SNCSettings.OwnName = this.SNCSettings.OwnName;
                clone.SNCSettings.QualityOfProtection = this.SNCSettings.QualityOfProtection;
                clone.SystemNumber = this.SystemNumber;
                clone.UseGui = this.UseGui;
                clone.UserName = this.UserName;
                clone.UsesLoadBalancing = this.UsesLoadBalancing;
                var oCert = this.X509Certificate;
                clone.X509Certificate = oCert == null ? null : new X509Certificate2(this.X509Certificate);
                var leTls = this.TlsSettings;
                if (leTls != null)
                {
                    clone.TlsSettings = new TlsSettings
                    {
                        IsEnabled = leTls.IsEnabled,
                        TrustAll = leTls.TrustAll,
                        ClientCertificateLogon = leTls.ClientCertificateLogon,
                        ClientPse = leTls.ClientPse,
                        CryptoLibrary = leTls.CryptoLibrary
                    };
                }

                clone.UsesWebSocket = this.UsesWebSocket;
                clone.WebSocketHost = this.WebSocketHost;
                clone.WebSocketPort = this.WebSocketPort;

                clone.AliasUser = this.AliasUser;
            }
            catch
            {
                // If copying fails part-way, the partly built clone is disposed before rethrowing.
                clone.Dispose();
                throw;
            }

            return clone;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The defaults here are NWRFC, little-endian encoding and an empty SNCSettings. The other
        /// constructors chain to this one first.
        /// </summary>
        public R3Connection()
        {
            this.SNCSettings = new SNCSettings();
            this.SAPEncodingInfo = SAPEncodingInfo.DefaultLittleEndian;
            this.Protocol = ClientProtocol.NWRFC;
        }

        /// <summary>
        /// Erstellt einen R3 Connection Objekt durch Auswertung einer übergebenen Connection-String
        /// </summary>
        /// <param name="connectionString"></param>
        [Obsolete("Only to be used for backwards compatibility")]
        internal R3Connection(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="R3Connection"/> class.
        /// </summary>
        /// <param name="host">The SAP-System Host</param>
        /// <param name="systemNumber">The SAP-System number</param>
        /// <param name="userName">The user name used to log in</param>
        /// <param name="password">The password of the user</param>
        /// <param name="language">The login language</param>
        /// <param name="client">The login client</param>
        public R3Connection(string host, int systemNumber, string userName, string password, string language, string client)
            : this()
        {
            this.Host = host;
            this.SystemNumber = systemNumber;
            this.Language = language;
            this.Client = client;
            this.UserName = userName;
            this.Password = password;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="R3Connection"/> class for SNC logon.
        /// </summary>
        /// <param name="host">The SAP-System Host</param>
        /// <param name="systemNumber">The SAP-System number</param>
        /// <param name="sncSettings">The SNC settings</param>
        /// <param name="language">The login language</param>
        /// <param name="client">The login client</param>
        public R3Connection(string host, int systemNumber, SNCSettings sncSettings, string language, string client)
            : this()
        {
            this.Host = host;
            this.SystemNumber = systemNumber;
            this.Language = language;
            this.Client = client;
            // The caller's SNCSettings instance is stored as given, not copied.
            this.SNCSettings = sncSettings;
        }
        #endregion

        #region Connection

        public static string GetConnectionStringParameterValue(string connectionString, string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentException("Can't be null or empty", "parameterName");
            }

            // Lookup here ignores case and returns the first match, whereas ParseConnectionString
            // matches keys case-sensitively and lets a later duplicate overwrite an earlier one. A
            // missing key gives an empty string, not null.
            foreach (var pair in ToParameters(connectionString))
            {
                if (parameterName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }

            return string.Empty;
        }

        internal static IEnumerable<KeyValuePair<string, string>> ToParameters(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                yield break;
            }

            // Hand-written state machine over the connection string. Pairs are separated by
            // whitespace, a key runs up to '=', and a value is either bare (ends at whitespace or
            // end of input) or double-quoted with backslash escapes. For example, `USER=abc
            // PASSWD="a\"b" LANG=` yields USER=abc, PASSWD=a"b and LANG with an empty value.
            var currentState = 0; // 0 == KeyFind, 1 == KeyStart, 2 == ValueFindOrQuote, 3 == ValueNoQuote, 4 == ValueQuote, 5 == Escape
            var count = connectionString.Length;
            var start = 0;
            string key = null;
            var quotedValue = new StringBuilder(32);
            for (var i = 0; count > i; i++)
            {
                var c = connectionString[i];

                switch (currentState)
                {
                    case 0:
                        if (!char.IsWhiteSpace(c))
                        {
                            start = i;
                            currentState = 1;
                        }
                        break;

                    case 1:
                        // Keys may not contain whitespace, so "US ER=x" throws instead of being
                        // read as two tokens.
                        if (char.IsWhiteSpace(c))
                        {
                            throw new ArgumentException("whitespace in key", "connectionString");
                        }

                        if ('=' == c)
                        {
                            key = connectionString.Substring(start, i - start);
                            currentState = 2;
                        }
                        break;

                    // A key followed directly by whitespace or end of input yields an empty value.
                    // It is not an error, and the pair is still reported.
                    case 2:
                        if (char.IsWhiteSpace(c))
                        {
                            yield return new KeyValuePair<string, string>(key, string.Empty);
                            currentState = 0;
                        }
                        else if ('"' == c)
                        {
                            start = i + 1;
                            currentState = 4;
                        }
                        else
                        {
                            start = i;
                            currentState = 3;
                        }

                        break;

                    case 3:
                        if (char.IsWhiteSpace(c))
                        {
                            yield return new KeyValuePair<string, string>(key, connectionString.Substring(start, i - start));
                            currentState = 0;
                        }

                        break;

                    // Inside quotes, text is copied in runs from start up to each backslash or the
                    // closing quote instead of char by char. quotedValue is cleared after each
                    // yield so it can be reused for the next quoted value.
                    case 4:
                        if ('"' == c)
                        {
                            if (start < i)
                            {
                                quotedValue.Append(connectionString, start, i - start);
                            }

                            yield return new KeyValuePair<string, string>(key, quotedValue.ToString());
                            quotedValue.Length = 0;
                            currentState = 0;
                        }
                        else if ('\\' == c)
                        {
                            if (start < i)
                            {
                                quotedValue.Append(connectionString, start, i - start);
                            }

                            currentState = 5;
                        }

                        break;

                    // Escape state. Only \" and \\ collapse to the second character; any other
                    // escaped character keeps its backslash, so "a\nb" stays the four characters
                    // a, \, n, b. start is moved past the escaped character so the next bulk
                    // append in state 4 does not copy it twice.
                    case 5:
                        if ('"' != c && '\\' != c)
                        {
                            quotedValue.Append('\\');
                        }

                        quotedValue.Append(c);
                        start = i + 1;
                        currentState = 4;
                        break;

                    default:
                        throw new ERPException("invalid state: " + currentState.ToString(CultureInfo.InvariantCulture));
                }
            }

            // After the loop the state tells how the input ended. A pending bare or empty value is
            // still yielded, while a dangling key, an open quote or an open escape throws. Because
            // this is an iterator, these exceptions surface only while the caller is enumerating,
            // not at the call.
            switch (currentState)
            {
                case 1:
                    throw new ArgumentException("Can't end with key", "connectionString");

                case 2:
                    yield return new KeyValuePair<string, string>(key, string.Empty);
                    break;
                case 3:
                    yield return new KeyValuePair<string, string>(key, connectionString.Substring(start, count - start));
                    break;

                case 4:
                    throw new ArgumentException("Can't end inside quoted value", "connectionString");
                case 5:
                    throw new ArgumentException("Can't end inside escape sequence", "connectionString");
                default:
                    throw new ERPException("invalid state: " + currentState.ToString(CultureInfo.InvariantCulture));

                case 0:
                    yield break;
            }
        }

        /// <summary>
        /// Creates a connection from the connection string.
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        /// <returns>the created connection object</returns>
        public static R3Connection FromConnectionString(string connectionString)
        {
            var connection = new R3Connection();
            connection.ParseConnectionString(connectionString);
            return connection;
        }

        /// <summary>
        /// Parses a connection string and sets the relevant connection properties. This parsing is performed
        /// lazily, i.e. only overwriteing previous settings if the corresponding parameter is found in the
        /// passed in connection string. Therefore, this method should be called before explicitly setting properties
        /// when you wish to set explicit properties in addition to the connection string.
        /// Parsing is performed in ordinal case-sensitive comparison.
        /// </summary>
        /// <param name="connectionString">Connection string to parse</param>
        public void ParseConnectionString(string connectionString)
        {
            foreach (var pair in ToParameters(connectionString))
            {
                var strValue = pair.Value;
                // Keys are matched case-sensitively and unknown keys are ignored. Flags are true
                // only for the exact value "1".
                switch (pair.Key)
                {
                    case "SNC_MODE":
                        if (this.SNCSettings == null)
                        {
                            this.SNCSettings = new SNCSettings();
                        }

                        this.SNCSettings.Enabled = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "SNC_LIB":
                        if (this.SNCSettings == null)
                        {
                            this.SNCSettings = new SNCSettings();
                        }

                        this.SNCSettings.LibraryPath = strValue;
                        break;

                    case "SNC_PARTNERNAME":
                        if (this.SNCSettings == null)
                        {
                            this.SNCSettings = new SNCSettings();
                        }

                        this.SNCSettings.PartnerName = strValue;
                        break;

                    case "SNC_MYNAME":
                        if (this.SNCSettings == null)
                        {
                            this.SNCSettings = new SNCSettings();
                        }

                        this.SNCSettings.OwnName = strValue;
                        break;

                    case "SNC_QOP":
                        if (this.SNCSettings == null)
                        {
                            this.SNCSettings = new SNCSettings();
                        }

                        // NumberStyles.None rejects signs and surrounding whitespace, so " 1" or
                        // "-1" throws.
                        if (!int.TryParse(strValue, NumberStyles.None, CultureInfo.InvariantCulture, out var qop))
                        {
                            throw new InvalidParameterException("Can't parse SNC_QOP");
                        }

                        this.SNCSettings.QualityOfProtection = (SNCQualityOfProtection)qop;
                        break;

                    case "X509CERT":
                        try
                        {
                            // Any decode or certificate error is replaced by
                            // InvalidParameterException, and the original exception is dropped.
                            this.X509Certificate = new X509Certificate2(Convert.FromBase64String(strValue));
                        }
                        catch
                        {
                            throw new InvalidParameterException("Can't parse X509CERT");
                        }

                        break;

                    case "USER":
                        this.UserName = strValue;
                        break;

                    case "PASSWD":
                        this.Password = strValue;
                        break;

                    case "LANG":
                        this.Language = strValue;
                        break;

                    case "CLIENT":
                        this.Client = strValue;
                        break;

                    // MSHOST, ASHOST and WSHOST each switch the connection mode, so whichever
                    // appears last in the string decides the mode.
                    case "MSHOST":
                        this.MessageServer = strValue;
                        this.UsesLoadBalancing = true;
                        this.UsesWebSocket = false;
                        break;

                    case "MSSERV":
                        this.MessageServerService = strValue;
                        break;

                    case "R3NAME":
                        this.SID = strValue;
                        break;

                    case "GROUP":
                        this.LogonGroup = strValue;
                        break;

                    case "ASHOST":
                        this.Host = strValue;
                        this.UsesLoadBalancing = false;
                        this.UsesWebSocket = false;
                        break;

                    case "SYSNR":
                        if (!int.TryParse(strValue, NumberStyles.None, CultureInfo.InvariantCulture, out var sysnr))
                        {
                            throw new InvalidParameterException("Can't parse SYSNR");
                        }

                        this.SystemNumber = sysnr;
                        break;

                    case "WSHOST":
                        this.WebSocketHost = strValue;
                        this.UsesLoadBalancing = false;
                        this.UsesWebSocket = true;
                        break;

                    case "WSPORT":
                        if (!ushort.TryParse(strValue, NumberStyles.None, CultureInfo.InvariantCulture, out var wsport))
                        {
                            throw new InvalidParameterException("Can't parse WSPORT");
                        }

                        this.WebSocketPort = wsport;
                        break;

                    case "USE_TLS":
                        if (TlsSettings == null)
                        {
                            TlsSettings = new TlsSettings();
                        }

                        TlsSettings.IsEnabled = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "TLS_TRUST_ALL":
                        if (TlsSettings == null)
                        {
                            TlsSettings = new TlsSettings();
                        }

                        TlsSettings.TrustAll = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "TLS_CLIENT_PSE":
                        if (TlsSettings == null)
                        {
                            TlsSettings = new TlsSettings();
                        }

                        TlsSettings.ClientPse = strValue;
                        break;

                    case "TLS_CLIENT_CERTIFICATE_LOGON":
                        if (TlsSettings == null)
                        {
                            TlsSettings = new TlsSettings();
                        }

                        TlsSettings.ClientCertificateLogon = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "USE_SAPGUI":
                        this.UseGui = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "TRACE":
                        this.Logging = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "DELTA":
                        this.UseDeltaManager = "1".Equals(strValue, StringComparison.Ordinal);
                        break;

                    case "SAPROUTER":
                        this.SAProuterString = strValue;
                        break;
                }
            }
        }

        public string ToConnectionString()
        {
            // The load-balancing flag decides which host parameters the generated string contains.
            return ClassicClient.MakeConnectionString(this, this.UsesLoadBalancing, null);
        }

        /// <summary>
        /// Helper method for making connection string
        /// </summary>
        /// <param name="connectionStringBuilder">The string to append to</param>
        /// <param name="parameterName">Parameter name</param>
        /// <param name="parameterValue">Parameter value</param>
        public static void AppendToConnectionString(StringBuilder connectionStringBuilder, string parameterName,
            object parameterValue)
        {
            ClassicClient.AppendToConnectionString(connectionStringBuilder, parameterName, parameterValue);
        }

        private void SetImplementation()
        {
            switch (this.Protocol)
            {
                case ClientProtocol.NWRFC:
                    // Switching protocol disposes the old client before the new one is created.
                    if (!(this.implementation is NwClient))
                    {
                        this.implementation?.Dispose();
                        this.implementation = new NwClient(this);
                    }
                    break;

                case ClientProtocol.Classic:
                    if (!(this.implementation is ClassicClient))
                    {
                        this.implementation?.Dispose();
                        this.implementation = new ClassicClient(this);
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Opens a connection to the SAP-System using the set properties.
        /// </summary>
        /// <exception cref="ERPException">Thrown if an error occurred.</exception>
        public void Open()
        {
            // This flag is true when ConnectionString is empty. In that case the logon properties
            // are validated and used; otherwise the raw ConnectionString is passed to Connect. The
            // SNC library path is only taken from SNCSettings in the first case.
            var connectionStringMode = string.IsNullOrEmpty(this.ConnectionString);
            var sncLibraryPath = connectionStringMode ? this.SNCSettings?.EffectiveLibraryPath : null;
            // MultithreadingEnvironment always returns true, so connectionLock is always taken
            // here. Open, GetSSOTicket and Close all lock the same object, so Close called from
            // inside Open re-enters the lock on the same thread, which Monitor allows.
            var isMultithreadingEnvironment = this.MultithreadingEnvironment;
            if (isMultithreadingEnvironment)
            {
                Monitor.Enter(this.connectionLock);
            }

            try
            {
                // The SNC library check runs before anything is opened. The finally block records
                // the path even when the open fails.
                Global.CheckIfSncLibraryMatches(sncLibraryPath);

                // An already open session is closed first, so Open can be called again to
                // reconnect with changed settings.
                if (this.IsOpen)
                {
                    this.Close();
                }

                if (!LIC.IsValid())
                {
                    throw new ERPException("Licence is not valid");
                }

                // SetImplementation runs before Connect so that a Protocol change since the last
                // call swaps in the matching client. An existing client of the right type is
                // reused.
                this.SetImplementation();
                if (connectionStringMode)
                {
                    this.CheckLogonProperties();
                    this.implementation.Connect(this.UsesLoadBalancing, this.LogonTicket);
                }
                else
                {
                    this.implementation.Connect(this.ConnectionString);
                }
            }
            catch
            {
                // Any failure, including validation or licence errors, runs Close before
                // rethrowing. Close swallows its own errors, so the original exception is what
                // surfaces.
                this.Close();
                throw;
            }
            finally
            {
                Global.SetSncLibraryIfLoaded(sncLibraryPath);
                if (isMultithreadingEnvironment)
                {
                    Monitor.Exit(this.connectionLock);
                }
            }
        }

        public string GetSSOTicket()
        {
            // Unlike Open, the SNC path is taken unconditionally here, and logon properties are
            // not checked before the ticket is requested.
            var sncLibraryPath = this.SNCSettings?.EffectiveLibraryPath;
            var isMultithreadingEnvironment = this.MultithreadingEnvironment;
            if (isMultithreadingEnvironment)
            {
                Monitor.Enter(this.connectionLock);
            }

            try
            {
                Global.CheckIfSncLibraryMatches(sncLibraryPath);

                // Fetching a ticket closes any open session on this object first, so callers lose
                // an active connection.
                if (this.IsOpen)
                {
                    this.Close();
                }

                if (!LIC.IsValid())
                {
                    throw new ERPException("Licence is not valid");
                }

                this.SetImplementation();
                return this.implementation.RetrieveTicket(this.UsesLoadBalancing);
            }
            catch
            {
                this.Close();
                throw;
            }
            finally
            {
                Global.SetSncLibraryIfLoaded(sncLibraryPath);
                if (isMultithreadingEnvironment)
                {
                    Monitor.Exit(this.connectionLock);
                }
            }
        }

        /// <summary>
        /// SAP Connection schließen
        /// </summary>
        public void Close()
        {
            var isMultithreadingEnvironment = this.MultithreadingEnvironment;
            if (isMultithreadingEnvironment)
            {
                Monitor.Enter(this.connectionLock);
            }
            try
            {
                if (!this.IsOpen)
                {
                    return;
                }

                // Errors from Disconnect are swallowed, and IsOpen is cleared in finally, so after
                // Close the object always reports closed even if the backend call failed.
                this.implementation?.Disconnect();
            }
            catch { }
            finally
            {
                this.IsOpen = false;
                if (isMultithreadingEnvironment)
                {
                    Monitor.Exit(this.connectionLock);
                }
            }
        }

        /// <summary>
        /// Dispose releases the client implementation but does not call Close or take
        /// connectionLock. A later Open creates a new implementation through SetImplementation.
        /// </summary>
        public void Dispose()
        {
            var impl = this.implementation;
            if (impl != null)
            {
                impl.Dispose();
                this.implementation = null;
            }
        }

        #endregion Connection

        #region Caching

        private readonly object cacheLock = new object();
        private readonly SortedList<string, string> functionCache = new SortedList<string, string>();

        /// <summary>
        /// The cache lock is only taken when CacheMetadata is on. Toggling CacheMetadata between
        /// LockCache and UnlockCache would leave the Monitor calls unbalanced, so keep the flag
        /// fixed while a lock is held.
        /// </summary>
        internal void LockCache()
        {
            if (!this.CacheMetadata)
            {
                return;
            }

            Monitor.Enter(this.cacheLock);
        }

        internal void UnlockCache()
        {
            if (!this.CacheMetadata)
            {
                return;
            }

            Monitor.Exit(this.cacheLock);
        }

        internal bool TryLoadFromCache(RFCFunction rfcFunction)
        {
            if (!this.CacheMetadata)
            {
                return false;
            }

            var functionName = rfcFunction.Name;

            // Lookups use the function name with the SortedList's default ordinal comparer, so
            // names differing only in case are separate entries.
            if (this.functionCache.TryGetValue(functionName, out var xml))
            {
                rfcFunction.LoadFromXMLString(xml);
                return true;
            }

            return false;
        }

        internal void SaveToCache(RFCFunction rfcFunction)
        {
            if (!this.CacheMetadata)
            {
                return;
            }

            // SortedList.Add throws on a name that is already present, so callers are expected to
            // check TryLoadFromCache under LockCache before saving.
            this.functionCache.Add(rfcFunction.Name, rfcFunction.SaveToXML());
        }

        #endregion Caching

        #region functions
        /// <summary>
        /// Creates a remote funktion out of the modules meta data.
        /// </summary>
        /// <param name="name">The name of the remote function module.</param>
        /// <returns>An RFCFunction instance.</returns>
        public RFCFunction CreateFunction(string name)
        {
            // Both checks run before any metadata is fetched, so a closed connection fails fast.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("cannot be null or empty", "name");
            }

            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            return RFCFunction.CreateFromDataDictionary(this, name);
        }

        /// <summary>
        /// Creates a BAPI proxy out of the modules meta data.
        /// </summary>
        /// <param name="businessObjectName">Name of the BAPI object</param>
        /// <param name="methodName">Name of the BAPi method</param>
        /// <returns>A BusinessObjectMethod instance.</returns>
        public BusinessObjectMethod CreateBapi(string businessObjectName, string methodName)
        {
            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            return BusinessObjectMethod.CreateFromDataDictionary(this, businessObjectName, methodName);
        }

        /// <summary>
        /// Initializes a query object in an ABAP query.
        /// </summary>
        /// <param name="workSpace">The workspace of the ABAP query.</param>
        /// <param name="userGroup">The user group of the ABAP query.</param>
        /// <param name="queryName">The name of the ABAP query.</param>
        public Query CreateQuery(WorkSpace workSpace, string userGroup,
            string queryName)
        {
            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            // Fields and selections are loaded eagerly, so creating a query costs a round trip.
            var query = new Query(this) { Name = queryName, WorkArea = workSpace, UserGroup = userGroup };
            query.RefreshFieldsAndSelections();
            return query;
        }

        /// <summary>
        /// Returns an initialized BWCube instance based on a SAP BW cube name.
        /// </summary>
        /// <param name="cubeName">The SAP BW cube name.</param>
        /// <example>
        /// R3Connection r3Connection = new R3Connection(...);
        /// BWCube bwCube = r3Connection.CreateBWCube("0SD_C03");
        /// </example>
        /// <returns>An initialized BWCUbe instance.</returns>
        public BWCube CreateBWCube(string cubeName)
        {
            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            var cube = new BWCube(this);

            // The cube definition is loaded at creation, so the cube name must exist on the
            // server.
            cube.CreateCube(cubeName);

            return cube;
        }

        /// <summary>
        /// Executes an RFC function using this connection.
        /// </summary>
        /// <param name="function"></param>
        public void Execute(RFCFunction function)
        {
            // The function is temporarily bound to this connection and its previous connection is
            // restored in finally, even when Execute throws.
            var oldConnection = function.Connection;
            function.Connection = this;

            try
            {
                function.Execute();
            }
            finally
            {
                function.Connection = oldConnection;
            }
        }

        #endregion functions

        #region idoc Functions

        /// <summary>
        /// Liest die Struktur eines Idoc-Types vom SAP-System und liefert dieses als Idoc-Objekt zurück.
        /// </summary>
        /// <param name="idocType">Der Name des Idoctyps im SAP-System</param>
        /// <param name="enhancement">Der Name des Custom-Enhancement (optional)</param>
        /// <returns>Ein Idoc-Objekt mit der Idoc-Struktur</returns>
        public Idoc CreateIdoc(string idocType, string enhancement)
        {
            return this.InternalCreateIdoc(idocType, enhancement, false);
        }

        /// <summary>
        /// Liest die Struktur eines Idoc-Types vom SAP-System und liefert eine Kopie des Idocs (ohne Segmente, lediglich Segmentdefinitionen) zurück
        /// </summary>
        /// <param name="idocType">Der Name des Idoctyps im SAP-System</param>
        /// <param name="enhancement">Der Name des Custom-Enhancement (optional)</param>
        /// <returns>Ein schlankes Idoc-Objekt</returns>
        public Idoc CreateEmptyIdoc(string idocType, string enhancement)
        {
            return this.InternalCreateIdoc(idocType, enhancement, true);
        }

        private Idoc InternalCreateIdoc(string idocType, string enhancement, bool createEmpty)
        {
            // The IDoc type is upper-cased before the lookup. A null idocType throws here.
            idocType = idocType.ToUpperInvariant();

            var rfcFunction = this.CreateFunction("IDOCTYPE_READ_COMPLETE"); //use this Function for ceating an IDoc
            rfcFunction.Exports["PI_IDOCTYP"].ParamValue = idocType;
            rfcFunction.Exports["PI_CIMTYP"].ParamValue = enhancement;

            try
            {
                rfcFunction.Execute();
            }
            catch (ERPException ex)
            {
                // SEGMENT_UNKNOWN is retried once with PI_RELEASE set to four blanks. Any other
                // ABAP exception is wrapped in a new ERPException, and a second failure of the
                // retry propagates unwrapped.
                if (ex.ABAPException.Trim().Equals("SEGMENT_UNKNOWN"))
                {
                    rfcFunction.Exports["PI_RELEASE"].ParamValue = "    ";
                    rfcFunction.Execute();
                }
                else
                {
                    throw new ERPException("Get IDoc failed: " + ex);
                }
            }

            var vHEADER = rfcFunction.Imports["PE_HEADER"].ToStructure();

            var oIDOC = new Idoc(idocType, enhancement)
            {
                Connection = this,
                MANDT = this.client,    //set mandant
                Description = vHEADER["DESCRP"].ToString()   //set Description
            };

            var segments = rfcFunction.Tables["PT_SEGMENTS"];
            var segHash = new Hashtable();
            for (var i = 0; i < segments.RowCount; i++)
            {
                // Rows are assumed to arrive parent-first. A child whose PARPNO has not yet been
                // added to segHash throws below, and a repeated NR makes Hashtable.Add throw.
                if (segments[i, "PARPNO"].ToString() == "0000")//parent segment
                {
                    var oSegment = new IdocSegment();
                    // With createEmpty the segment is built and kept in segHash for field loading
                    // and StoreSegmentForFurtherUse, but it is not attached to the Idoc's segment
                    // tree.
                    if (!createEmpty)
                    {
                        oIDOC.Segments.Add(oSegment);
                    }

                    oSegment.SegmentName = segments[i, "SEGMENTTYP"].ToString();	//get name
                    oSegment.SegmentType = segments[i, "SEGMENTDEF"].ToString(); //get type

                    oSegment.Description = segments[i, "DESCRP"].ToString(); //get description

                    // GRP_OCCMAX and OCCMAX are read as text and only the five characters starting
                    // at index 5 are parsed, so a value of "0000000099" gives 99. A shorter string
                    // makes Substring throw.
                    var maxOccur = Convert.ToInt32(segments[i, "GRP_OCCMAX"].ToString().Substring(5, 5), CultureInfo.InvariantCulture);
                    // A zero group maximum falls back to the segment's own OCCMAX. If that is also
                    // zero the count is forced to 1 below, so MaxOccur is never 0.
                    oSegment.MaxOccur = maxOccur == 0 ? Convert.ToInt32(segments[i, "OCCMAX"].ToString().Substring(5, 5), CultureInfo.InvariantCulture) : maxOccur;//get MaxOccur

                    if (oSegment.MaxOccur == 0)
                        oSegment.MaxOccur = 1;

                    //Add the Element to the tmpHash
                    var segNr = segments[i, "NR"].ToString();
                    segHash.Add(segNr, oSegment);
                }
                else//the segment is a child
                {
                    //get the ParentNumber
                    var parSegNr = segments[i, "PARPNO"].ToString();
                    var segNr = segments[i, "NR"].ToString();
                    var oTmpSetSegment = (IdocSegment)segHash[parSegNr];
                    if (oTmpSetSegment == null)
                    {
                        throw new ERPException("The idoc structure is not valid");
                    }

                    var oCSegment = new IdocSegment();
                    if (!createEmpty)
                    {
                        oTmpSetSegment.ChildSegments.Add(oCSegment);
                    }

                    oCSegment.SegmentName = segments[i, "SEGMENTTYP"].ToString();
                    oCSegment.SegmentType = segments[i, "SEGMENTDEF"].ToString();

                    oCSegment.Description = segments[i, "DESCRP"].ToString();

                    var maxOccur2 = Convert.ToInt32(segments[i, "GRP_OCCMAX"].ToString().Substring(5, 5), CultureInfo.InvariantCulture);
                    oCSegment.MaxOccur = maxOccur2 == 0 ? Convert.ToInt32(segments[i, "OCCMAX"].ToString().Substring(5, 5), CultureInfo.InvariantCulture) : maxOccur2;

                    if (oCSegment.MaxOccur == 0)
                        oCSegment.MaxOccur = 1;

                    //Add the Element to the tmpHash
                    segHash.Add(segNr, oCSegment);
                }
            }

            //now get the Field of the Segments
            var fields = rfcFunction.Tables["PT_FIELDS"];
            var enumerator = segHash.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var segment = (IdocSegment)enumerator.Value;
                for (var i = 0; i < fields.RowCount; i++)
                {
                    // Fields are matched to segments by trimmed segment name. This scans the whole
                    // field table once per segment, so the cost is segments times fields.
                    if (fields[i, "SEGMENTTYP"].ToString().Trim() == segment.SegmentName.Trim())
                    {
                        segment.Fields.Add(
                            fields[i, "FIELDNAME"].ToString(),
                            fields[i, "DESCRP"].ToString(),
                            Convert.ToInt32(fields[i, "EXTLEN"].ToString(), CultureInfo.InvariantCulture),
                            Convert.ToInt32(fields[i, "BYTE_FIRST"].ToString(), CultureInfo.InvariantCulture) - 64,
                            fields[i, "DATATYPE"].ToString(),
                            "");
                    }
                }

                //store the Segment for further use
                oIDOC.StoreSegmentForFurtherUse(segment.Clone());
            }

            return oIDOC;
        }
        #endregion idoc Functions

        #region miscellaneous Functions
        /// <summary> 
        /// Checkt die bestehende Verbindung zum SAP-System
        /// </summary>
        public bool Ping()
        {
            // With no implementation yet, Ping reports false. Any false result also closes the
            // connection.
            var retVal = this.implementation?.Ping() ?? false;
            if (!retVal)
            {
                this.Close();
            }

            return retVal;
        }

        public string CreateTID()
        {
            // CreateTID only makes sure an implementation exists and does not require an open
            // session, unlike ConfirmTID.
            this.SetImplementation();
            return this.implementation.MakeTid();
        }

        public void ConfirmTID(string tid)
        {
            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            this.implementation.ConfirmTid(tid);
        }

        public bool IsSystemEditable()
        {
            if (!this.IsOpen)
            {
                throw new InvalidOperationException("connection is closed");
            }

            var rfcFunction = this.CreateFunction("TR_SYS_PARAMS");

            rfcFunction.Execute();

            // Any value other than "N" counts as editable, including an empty value.
            return rfcFunction.Imports["SYSTEMEDIT"].ParamValue.ToString() != "N";
        }

        public void Log(string message)
        {
            Global.AppendLogEntry(message, this.logDir);
        }

        #endregion
    }
}
