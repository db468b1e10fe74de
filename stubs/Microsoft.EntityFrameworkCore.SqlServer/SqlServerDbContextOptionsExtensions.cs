// Stand-in for the EF Core SQL Server provider's UseSqlServer: the context runs on EF Core's SQLite provider over
// the SQLite file the connection string names (see Microsoft.Data.SqlClient's stand-in for the connection string);
// its connections are prepared as the SqlClient stand-in's (SqlServerStandInConnectionInterceptor) and the raw T-SQL
// it is handed runs as SQLite (SqlServerStandInRawSqlInterceptor).
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore;

public static class SqlServerDbContextOptionsExtensions
{
    public static DbContextOptionsBuilder UseSqlServer(
        this DbContextOptionsBuilder optionsBuilder,
        string connectionString,
        Action<SqlServerDbContextOptionsBuilder> sqlServerOptionsAction = null)
    {
        void Configure(Microsoft.EntityFrameworkCore.Infrastructure.SqliteDbContextOptionsBuilder sqlite)
            => sqlServerOptionsAction?.Invoke(new SqlServerDbContextOptionsBuilder(sqlite));

        if (string.IsNullOrEmpty(connectionString))
        {
            optionsBuilder.UseSqlite(Configure);
        }
        else
        {
            connectionString = SqlServerStandIn.ToSqliteConnectionString(connectionString);
            optionsBuilder.UseSqlite(connectionString, Configure);
        }

        optionsBuilder.AddInterceptors(SqlServerStandInConnectionInterceptor.Instance, SqlServerStandInRawSqlInterceptor.Instance);
        return optionsBuilder;
    }

    public static DbContextOptionsBuilder<TContext> UseSqlServer<TContext>(
        this DbContextOptionsBuilder<TContext> optionsBuilder,
        string connectionString,
        Action<SqlServerDbContextOptionsBuilder> sqlServerOptionsAction = null)
        where TContext : DbContext
        => (DbContextOptionsBuilder<TContext>)UseSqlServer((DbContextOptionsBuilder)optionsBuilder, connectionString, sqlServerOptionsAction);
}
