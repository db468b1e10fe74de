// Stand-in for the SQL Server behind the EF Core SQL Server provider: every connection the context opens gets the SQL
// Server built-in functions and the schemas the HUB names (see SqlServerStandIn). The database starts as the HUB's
// setup leaves it, empty: the HUB's update scripts create its schema.
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore;

internal sealed class SqlServerStandInConnectionInterceptor : DbConnectionInterceptor
{
    internal static readonly SqlServerStandInConnectionInterceptor Instance = new();

    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) => SqlServerStandIn.PrepareConnection((SqliteConnection)connection);

    public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        SqlServerStandIn.PrepareConnection((SqliteConnection)connection);
        return Task.CompletedTask;
    }
}
