/*
 * Builds name-to-id lookup tables of the scriptable connections held by ConnectionManagerHelper,
 * one entry point per connection kind, nearly all of them delegating to the generic
 * GetConnections. Each table is a SortedDictionary keyed by connection name, so callers get the
 * names in sorted order. A separate lookup resolves an id back to its connection from the full,
 * not only scriptable, list.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.BuildingBlocks
{
    internal static class ConnectionHelper
    {
        public static IDictionary<string, string> GetEthernetIpConnections() =>
            GetConnections<EthernetIpConnectionInfo>();

        public static IDictionary<string, string> GetBeckhoffConnections() =>
            GetConnections<BeckhoffConnectionInfo>();

        public static IDictionary<string, string> GetMicrosoftGraphConnection() =>
            GetConnections<MicrosoftGraphConnectionInfo>();

        public static IDictionary<string, string> GetUrlResourceConnections() =>
            GetConnections<UrlResourceConnectionInfo>();

        public static IDictionary<string, string> GetMailConnections() =>
            GetConnections<MailConnectionInfo>();

        public static IDictionary<string, string> GetModbusConnections() =>
            GetConnections<ModbusConnectionInfo>();

        public static IDictionary<string, string> GetMqttConnections() =>
            GetConnections<MqttConnectionInfo>();

        public static IDictionary<string, string> GetOpcUaConnections() =>
            GetConnections<OpcUaConnectionInfo>();

        public static IDictionary<string, string> GetS7Connections() =>
            GetConnections<S7ConnectionInfo>();

        public static IDictionary<string, string> GetSqlServerConnections() =>
            GetConnections<SqlServerConnectionInfo>();

        public static IDictionary<string, string> GetOracleConnections() =>
            GetConnections<OracleConnectionInfo>();

        public static IDictionary<string, string> GetOdbcConnections()
        {
            // Oracle connections are removed before the OfType pass, so any Oracle connection that
            // is also an OdbcConnectionInfo is left out of the ODBC list.
            var allConnections = ConnectionManagerHelper.GetAllScriptable().Where(c => !(c is OracleConnectionInfo));

            SortedDictionary<string, string> dict = new SortedDictionary<string, string>();
            if (allConnections != null)
            {
                foreach (OdbcConnectionInfo info in allConnections.OfType<OdbcConnectionInfo>())
                {
                    // Names must be unique keys, so when two connections share a name only the
                    // first one enumerated is kept.
                    if (!dict.ContainsKey(info.Name))
                    {
                        dict.Add(info.Name, info.Id);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// OfType matches T and any subclass of T, so a base type pulls in every derived kind. If
        /// GetAllScriptable returns null, the result is an empty dictionary. For example,
        /// connections "Line1"/"a" then "Line1"/"b" give {"Line1": "a"}.
        /// </summary>
        public static IDictionary<string, string> GetConnections<T>() where T : ConnectionInfo
        {
            var allConnections = ConnectionManagerHelper.GetAllScriptable();

            SortedDictionary<string, string> dict = new SortedDictionary<string, string>();
            if (allConnections != null)
            {
                foreach (T info in allConnections.OfType<T>())
                {
                    if (!dict.ContainsKey(info.Name))
                    {
                        dict.Add(info.Name, info.Id);
                    }
                }
            }
            return dict;
        }

        public static ConnectionInfo GetConnectionById(string id)
        {
            // Returns null when no connection has this id. The comparison is exact and
            // case-sensitive.
            return ConnectionManagerHelper.GetAll().FirstOrDefault(x => x.Id == id);
        }
    }
}
