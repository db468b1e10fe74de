/*
 * Defines a reloadable list element that runs a scripted SQL statement against SQL Server and maps
 * the result rows onto the configured Columns. Setup prepares the SQL text once. Each reload
 * evaluates it, fetches a table through SqlServerDataHelper and builds one ObjectElement per row.
 * A _currentlyrunning flag makes a reload that starts while another is active return false without
 * touching Items. Null database values are replaced with a per-type default.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Loads data from an SQL Server table
    /// </summary>
    public class SqlServerNativeListElement : ReloadableListElement
    {
        /// <summary>
        /// Set just before the SQL is evaluated and cleared in the finally block, so a failing
        /// reload does not leave later reloads skipped forever.
        /// </summary>
        private bool _currentlyrunning;

        /// <summary>
        /// SQL Statement to load the data
        /// </summary>
        public string SQL { get; set; }

        public PreparedText PreparedSQL { get; set; }

        /// <summary>
        /// The "as" cast yields null for a connection of another type; Validate and
        /// ReloadOverrideAsync both check for that null.
        /// </summary>
        public new SqlServerConnection Connection => base.Connection as SqlServerConnection;

        protected override async Task SetupOverrideAsync()
        {
            // PreparedSQL must exist before any reload, because ReloadOverrideAsync evaluates it
            // on every run.
            PreparedSQL = await ScriptHelper.PrepareEvalTextAsync(SQL);
            await base.SetupOverrideAsync();
        }

        protected override void Validate()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("Credentials are empty.");
            }
            if (Connection.Server.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("Server is empty");
            }
            if (Connection.Catalog.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("Catalog is empty");
            }
            if (Connection.UserName.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("UserName is empty");
            }
            if (Connection.Password.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("Password is empty");
            }
        }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            try
            {
            
                // An overlapping run returns false and leaves the current Items unchanged.
                if (_currentlyrunning)
                {
                    Log.Info("Skipping run '" + Name + "' because it's already running");
                    return false;
                }

                if (Connection is null)
                {
                    Log.Error("No credentials for '" + Name + " (SQL Server)' found.");
                    return false;
                }

                _currentlyrunning = true;

                // The prepared text is evaluated on every reload, so script parts in the statement
                // can produce different SQL each time.
                var resultSql = await ScriptHelper.EvalPreparedTextAsync(PreparedSQL).ConfigureAwait(true);

                // No cancellation is possible here (CancellationToken.None). The table is disposed
                // once mapping ends.
                using (var data = await SqlServerDataHelper.GetDataAsync(Connection.Server, Connection.Catalog, Connection.UserName, Connection.Password, resultSql,CancellationToken.None, this.UseUnicodeColumNames))
                {
                    ObjectElementCollection collection = new ObjectElementCollection();
                    foreach (DataRow row in data.Rows)
                    {
                        // A row that throws while being mapped is logged and dropped; the
                        // remaining rows are still added.
                        try
                        {
                            var item = new ObjectElement();
                            // The outer loop runs over Columns and the inner one over result
                            // columns. Properties therefore follow the order of Columns. A column
                            // whose ElementName matches no result column name (exact,
                            // case-sensitive ==) is simply missing from the item.
                            foreach (var column in Columns)
                            {
                                for (var i = 0; i < data.Columns.Count; i++)
                                {
                                    if (data.Columns[i].ColumnName == column.ElementName)
                                    {
                                        var value = row[i];

                                        // Nulls become 0 for Number, false for Boolean and an
                                        // empty string for String. For example, NULL in a Number
                                        // column gives a property value of 0. Any other column
                                        // type keeps the DBNull.
                                        if ((value == null) || value.GetType() == typeof(DBNull))
                                        {
                                            if (column.DataType == ListElementColumnDataType.Number)
                                            {
                                                value = 0;
                                            }

                                            if (column.DataType == ListElementColumnDataType.Boolean)
                                            {
                                                value = false;
                                            }

                                            if (column.DataType == ListElementColumnDataType.String)
                                            {
                                                value = string.Empty;
                                            }
                                        }

                                        item.Add(column.CreateProperty(value));
                                    }
                                }
                            }

                            collection.Add(item);
                        }
                        catch (Exception excp)
                        {
                            Log.Error(excp);
                        }
                    }

                    // Items is swapped in only after every row has been processed.
                    Items = collection;

                    return true;
                }
            }
            finally
            {
                _currentlyrunning = false;
            }
           
        }

        public override void LoadDataFromXml(System.Xml.Linq.XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var sqlElement in element.Elements())
            {
                // Only children named exactly "SQL" are read, and the last one wins. Without one,
                // SQL keeps its previous value.
                if (sqlElement.Name.LocalName.Equals("SQL", StringComparison.Ordinal))
                {
                    SQL = sqlElement?.Value ?? string.Empty;
                }
            }
        }

        public static SqlServerNativeListElement FromXml(System.Xml.Linq.XElement element)
        {
            return DataElement.FromXml(new SqlServerNativeListElement(), element, "SqlServerNativeList");
        }
    }
}
