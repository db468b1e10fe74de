/*
 * Rewrites SQL for queries tagged by QueryableExtensions.WithNoLock. Before an async reader
 * command runs, it reads the comma-separated table list from the tag and appends WITH(NOLOCK)
 * after each matching bracketed table reference. Only ReaderExecutingAsync is overridden, so
 * synchronous and non-query commands pass through unchanged.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Obdenix.HUB.Data.Interceptors
{
    public class WithNoLockCommandInterceptor : DbCommandInterceptor
    {
        private const string UseNoLock = "UseNoLock:";
        private const string WithNoLock = "WITH(NOLOCK)";

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            // The extension adds another colon after the constant, so tagged text holds
            // "UseNoLock::"; untagged commands go straight to the base call.
            if ((bool)eventData?.Command?.CommandText?.Contains(UseNoLock + ":"))
            {
                // Extract table names between "UseNoLock::" and "\r\n"
                var tableNamesWithAliasSeparateByComma = eventData.Command.CommandText.Split(UseNoLock + ":")[1].Split('\r', '\n')[0].Split(",");
                // Trimming allows the tag to be written as "A, B" with spaces after the commas.
                var tableNames = tableNamesWithAliasSeparateByComma.Select(x => x.Trim()).ToList();

                foreach (var tableName in tableNames)
                {
                    // Example: the name Boxes matches "[Boxes] AS [b]", which becomes "[Boxes] AS
                    // [b] WITH(NOLOCK)". The tag comment has no brackets, so it stays unchanged.
                    var tableNameRegex = new Regex(@$"\[{tableName}\](?:\s+AS\s+\[\w+\])?", RegexOptions.IgnoreCase);

                    if (tableNameRegex.IsMatch(command.CommandText))
                    {
                        command.CommandText = tableNameRegex.Replace(command.CommandText, match =>
                        {
                            var value = match.Value;

                            return !value.Contains(WithNoLock, StringComparison.OrdinalIgnoreCase)
                               ? value + " WITH" + "(NOLOCK)"
                               : value;
                        });
                    }
                }
            }

            return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
        }
    }
}
