// Stand-in for SQL Server's catalog views (INFORMATION_SCHEMA.TABLES and .COLUMNS, sys.schemas, sys.objects,
// sys.tables, sys.columns, sys.types, sys.default_constraints, sys.foreign_keys, sys.indexes, sys.index_columns,
// sys.triggers, sys.procedures, sys.security_policies) as the HUB's SQL reads them: each is a SQLite query over the
// schemas' sqlite_master and SQLite's table, index and foreign key pragmas, put in place of the view's name. A
// default constraint is named DF__<table>__<column>; stored procedures are kept in [dbo].[sqlserver_modules].
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

internal static class SqlServerCatalog
{
    internal const string ModulesTable = "sqlserver_modules";

    /// <summary>Procedures' object ids follow the three schemas' (see SqlServerStandIn).</summary>
    private const long ModuleIds = 900_000_000;

    /// <summary>Tables, views and triggers of the three schemas with their SQL Server object ids.</summary>
    private static string Objects => string.Join(" UNION ALL ", SqlServerStandIn.Schemas.Select((schema, i) =>
        $"SELECT '{schema}' AS schema_name, {i + 1} AS schema_id, '{schema}' AS db, name, type, tbl_name, {(i + 1) * SqlServerStandIn.ObjectIdsPerSchema} + rowid AS object_id " +
        $"FROM \"{schema}\".sqlite_master WHERE name NOT LIKE 'sqlite%' AND name NOT LIKE 'sqlserver%'"));

    private static string Columns =>
        "SELECT o.schema_name, o.schema_id, o.db, o.name AS table_name, o.object_id, p.cid + 1 AS column_id, p.name AS name, " +
        "coalesce(CASE WHEN p.pk = 1 THEN sqlserver_identity_type(o.db, o.name, p.name) END, p.type) AS type, " +
        "CASE WHEN p.pk = 1 THEN sqlserver_identity_type(o.db, o.name, p.name) END IS NOT NULL AS is_identity, " +
        $"p.\"notnull\" OR p.pk AS not_null, p.dflt_value, p.hidden FROM ({Objects}) AS o JOIN pragma_table_xinfo(o.name, o.db) AS p " +
        "WHERE o.type IN ('table', 'view')";

    private static string Modules => $"SELECT name, schema_name, type, {ModuleIds} + rowid AS object_id FROM \"dbo\".\"{ModulesTable}\"";

    /// <summary>The SQLite query that stands for a catalog view, null for a name that is none.</summary>
    internal static string View(string schema, string name)
    {
        var schemaId = $"CASE schema_name WHEN 'dbo' THEN 1 WHEN 'variablelist' THEN 2 WHEN 'flowlist' THEN 3 END";
        return (schema?.ToLowerInvariant(), name?.ToLowerInvariant()) switch
        {
            ("information_schema", "tables") =>
                $"SELECT schema_name COLLATE NOCASE AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM ({Objects}) WHERE type IN ('table', 'view')",
            ("information_schema", "columns") =>
                "SELECT schema_name COLLATE NOCASE AS TABLE_SCHEMA, table_name COLLATE NOCASE AS TABLE_NAME, name COLLATE NOCASE AS COLUMN_NAME, column_id AS ORDINAL_POSITION, " +
                "sqlserver_default_definition(dflt_value, type) AS COLUMN_DEFAULT, CASE WHEN not_null THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                $"sqlserver_type_name(type) COLLATE NOCASE AS DATA_TYPE, sqlserver_character_length(type) AS CHARACTER_MAXIMUM_LENGTH FROM ({Columns})",
            ("sys", "schemas") => "SELECT 'dbo' AS name, 1 AS schema_id UNION ALL SELECT 'variablelist', 2 UNION ALL SELECT 'flowlist', 3",
            ("sys", "objects") =>
                $"SELECT name COLLATE NOCASE AS name, object_id, schema_id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END AS type, 0 AS parent_object_id FROM ({Objects}) WHERE type IN ('table', 'view', 'trigger') " +
                $"UNION ALL SELECT name, object_id, {schemaId}, type, 0 FROM ({Modules})",
            ("sys", "tables") => $"SELECT name COLLATE NOCASE AS name, object_id, schema_id FROM ({Objects}) WHERE type = 'table'",
            ("sys", "columns") =>
                "SELECT object_id, name COLLATE NOCASE AS name, column_id, sqlserver_type_id(type) AS system_type_id, sqlserver_type_id(type) AS user_type_id, " +
                $"sqlserver_max_length(type) AS max_length, NOT not_null AS is_nullable, is_identity, hidden > 1 AS is_computed FROM ({Columns})",
            ("sys", "types") => string.Join(" UNION ALL ", SqlServerTypes.Types.Select(t =>
                $"SELECT '{t.Name}' AS name, {t.Id} AS system_type_id, {t.Id} AS user_type_id, {t.MaxLength} AS max_length")),
            ("sys", "default_constraints") =>
                "SELECT 'DF__' || table_name || '__' || name AS name, object_id AS parent_object_id, column_id AS parent_column_id, " +
                $"sqlserver_default_definition(dflt_value, type) AS definition, schema_id, 'D' AS type FROM ({Columns}) WHERE dflt_value IS NOT NULL",
            ("sys", "foreign_keys") =>
                $"SELECT 'FK_' || o.name || '_' || f.id AS name, o.object_id AS parent_object_id, r.object_id AS referenced_object_id, o.schema_id FROM ({Objects}) AS o " +
                $"JOIN pragma_foreign_key_list(o.name, o.db) AS f JOIN ({Objects}) AS r ON r.db = o.db AND r.type = 'table' AND r.name = f.\"table\" COLLATE NOCASE WHERE o.type = 'table' AND f.seq = 0",
            ("sys", "indexes") =>
                "SELECT o.object_id, i.name COLLATE NOCASE AS name, i.seq + 2 AS index_id, CASE WHEN i.origin = 'pk' THEN 1 ELSE 2 END AS type, i.\"unique\" AS is_unique, " +
                $"i.origin = 'pk' AS is_primary_key FROM ({Objects}) AS o JOIN pragma_index_list(o.name, o.db) AS i WHERE o.type = 'table'",
            ("sys", "index_columns") =>
                "SELECT o.object_id, i.seq + 2 AS index_id, c.cid + 1 AS column_id, c.seqno + 1 AS key_ordinal, 0 AS is_included_column " +
                $"FROM ({Objects}) AS o JOIN pragma_index_list(o.name, o.db) AS i JOIN pragma_index_info(i.name, o.db) AS c WHERE o.type = 'table'",
            ("sys", "triggers") => $"SELECT name COLLATE NOCASE AS name, object_id, 0 AS parent_id FROM ({Objects}) WHERE type = 'trigger'",
            ("sys", "procedures") => $"SELECT name COLLATE NOCASE AS name, object_id, {schemaId} AS schema_id FROM ({Modules}) WHERE type = 'P'",
            ("sys", "security_policies") => "SELECT NULL AS name, NULL AS object_id WHERE 0",
            _ => null
        };
    }

    /// <summary>The SQL Server types of the catalog views' columns.</summary>
    internal static readonly Dictionary<string, string> ColumnTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TABLE_SCHEMA"] = "nvarchar(128)", ["TABLE_NAME"] = "nvarchar(128)", ["TABLE_TYPE"] = "varchar(10)", ["COLUMN_NAME"] = "nvarchar(128)",
        ["COLUMN_DEFAULT"] = "nvarchar(4000)", ["IS_NULLABLE"] = "varchar(3)", ["DATA_TYPE"] = "nvarchar(128)", ["name"] = "nvarchar(128)",
        ["definition"] = "nvarchar(-1)", ["type"] = "char(2)",
        ["ORDINAL_POSITION"] = "int", ["CHARACTER_MAXIMUM_LENGTH"] = "int", ["object_id"] = "int", ["column_id"] = "int",
        ["system_type_id"] = "tinyint", ["user_type_id"] = "int", ["max_length"] = "smallint", ["is_nullable"] = "bit",
        ["is_identity"] = "bit", ["is_computed"] = "bit", ["schema_id"] = "int", ["parent_object_id"] = "int",
        ["parent_column_id"] = "int", ["referenced_object_id"] = "int", ["index_id"] = "int", ["is_unique"] = "bit",
        ["is_primary_key"] = "bit", ["key_ordinal"] = "tinyint", ["is_included_column"] = "bit", ["parent_id"] = "int",
    };

    /// <summary>The functions the catalog views call.</summary>
    internal static void RegisterFunctions(SqliteConnection connection)
    {
        connection.CreateFunction("sqlserver_identity_type", (string db, string table, string column)
            => SqlServerTypes.IdentityType(SqliteStatements.TableSql(connection, db, table), column), isDeterministic: true);
        connection.CreateFunction("sqlserver_type_name", (string declared) => SqlServerTypes.Parse(declared).Name, isDeterministic: true);
        connection.CreateFunction("sqlserver_type_id", (string declared) => SqlServerTypes.TypeId(declared), isDeterministic: true);
        connection.CreateFunction("sqlserver_max_length", (string declared) => SqlServerTypes.MaxLength(declared), isDeterministic: true);
        connection.CreateFunction("sqlserver_character_length", (string declared) => SqlServerTypes.CharacterLength(declared), isDeterministic: true);
        connection.CreateFunction("sqlserver_default_definition", (string expression, string declared)
            => SqlServerTypes.DefaultDefinition(expression, declared), isDeterministic: true);
    }

    internal static void EnsureModules(SqliteConnection connection)
        => SqliteStatements.Execute(connection, $"CREATE TABLE IF NOT EXISTS \"dbo\".\"{ModulesTable}\" (name TEXT NOT NULL COLLATE NOCASE PRIMARY KEY, schema_name TEXT NOT NULL, type TEXT NOT NULL, definition TEXT NOT NULL)");

    /// <summary>Keeps a procedure's CREATE PROCEDURE text under its name.</summary>
    internal static void SaveModule(SqliteConnection connection, string schema, string name, string type, string definition, bool replace)
    {
        EnsureModules(connection);
        var values = new Dictionary<string, object> { ["@name"] = name, ["@schema"] = schema ?? "dbo", ["@type"] = type, ["@definition"] = definition };
        SqliteStatements.Run(connection, $"INSERT {(replace ? "OR REPLACE " : "")}INTO \"dbo\".\"{ModulesTable}\" (name, schema_name, type, definition) VALUES (@name, @schema, @type, @definition)",
            p => values[p]);
    }

    internal static string LoadModule(SqliteConnection connection, string name)
    {
        EnsureModules(connection);
        return SqliteStatements.Scalar(connection, $"SELECT definition FROM \"dbo\".\"{ModulesTable}\" WHERE name = @name", _ => name) as string;
    }

    internal static void DropModule(SqliteConnection connection, string name)
    {
        EnsureModules(connection);
        SqliteStatements.Run(connection, $"DELETE FROM \"dbo\".\"{ModulesTable}\" WHERE name = @name", _ => name);
    }
}
