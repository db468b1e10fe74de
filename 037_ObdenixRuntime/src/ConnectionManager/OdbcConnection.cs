/*
 * Connections defined only by a connection string, which is serialized through
 * PasswordJsonConverter. GenericOdbcConnection sets the string from its constructor, and Validate
 * rejects a blank one.
 */
using Obdenix.Runtime.Json;
using Newtonsoft.Json;
using System;

namespace Obdenix.Runtime.ConnectionManager
{
    public class GenericOdbcConnection : OdbcConnection
    {
        public GenericOdbcConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }
    public abstract class OdbcConnection : Connection
    {
        private string _connectionString;
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                // Null becomes an empty string, so the whitespace check in Validate also covers an
                // unset value.
                SetProperty(value ?? string.Empty, ref _connectionString, nameof(ConnectionString));
            }
        }

        /// <summary>
        /// Must be called explicitly, because no setter runs this check. It throws
        /// InvalidOperationException for empty or whitespace-only text.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                throw new InvalidOperationException("SourceName not defined for Bridge data source.");
            }
        }
    }
}
