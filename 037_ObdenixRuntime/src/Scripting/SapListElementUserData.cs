/*
 * Exposes a SAP list element's connection settings and query fields to Lua as properties. Getters
 * return an empty string when the element, its connection or the required connection type is
 * missing. Uri is written only on gateway connections, and most other connection setters only on
 * direct RFC connections; otherwise they log an error. EntitySet and XqlStatement are stored on
 * the element itself, not on its connection. GetConnection builds a separate SapConnectionUserData
 * from a direct RFC connection's settings, so a script can run its own XtractQL statements.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;

namespace Obdenix.Runtime.Scripting
{
    public class SapListElementUserData : ReloadableListElementUserData<SapListElement>
    {
        [MoonSharpVisible(true)]
        public string Uri
        {
            get
            {
                // Only gateway connections have a Uri, so a direct RFC connection yields an empty
                // string.
                return (Value?.Connection as SapGatewayConnection)?.Uri ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapGatewayConnection connection)
                {
                    connection.Uri = value;
                }
                else
                {
                    Log.Error("Could not find gateway credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string Client
        {
            get
            {
                // Reads through the base connection type, so it works for any connection. The
                // setter, however, only writes direct RFC connections and ignores any other type
                // without logging.
                return Value?.Connection?.Client ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.Client = value;
                }
            }
        }

        [MoonSharpVisible(true)]
        public string UserName
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.UserName ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.UserName = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string Password
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.Password ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.Password = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string Language
        {
            get
            {
                // Like Client and AccessType, this getter reads any connection type, while the
                // setter accepts only direct RFC connections.
                return Value?.Connection?.Language ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.Language = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string EntitySet
        {
            get
            {
                // Stored on the list element rather than its connection, so it works with either
                // connection type.
                return Value.EntitySet ?? string.Empty;
            }
            set
            {
                Value.EntitySet = value;
            }
        }

        [MoonSharpVisible(true)]
        public string AccessType
        {
            get
            {
                return Value?.Connection?.AccessType ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.AccessType = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string AppServer
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.AppServer ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.AppServer = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string SystemNumber
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.SystemNumber ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.SystemNumber = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string MessageServer
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.MessageServer ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.MessageServer = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        /// <summary>
        /// Unlike most neighbouring properties, LogonGroup and SID carry no MoonSharpVisible
        /// attribute.
        /// </summary>
        public string LogonGroup
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.LogonGroup ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.LogonGroup = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        public string SID
        {
            get
            {
                return (Value?.Connection as SapDirectRfcConnection)?.SID ?? string.Empty;
            }
            set
            {
                if (Value?.Connection is SapDirectRfcConnection connection)
                {
                    connection.SID = value;
                }
                else
                {
                    Log.Error("Could not find rfc credentials: " + (Value?.Name ?? string.Empty) + " (SapList)");
                }
            }
        }

        [MoonSharpVisible(true)]
        public string XqlStatement
        {
            get
            {
                // The statement text lives on the element itself; a null value is reported to
                // scripts as an empty string.
                return Value.XqlStatement ?? string.Empty;
            }
            set
            {
                Value.XqlStatement = value;
            }
        }

        public SapListElementUserData(SapListElement value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        private DynValue GetConnection()
        {
            // Gateway connections are rejected outright, because only direct RFC settings can be
            // turned into an R3Connection.
            if (Value.Connection is SapGatewayConnection connection)
            {
                throw new Exception("Can not handle gateway connections from script.");
            }

            if (Value.Connection is SapDirectRfcConnection directConnection)
            {
                // Only six settings are copied, so MessageServer, LogonGroup, SID and AccessType
                // do not reach the new wrapper. Each call creates a new R3Connection that is
                // independent of the element.
                return UserData.Create(new SapConnectionUserData(directConnection.AppServer, directConnection.SystemNumber, directConnection.UserName, directConnection.Password, directConnection.Language, directConnection.Client));
            }
            else
            {
                // Reached when there is no connection or when it is neither a gateway nor a direct
                // RFC connection.
                throw new NullReferenceException("Could not access SAP connection.");
            }
        }
    }
}
