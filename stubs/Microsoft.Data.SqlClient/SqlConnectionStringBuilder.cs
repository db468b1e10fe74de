// Stand-in for Microsoft.Data.SqlClient.SqlConnectionStringBuilder: the keywords the HUB sets; the stand-in
// connection drops those SQLite does not know.
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
{
    public SqlConnectionStringBuilder()
    {
    }

    public SqlConnectionStringBuilder(string connectionString)
    {
        ConnectionString = connectionString;
    }

    public string ApplicationName
    {
        get => TryGetValue("Application Name", out var value) ? Convert.ToString(value) : string.Empty;
        set => this["Application Name"] = value;
    }

    public int MaxPoolSize
    {
        get => TryGetValue("Max Pool Size", out var value) ? Convert.ToInt32(value) : 100;
        set => this["Max Pool Size"] = value;
    }
}
