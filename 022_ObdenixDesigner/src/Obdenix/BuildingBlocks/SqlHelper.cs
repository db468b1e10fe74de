/*
 * Reads SQL Server catalog metadata through a ConnectionInfo and maps it into the stored procedure
 * and table metadata collections. It also translates catalog type names into SqlDbType, CLR types
 * and three check-type strings. The two *MetadataAsync methods open one SqlConnection, list all
 * procedures or tables, then run one parameter or column query per object on that same open
 * connection and return a name-keyed map. The single-list and single-object methods go through
 * GetDataAsync instead, which opens a fresh connection per query. Every row passes through the
 * private Map* methods, which rely on ToSqlType and ToClrType.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Designer;
    using Designer.ConnectionManager;

    internal static class SqlHelper
    {
        /// <summary>
        /// Builds the full procedure snapshot with one list query, then one parameter query per
        /// procedure, all over a single connection. The result records connection.Id.
        /// </summary>
        public static async Task<SqlStoredProceduresInfo> GetStoredProcedureMetadataAsync(ConnectionInfo connection, CancellationToken cancellationToken)
        {
            var storedProcedures = new SqlStoredProcedureMetadataCollection();
            var storedProcedureToParameterMap = new Dictionary<string, SqlStoredProcedureParameterMetadataCollection>();

            DataTable dt = new DataTable();

            string connectionString = connection.GetOrThrowIfNull(nameof(connection)).CreateConnectionString();

            using (var db = new SqlConnection(connectionString))
            {
                // get stored proceures
                string shema = @"SELECT* FROM sys.procedures ORDER BY name";

                using (SqlDataAdapter adapter = new SqlDataAdapter(shema, db))
                {
                    // The connection is opened explicitly so it stays open after this adapter is
                    // disposed. Fill leaves an already open connection open, so every later
                    // per-procedure Fill reuses it until the outer using ends. Only the open
                    // observes the cancellation token, because Fill runs synchronously.
                    await db.OpenAsync(cancellationToken).ConfigureAwait(false);
                    adapter.Fill(dt);
                }

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Map to stored procedures
                        foreach (DataRow row in dt.Rows)
                        {
                            // sys.procedures lists procedures from every schema and only the name
                            // column is kept. Two same-named procedures in different schemas
                            // therefore give two entries with equal names.
                            storedProcedures.Add(MapToSqlStoredProcedureMetadata(row));
                        }

                        foreach (var storedProcedure in storedProcedures)
                        {
                            // A fresh table per procedure keeps the previous procedure's rows out,
                            // since Fill appends to whatever the table already holds.
                            dt = new DataTable();

                            shema = "SELECT p.name AS parameter_name,p.parameter_id,t.name AS type_name,p.max_length,p.precision,t.is_nullable,t.is_user_defined,t.is_table_type,p.is_output FROM sys.procedures sp JOIN sys.parameters p ON sp.object_id = p.object_id JOIN sys.types t ON p.user_type_id = t.user_type_id WHERE sp.object_id = OBJECT_ID(@objectName) ORDER BY p.parameter_id;";

                            using (SqlDataAdapter adapter = new SqlDataAdapter(shema, db))
                            {
                                // The name reaches OBJECT_ID as a command parameter, not as part
                                // of the SQL text. A null name is sent as an empty string.
                                adapter.SelectCommand.Parameters.AddWithValue("@objectName", (object)storedProcedure.Name ?? string.Empty);
                                adapter.Fill(dt);
                            }

                            var parameters = new SqlStoredProcedureParameterMetadataCollection();

                            if (dt != null)
                            {
                                // Only a procedure with at least one catalog parameter gets the
                                // synthetic RETVAL entry. A procedure without parameters maps to
                                // an empty collection.
                                if (dt.Rows.Count > 0)
                                {
                                    // Map to parameters
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        parameters.Add(MapToSqlStoredProcedureParameterMetadata(row));
                                    }

                                    // Add return value parameter
                                    AddReturnValueParameter(parameters);
                                }
                            }

                            // Dictionary.Add throws ArgumentException when the name is already a
                            // key, for example with two same-named procedures from different
                            // schemas. Nothing is returned in that case.
                            storedProcedureToParameterMap.Add(storedProcedure.Name, parameters);
                        }
                    }
                }
            }

            return new SqlStoredProceduresInfo
                       {
                           StoredProcedures = storedProcedures,
                           StoredProcedureToParametersMap = storedProcedureToParameterMap,
                           ConnectionId = connection.Id
                       };
        }

        /// <summary>
        /// Lists procedure names only, ordered by name, through a one-off connection from
        /// GetDataAsync.
        /// </summary>
        public static async Task<SqlStoredProcedureMetadataCollection> GetStoredProceduresAsync(ConnectionInfo connection, CancellationToken cancellationToken)
        {
            connection.ThrowIfNull(nameof(connection));

            var storedProcedures = new SqlStoredProcedureMetadataCollection();

            string query =  @"SELECT* FROM sys.procedures ORDER BY name";
            DataTable dt = await GetDataAsync(connection, query, cancellationToken);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        storedProcedures.Add(MapToSqlStoredProcedureMetadata(row));
                    }
                }
            }

            return storedProcedures;
        }

        /// <summary>
        /// Passes a null filter, which keeps every parameter.
        /// </summary>
        public static Task<SqlStoredProcedureParameterMetadataCollection> GetStoredProcedureParametersAsync(ConnectionInfo connection, string storedProcedureName, CancellationToken cancellationToken)
        {
            return GetStoredProcedureParametersAsync(connection, storedProcedureName, null, cancellationToken);
        }

        /// <summary>
        /// Loads one procedure's parameters in parameter_id order, optionally filtered by CLR type,
        /// and then appends RETVAL.
        /// </summary>
        public static async Task<SqlStoredProcedureParameterMetadataCollection> GetStoredProcedureParametersAsync(ConnectionInfo connection, string storedProcedureName, Func<Type, bool> validTypeFunc, CancellationToken cancellationToken)
        {
            connection.ThrowIfNull(nameof(connection));

            var parameters = new SqlStoredProcedureParameterMetadataCollection();

            string query = "SELECT p.name AS parameter_name,p.parameter_id,t.name AS type_name,p.max_length,p.precision,t.is_nullable,t.is_user_defined,t.is_table_type,p.is_output FROM sys.procedures sp JOIN sys.parameters p ON sp.object_id = p.object_id JOIN sys.types t ON p.user_type_id = t.user_type_id WHERE sp.object_id = OBJECT_ID(@objectName) ORDER BY p.parameter_id;";
            // A new SqlParameter is built per call because a SqlParameter can belong to only one
            // command's parameter collection.
            var queryParameters = new List<SqlParameter> { new SqlParameter("@objectName", (object)storedProcedureName ?? string.Empty) };
            DataTable dt = await GetDataAsync(connection, query, cancellationToken, queryParameters);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var parameter = MapToSqlStoredProcedureParameterMetadata(row);

                        // A null filter yields null, and ?? true then keeps the parameter. With
                        // IsColumnClrTypeValidInBlocks as the filter, an int parameter (ClrType
                        // int?) is kept, while a tinyint one (byte?) is dropped.
                        if (validTypeFunc?.Invoke(parameter.ClrType) ?? true)
                        {
                            parameters.Add(parameter);
                        }
                    }

                    // RETVAL is added after filtering, so no filter can remove it. It is still
                    // added only when the query returned at least one row, even if the filter
                    // dropped all of them.
                    AddReturnValueParameter(parameters);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Does for tables what GetStoredProcedureMetadataAsync does for procedures. It lists all
        /// tables, reads each table's columns over the same open connection and keys the columns by
        /// table name. No return value entry is added here.
        /// </summary>
        public static async Task<SqlTablesInfo> GetTableMetadataAsync(ConnectionInfo connection, CancellationToken cancellationToken)
        {
            var tables = new SqlTableMetadataCollection();
            var tableToColumnsMap = new Dictionary<string, SqlTableColumnMetadataCollection>();

            DataTable dt = new DataTable();

            string connectionString = connection.GetOrThrowIfNull(nameof(connection)).CreateConnectionString();

            using (var db = new SqlConnection(connectionString))
            {
                // get tables
                string shema = @"SELECT* FROM sys.tables ORDER BY name";

                using (SqlDataAdapter adapter = new SqlDataAdapter(shema, db))
                {
                    // Opened before the first Fill so the connection stays open for the per-table
                    // column queries below.
                    await db.OpenAsync(cancellationToken).ConfigureAwait(false);
                    adapter.Fill(dt);
                }

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Map to tables
                        foreach (DataRow row in dt.Rows)
                        {
                            tables.Add(MapToSqlTableMetadata(row));
                        }

                        foreach (var table in tables)
                        {
                            dt = new DataTable();

                            shema = "SELECT c.name AS column_name,c.column_id,SCHEMA_NAME(t.schema_id) AS type_schema,t.name AS type_name,t.is_user_defined,t.is_assembly_type,c.max_length,c.precision,c.scale FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(@objectName) ORDER BY c.column_id;\n";

                            using (SqlDataAdapter adapter = new SqlDataAdapter(shema, db))
                            {
                                adapter.SelectCommand.Parameters.AddWithValue("@objectName", (object)table.Name ?? string.Empty);
                                adapter.Fill(dt);
                            }

                            var columns = new SqlTableColumnMetadataCollection();

                            if (dt != null)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    // Map to columns
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        columns.Add(MapToSqlTableColumnMetadata(row));
                                    }
                                }
                            }

                            // As with the procedure map, a repeated table name makes Add throw.
                            tableToColumnsMap.Add(table.Name, columns);
                        }
                    }
                }
            }

            return new SqlTablesInfo
                       {
                           Tables = tables,
                           TableToColumnsMap = tableToColumnsMap,
                           ConnectionId = connection.Id
                       };
        }

        /// <summary>
        /// Returns table names only, ordered by name, via a one-off GetDataAsync connection.
        /// </summary>
        public static async Task<SqlTableMetadataCollection> GetTablesAsync(ConnectionInfo connection, CancellationToken cancellationToken)
        {
            connection.ThrowIfNull(nameof(connection));

            var tables = new SqlTableMetadataCollection();

            string query = "SELECT * FROM sys.tables ORDER BY name";
            DataTable dt = await GetDataAsync(connection, query, cancellationToken);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        tables.Add(MapToSqlTableMetadata(row));
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// Null filter, so every column is kept.
        /// </summary>
        public static Task<SqlTableColumnMetadataCollection> GetTableColumnsAsync(ConnectionInfo connection, string tableName, CancellationToken cancellationToken)
        {
            return GetTableColumnsAsync(connection, tableName, null, cancellationToken);
        }

        /// <summary>
        /// Columns come back in column_id order. A column is kept when validTypeFunc is null or
        /// returns true for its ClrType.
        /// </summary>
        public static async Task<SqlTableColumnMetadataCollection> GetTableColumnsAsync(ConnectionInfo connection, string tableName, Func<Type, bool> validTypeFunc, CancellationToken cancellationToken)
        {
            connection.ThrowIfNull(nameof(connection));

            var columns = new SqlTableColumnMetadataCollection();

            string query = "SELECT c.name AS column_name,c.column_id,SCHEMA_NAME(t.schema_id) AS type_schema,t.name AS type_name,t.is_user_defined,t.is_assembly_type,c.max_length,c.precision,c.scale FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(@objectName) ORDER BY c.column_id;";
            var queryParameters = new List<SqlParameter> { new SqlParameter("@objectName", (object)tableName ?? string.Empty) };
            DataTable dt = await GetDataAsync(connection, query, cancellationToken, queryParameters);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var column = MapToSqlTableColumnMetadata(row);

                        if (validTypeFunc?.Invoke(column.ClrType) ?? true)
                        {
                            columns.Add(column);
                        }
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// Runs one SELECT on its own connection, which is disposed before returning. The DataTable
        /// it returns is empty, not null, when no rows match.
        /// </summary>
        public static async Task<DataTable> GetDataAsync(ConnectionInfo connection, string statement, CancellationToken cancellationToken, IList<SqlParameter> parameters = null)
        {
            string connectionString = connection.GetOrThrowIfNull(nameof(connection)).CreateConnectionString();

            var table = new DataTable();

            using (var db = new SqlConnection(connectionString))
            using (var adapter = new SqlDataAdapter(statement, db))
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        // Each SqlParameter becomes owned by this command's collection. Passing
                        // instances already used by an earlier call throws ArgumentException, so
                        // callers build new parameter lists each time.
                        adapter.SelectCommand.Parameters.Add(parameter);
                    }
                }

                // Cancellation only reaches the open, because Fill is synchronous and runs to
                // completion.
                await db.OpenAsync(cancellationToken).ConfigureAwait(false);
                adapter.Fill(table);
            }

            return table;
        }

        /// <summary>
        /// Accepts a type only on an exact match with this list, which is rebuilt on every call.
        /// For example, int? from an Int column passes, while byte? from a TinyInt column and
        /// byte[] from a binary column are rejected.
        /// </summary>
        public static bool IsColumnClrTypeValidInBlocks(Type type)
        {
            return new Type[]
                       {
                           typeof(string),

                           typeof(double), // ugly but unavoidable because of the faulty object model
                           
                           typeof(bool), typeof(bool?),
                           typeof(short), typeof(short?),
                           typeof(int), typeof(int?),
                           typeof(long), typeof(long?),
                           typeof(float), typeof(float?),
                           typeof(decimal), typeof(decimal?),
                           typeof(DateTime), typeof(DateTime?),
                           typeof(Guid), typeof(Guid?)
                       }.Contains(type);
        }

        /// <summary>
        /// Collapses a CLR type to a check type: text, dates and GUIDs become "String", integer,
        /// floating and decimal types become "Number", and bool becomes "Boolean". Every type
        /// accepted by IsColumnClrTypeValidInBlocks has a branch, so filtering with it first avoids
        /// the ArgumentOutOfRangeException thrown for anything else. For example, long? gives
        /// "Number" and DateTime? gives "String".
        /// </summary>
        public static string ConvertColumnClrTypeToCheckTypeInBlocks(Type type)
        {
            if (type == typeof(string) ||
                type == typeof(DateTime) || type == typeof(Guid) ||
                type == typeof(DateTime?) || type == typeof(Guid?))
            {
                return "String";
            }

            if (type == typeof(double) ||
                type == typeof(int) || type == typeof(short) || type == typeof(long) ||
                type == typeof(float) || type == typeof(decimal) ||

                type == typeof(int?) || type == typeof(short?) || type == typeof(long?) ||
                type == typeof(float?) || type == typeof(decimal?))
            {
                return "Number";
            }

            if (type == typeof(bool) || type == typeof(bool?))
            {
                return "Boolean";
            }

            throw new ArgumentOutOfRangeException(nameof(type));
        }

        /// <summary>
        /// Appends a synthetic int output parameter named RETVAL unless one already exists. The
        /// check is an exact, case-sensitive name match, so repeated calls add it only once. A null
        /// collection is ignored.
        /// </summary>
        private static void AddReturnValueParameter(SqlStoredProcedureParameterMetadataCollection parameters)
        {
            if (parameters != null)
            {
                bool returnValueParameterExists = parameters.Any(p => p.Name == "RETVAL");

                if (!returnValueParameterExists)
                {
                    // Length 4 is the byte size of an int. ClrType here is plain int, whereas
                    // ToClrType would give int? for SqlDbType.Int.
                    parameters.Add(new SqlStoredProcedureParameterMetadata
                                       {
                                           Name = "RETVAL",
                                           SqlType = SqlDbType.Int,
                                           ClrType = typeof(int),
                                           Output = true,
                                           Length = 4
                                       });
                }
            }
        }

        /// <summary>
        /// Keeps only the name column of the catalog row and ignores the other columns the SELECT
        /// returns.
        /// </summary>
        private static SqlStoredProcedureMetadata MapToSqlStoredProcedureMetadata(DataRow row)
        {
            return new SqlStoredProcedureMetadata
                       {
                           Name = (string)row["name"]
                       };
        }

        private static SqlStoredProcedureParameterMetadata MapToSqlStoredProcedureParameterMetadata(DataRow row)
        {
            var parameter = new SqlStoredProcedureParameterMetadata
                                {
                                    Name = ((string)row["parameter_name"]).Substring(1),
                                    Output = (bool)row["is_output"],
                                    Length = (short)row["max_length"],
                                    SqlType = ToSqlType((string)row["type_name"])
                                };
            // ClrType must be set after SqlType because it is computed from it.
            parameter.ClrType = ToClrType(parameter.SqlType);

            return parameter;
        }

        private static SqlTableMetadata MapToSqlTableMetadata(DataRow row)
        {
            return new SqlTableMetadata
                       {
                           Name = (string)row["name"]
                       };
        }

        /// <summary>
        /// Maps a sys.columns row to its name, SqlDbType and CLR type. Length, precision, scale and
        /// the type flags returned by the query are not kept.
        /// </summary>
        private static SqlTableColumnMetadata MapToSqlTableColumnMetadata(DataRow row)
        {
            var column = new SqlTableColumnMetadata
                             {
                                 Name = (string)row["column_name"],
                                 SqlType = ToSqlType((string)row["type_name"])
                             };
            column.ClrType = ToClrType(column.SqlType);;
            
            return column;
        }

        private static T MayConvertDBNull<T>(object dbValue)
        {
            return MayConvertDBNull(dbValue, default(T));
        }

        /// <summary>
        /// Returns defaultValue for DBNull and otherwise unboxes. The unboxing throws
        /// InvalidCastException unless the runtime type matches T, for example a boxed short read
        /// as int.
        /// </summary>
        private static T MayConvertDBNull<T>(object dbValue, T defaultValue)
        {
            if (dbValue is DBNull)
            {
                return defaultValue;
            }

            return (T)dbValue;
        }

        /// <summary>
        /// Parses the catalog type name against SqlDbType member names, ignoring case, so "varchar"
        /// gives VarChar and "datetime2" gives DateTime2. A name that matches no member throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static SqlDbType ToSqlType(string sqlTypeName)
        {
            if (Enum.TryParse(sqlTypeName, true, out SqlDbType sqlType))
            {
                return sqlType;
            }

            throw new ArgumentOutOfRangeException(nameof(sqlTypeName));
        }

        /// <summary>
        /// Maps a SqlDbType to a CLR type. Value types come back nullable, binary kinds including
        /// Timestamp become byte[], Variant and Udt become object, and Structured becomes
        /// DataTable. Any member not listed throws ArgumentOutOfRangeException.
        /// </summary>
        public static Type ToClrType(SqlDbType sqlType)
        {
            // see https://msdn.microsoft.com/de-de/library/cc716729.aspx

             switch (sqlType)
            {
                case SqlDbType.BigInt:
                    return typeof(long?);

                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: // yes, we need this, see https://msdn.microsoft.com/de-de/library/bb675468(v=sql.130).aspx 
                case SqlDbType.VarBinary:
                    return typeof(byte[]);

                case SqlDbType.Bit:
                    return typeof(bool?);

                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                case SqlDbType.Xml:
                    return typeof(string);

                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                case SqlDbType.Date:
                case SqlDbType.Time:
                case SqlDbType.DateTime2:
                    return typeof(DateTime?);

                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney:
                    return typeof(decimal?);

                case SqlDbType.Float:
                    return typeof(double?);

                case SqlDbType.Int:
                    return typeof(int?);
                    
                case SqlDbType.Real:
                    return typeof(float?);
                    
                case SqlDbType.UniqueIdentifier:
                    return typeof(Guid?);
                    
                case SqlDbType.SmallInt:
                    return typeof(short?);

                case SqlDbType.TinyInt:
                    return typeof(byte?);

                case SqlDbType.Variant:
                case SqlDbType.Udt:
                    return typeof(object);

                case SqlDbType.Structured:
                    return typeof(DataTable);

                case SqlDbType.DateTimeOffset:
                    return typeof(DateTimeOffset?);

                default:
                    throw new ArgumentOutOfRangeException(nameof(sqlType));
            }
        }
    }
}
