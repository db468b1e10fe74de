// Stand-in for SQL Server's ALTER TABLE and sp_rename as the HUB's list code uses them: ADD a column, DROP COLUMN,
// ALTER COLUMN to another type or length, ADD DEFAULT ... FOR a column and DROP CONSTRAINT of a column's default
// (named DF__<table>__<column>, see SqlServerCatalog), renaming a table or a column. What SQLite's own ALTER TABLE
// cannot change (a column's type, its default) is changed in the table's CREATE TABLE text, as SQLite's manual
// describes for schema changes that leave the stored rows as they are (writable_schema, a new schema_version).
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Microsoft.Data.SqlClient;

internal static class SqliteSchemaEditor
{
    /// <summary>A column of a CREATE TABLE text: its name, type, NOT NULL, default and the rest of its definition.</summary>
    private sealed class ColumnText
    {
        internal string Name;
        internal string Type;
        internal bool NotNull;
        internal string Default;
        internal readonly List<string> Rest = [];

        internal string Render()
            => $"{TSqlTranslator.Quote(Name)} {Type}{(NotNull ? " NOT NULL" : string.Empty)}{(Default != null ? $" DEFAULT ({Default})" : string.Empty)}"
               + TSqlTranslator.Text(Name, Type) + string.Concat(Rest.Select(r => " " + r));
    }

    internal static void Alter(SqliteConnection connection, TSqlTranslator translator, AlterTableStatement statement)
    {
        var schema = TSqlTranslator.SchemaOf(statement.SchemaObjectName);
        var table = statement.SchemaObjectName.BaseIdentifier.Value;
        var name = TSqlTranslator.TableName(statement.SchemaObjectName);
        switch (statement)
        {
            case AlterTableAddTableElementStatement add:
                foreach (var column in add.Definition.ColumnDefinitions)
                {
                    SqliteStatements.Execute(connection, $"ALTER TABLE {name} ADD COLUMN {translator.Column(column, column.IdentityOptions != null)}");
                }

                foreach (var constraint in add.Definition.TableConstraints)
                {
                    if (constraint is not DefaultConstraintDefinition defaultConstraint)
                    {
                        throw TSqlTranslator.Unsupported("ALTER TABLE ADD " + constraint.GetType().Name);
                    }

                    RewriteColumn(connection, schema, table, defaultConstraint.Column.Value, c => c.Default = translator.Sql(defaultConstraint.Expression).Trim());
                }

                break;
            case AlterTableDropTableElementStatement drop:
                foreach (var element in drop.AlterTableDropTableElements)
                {
                    if (element.TableElementType == TableElementType.Column)
                    {
                        if (!element.IsIfExists || Columns(connection, schema, table).Any(c => c.Name.Equals(element.Name.Value, StringComparison.OrdinalIgnoreCase)))
                        {
                            GuardIndexes(connection, schema, table, element.Name.Value);
                            SqliteStatements.Execute(connection, $"ALTER TABLE {name} DROP COLUMN {TSqlTranslator.Quote(element.Name.Value)}");
                        }

                        continue;
                    }

                    var column = Columns(connection, schema, table).FirstOrDefault(c => c.Default != null && element.Name.Value.Equals($"DF__{table}__{c.Name}", StringComparison.OrdinalIgnoreCase));
                    if (column != null)
                    {
                        RewriteColumn(connection, schema, table, column.Name, c => c.Default = null);
                    }
                    else if (!element.IsIfExists)
                    {
                        throw new SqlException($"'{element.Name.Value}' is not a constraint.", 3728);
                    }
                }

                break;
            case AlterTableAlterColumnStatement alter when alter.DataType != null:
                GuardIndexes(connection, schema, table, alter.ColumnIdentifier.Value);
                RewriteColumn(connection, schema, table, alter.ColumnIdentifier.Value, c =>
                {
                    c.Type = TSqlTranslator.TypeName(alter.DataType);
                    c.NotNull = alter.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull;
                });
                break;
            default:
                throw TSqlTranslator.Unsupported(statement.GetType().Name);
        }
    }

    /// <summary>sp_rename 'schema.table', 'new name' or 'schema.table.column', 'new name', 'COLUMN'.</summary>
    internal static void Rename(SqliteConnection connection, string objectName, string newName, string type)
    {
        var parts = SqlServerStandIn.SplitName(objectName);
        if (string.Equals(type, "COLUMN", StringComparison.OrdinalIgnoreCase))
        {
            var schema = parts.Length > 2 ? parts[^3] : "dbo";
            SqliteStatements.Execute(connection, $"ALTER TABLE {TSqlTranslator.Quote(schema)}.{TSqlTranslator.Quote(parts[^2])} RENAME COLUMN {TSqlTranslator.Quote(parts[^1])} TO {TSqlTranslator.Quote(newName)}");
            RewriteColumn(connection, schema, parts[^2], newName, _ => { });
        }
        else if (type == null || type.Equals("OBJECT", StringComparison.OrdinalIgnoreCase))
        {
            var schema = parts.Length > 1 ? parts[^2] : "dbo";
            SqliteStatements.Execute(connection, $"ALTER TABLE {TSqlTranslator.Quote(schema)}.{TSqlTranslator.Quote(parts[^1])} RENAME TO {TSqlTranslator.Quote(newName)}");
        }
        else
        {
            throw TSqlTranslator.Unsupported("sp_rename of " + type);
        }
    }

    /// <summary>SQL Server refuses to change or drop a column an index holds (error 5074).</summary>
    private static void GuardIndexes(SqliteConnection connection, string schema, string table, string column)
    {
        var values = new Dictionary<string, object> { ["@table"] = table, ["@column"] = column };
        if (SqliteStatements.Scalar(connection, $"SELECT i.name FROM pragma_index_list(@table, '{schema}') AS i JOIN pragma_index_info(i.name, '{schema}') AS c " +
                                                "WHERE c.name = @column COLLATE NOCASE AND i.origin <> 'pk'", p => values[p]) is string index)
        {
            throw new SqlException($"The index '{index}' is dependent on column '{column}'.", 5074);
        }
    }

    private static List<ColumnText> Columns(SqliteConnection connection, string schema, string table)
        => Split(SqliteStatements.TableSql(connection, schema, table) ?? string.Empty).Parts.Select(Parse).Where(c => c != null).ToList();

    private static void RewriteColumn(SqliteConnection connection, string schema, string table, string column, Action<ColumnText> change)
    {
        var sql = SqliteStatements.TableSql(connection, schema, table)
                  ?? throw new SqlException($"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.", 4902);
        var (head, parts, tail) = Split(sql);
        var index = parts.FindIndex(p => Parse(p)?.Name.Equals(column, StringComparison.OrdinalIgnoreCase) == true);
        if (index < 0)
        {
            throw new SqlException($"ALTER TABLE ALTER COLUMN failed because column '{column}' does not exist in table '{table}'.", 4924);
        }

        var text = Parse(parts[index]);
        change(text);
        parts[index] = text.Render();
        var values = new Dictionary<string, object> { ["@sql"] = head + string.Join(",\n  ", parts) + tail, ["@name"] = table };
        var version = Convert.ToInt64(SqliteStatements.Scalar(connection, $"PRAGMA {TSqlTranslator.Quote(schema)}.schema_version", _ => null));
        SqliteStatements.Execute(connection, "PRAGMA writable_schema = ON");
        try
        {
            SqliteStatements.Run(connection, $"UPDATE {TSqlTranslator.Quote(schema)}.sqlite_master SET sql = @sql WHERE type = 'table' AND name = @name COLLATE NOCASE", p => values[p]);
            SqliteStatements.Execute(connection, $"PRAGMA {TSqlTranslator.Quote(schema)}.schema_version = {version + 1}");
        }
        finally
        {
            SqliteStatements.Execute(connection, "PRAGMA writable_schema = OFF");
        }
    }

    /// <summary>A CREATE TABLE text as the text before its definitions, the definitions, and the text after them.</summary>
    private static (string Head, List<string> Parts, string Tail) Split(string sql)
    {
        var open = Words(sql, 0, false, out _).First(w => w.Word == "(").Start;
        var parts = new List<string>();
        var start = open + 1;
        var words = Words(sql, open + 1, true, out var end);
        foreach (var (word, position) in words)
        {
            if (word == ",")
            {
                parts.Add(sql[start..position].Trim());
                start = position + 1;
            }
        }

        parts.Add(sql[start..end].Trim());
        return (sql[..(open + 1)] + "\n  ", parts, "\n" + sql[end..]);
    }

    /// <summary>
    /// The words of a text from a position on: a quoted name, a string, a comment, a word or a sign; when
    /// <paramref name="grouped"/>, a parenthesized group is one word and a closing parenthesis without its opening
    /// one ends the words (its position is the end).
    /// </summary>
    private static List<(string Word, int Start)> Words(string sql, int from, bool grouped, out int end)
    {
        var words = new List<(string, int)>();
        var i = from;
        while (i < sql.Length)
        {
            var c = sql[i];
            var start = i;
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }

            if (c == ')' && grouped)
            {
                end = i;
                return words;
            }

            if (c is '"' or '\'' or '[' or '`')
            {
                var close = c == '[' ? ']' : c;
                for (i++; i < sql.Length && !(sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close)); i++)
                {
                    if (sql[i] == close)
                    {
                        i++;
                    }
                }

                i++;
            }
            else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                i = sql.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
            }
            else if (c == '(' && grouped)
            {
                Words(sql, i + 1, true, out var close);
                i = close + 1;
            }
            else if (char.IsLetterOrDigit(c) || c == '_')
            {
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
                {
                    i++;
                }
            }
            else
            {
                i++;
            }

            words.Add((sql[start..i], start));
        }

        end = sql.Length;
        return words;
    }

    /// <summary>A column definition of a CREATE TABLE text, null for a table constraint.</summary>
    private static ColumnText Parse(string definition)
    {
        var words = Words(definition, 0, true, out _).Select(w => w.Word).ToList();
        if (words.Count < 2 || words[0][0] != '"')
        {
            return null;
        }

        var column = new ColumnText { Name = words[0][1..^1].Replace("\"\"", "\""), Type = words[1] };
        var i = 2;
        if (i < words.Count && words[i].StartsWith('('))
        {
            column.Type += words[i++];
        }

        for (; i < words.Count; i++)
        {
            var word = words[i].ToUpperInvariant();
            if (word == "NOT" && i + 1 < words.Count && words[i + 1].Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                column.NotNull = true;
                i++;
            }
            else if (word == "DEFAULT" && i + 1 < words.Count)
            {
                var value = words[++i];
                column.Default = value.StartsWith('(') ? value[1..^1].Trim() : value;
            }
            else if (word == "COLLATE" && i + 1 < words.Count && words[i + 1].Equals("NOCASE", StringComparison.OrdinalIgnoreCase))
            {
                i++;
            }
            else if (word == "CONSTRAINT" && i + 3 < words.Count && words[i + 1].StartsWith("\"sqlserver_length", StringComparison.Ordinal))
            {
                i += 3;
            }
            else
            {
                column.Rest.Add(words[i]);
            }
        }

        return column;
    }
}
