// Stand-in for SQL Server's reading of the raw SQL the HUB hands to EF Core (Database.ExecuteSqlRaw): the T-SQL
// statement is written as the SQLite statement that does the same work (see the SqlClient stand-in's TSqlTranslator);
// the SQL EF Core's SQLite provider writes itself passes as it is.
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore;

internal sealed class SqlServerStandInRawSqlInterceptor : DbCommandInterceptor
{
    internal static readonly SqlServerStandInRawSqlInterceptor Instance = new();

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        Translate(command, eventData);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Translate(command, eventData);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        Translate(command, eventData);
        return result;
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        Translate(command, eventData);
        return ValueTask.FromResult(result);
    }

    private static void Translate(DbCommand command, CommandEventData eventData)
    {
        if (eventData.CommandSource is CommandSource.ExecuteSqlRaw or CommandSource.FromSqlQuery)
        {
            command.CommandText = TSqlBatch.TranslateStatement(command.CommandText) ?? command.CommandText;
        }
    }
}
