/*
 * Connection type that keeps only a connection string, passed to its constructor; null becomes
 * empty.
 */
using Obdenix.Runtime.Json;
using Newtonsoft.Json;

namespace Obdenix.Runtime.ConnectionManager
{
    public class OracleConnection : OdbcConnection
    {
        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }
}
