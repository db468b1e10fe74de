// Stand-in for the EF Core SQL Server provider's UseSqlServer: the context runs on EF Core's SQLite provider over
// the SQLite file the connection string names (see Microsoft.Data.SqlClient's stand-in for the connection string),
// whose schema the context's model creates the first time (SqlServerStandInConnectionInterceptor).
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

        optionsBuilder.AddInterceptors(SqlServerStandInConnectionInterceptor.Instance);

        // The schema is there before the program's own first connection, as the setup leaves a SQL Server database:
        // one context of the options' type opens the file once, and the interceptor creates the schema.
        var contextType = optionsBuilder.Options.ContextType;
        if (!string.IsNullOrEmpty(connectionString) && contextType != typeof(DbContext)
            && !SqlServerStandInConnectionInterceptor.IsPrepared(connectionString, contextType))
        {
            using var context = (DbContext)Activator.CreateInstance(contextType, optionsBuilder.Options);
            context.Database.OpenConnection();
        }

        return optionsBuilder;
    }

    public static DbContextOptionsBuilder<TContext> UseSqlServer<TContext>(
        this DbContextOptionsBuilder<TContext> optionsBuilder,
        string connectionString,
        Action<SqlServerDbContextOptionsBuilder> sqlServerOptionsAction = null)
        where TContext : DbContext
        => (DbContextOptionsBuilder<TContext>)UseSqlServer((DbContextOptionsBuilder)optionsBuilder, connectionString, sqlServerOptionsAction);
}
