// Stand-in for SQL Server's reading of T-SQL: a statement that ScriptDom (Microsoft.SqlServer.TransactSql.ScriptDom)
// has parsed is written again as the SQLite statement that does the same work, token by token, with the T-SQL forms
// the HUB's SQL uses rewritten where SQLite differs: TOP n and OFFSET ... FETCH as LIMIT, table hints dropped,
// [names] and N'text' in SQLite's quoting, '+' between strings as '||', OUTPUT INSERTED/DELETED as RETURNING,
// UPDATE ... FROM with the updated table's alias, DELETE TOP, MERGE as UPDATE and INSERT, OPENJSON as json_each,
// CAST/CONVERT as sqlserver_convert, ISNULL, SCOPE_IDENTITY(), ERROR_MESSAGE() and @@ variables as the batch's
// values, #temp tables in SQLite's temp schema, catalog views (SqlServerCatalog), CREATE TABLE and CREATE INDEX.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Microsoft.Data.SqlClient;

internal sealed class TSqlTranslator : TSqlFragmentVisitor
{
    private sealed record Edit(TSqlFragment Node, int First, int Last, Func<string> Render);

    private readonly IList<TSqlParserToken> _tokens;
    private readonly Func<string, string> _variableType;
    private readonly Dictionary<int, List<Edit>> _edits = [];
    private readonly HashSet<TSqlFragment> _active = [];
    private readonly HashSet<string> _catalogViews = new(StringComparer.OrdinalIgnoreCase);

    /// <param name="variableType">The declared SQL Server type of a variable or parameter ("@name"), null if unknown.</param>
    internal TSqlTranslator(TSqlFragment script, Func<string, string> variableType)
    {
        _tokens = script.ScriptTokenStream;
        _variableType = variableType;
        script.Accept(this);
    }

    /// <summary>Whether the script reads sys.objects or sys.procedures, which list the stored procedures.</summary>
    internal bool ReadsModules => _catalogViews.Contains("objects") || _catalogViews.Contains("procedures");

    internal string Sql(TSqlFragment fragment) => fragment == null ? string.Empty : Render(fragment.FirstTokenIndex, fragment.LastTokenIndex);

    /// <summary>A statement without its closing semicolon.</summary>
    internal string Statement(TSqlStatement statement)
    {
        var last = statement.LastTokenIndex;
        while (last > statement.FirstTokenIndex && _tokens[last].TokenType is TSqlTokenType.Semicolon or TSqlTokenType.WhiteSpace)
        {
            last--;
        }

        return Render(statement.FirstTokenIndex, last);
    }

    private string Render(int first, int last)
    {
        var text = new StringBuilder();
        for (var i = first; i <= last; i++)
        {
            var edit = _edits.TryGetValue(i, out var edits)
                ? edits.Where(e => e.Last <= last && !_active.Contains(e.Node)).MaxBy(e => e.Last)
                : null;
            if (edit != null)
            {
                _active.Add(edit.Node);
                try
                {
                    text.Append(' ').Append(edit.Render()).Append(' ');
                }
                finally
                {
                    _active.Remove(edit.Node);
                }

                i = edit.Last;
                continue;
            }

            var token = _tokens[i];
            text.Append(token.TokenType switch
            {
                TSqlTokenType.UnicodeStringLiteral => token.Text[1..],
                TSqlTokenType.QuotedIdentifier => Quote(Unquote(token.Text)),
                TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment => " ",
                _ => token.Text
            });
        }

        return text.ToString();
    }

    private void Replace(TSqlFragment node, Func<string> render) => Replace(node, node.FirstTokenIndex, node.LastTokenIndex, render);

    private void Replace(TSqlFragment node, int first, int last, Func<string> render)
    {
        if (!_edits.TryGetValue(first, out var edits))
        {
            _edits[first] = edits = [];
        }

        edits.Add(new Edit(node, first, last, render));
    }

    internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private static string Unquote(string text) => text[0] == '[' ? text[1..^1].Replace("]]", "]") : text[0] == '"' ? text[1..^1].Replace("\"\"", "\"") : text;

    /// <summary>A table's name in SQLite: "schema"."name", a #temp table in SQLite's temp schema.</summary>
    internal static string TableName(SchemaObjectName name)
    {
        var table = name.BaseIdentifier.Value;
        if (table.StartsWith('#'))
        {
            return "temp." + Quote(table);
        }

        return name.SchemaIdentifier == null ? Quote(table) : Quote(name.SchemaIdentifier.Value) + "." + Quote(table);
    }

    internal static string SchemaOf(SchemaObjectName name) => name.BaseIdentifier.Value.StartsWith('#') ? "temp" : name.SchemaIdentifier?.Value ?? "dbo";

    /// <summary>
    /// A T-SQL type as it is declared, (max) as (-1) as sys.columns gives it and SQLite takes it in a declared type:
    /// "nvarchar(255)", "nvarchar(-1)", "decimal(18,2)", "bit".
    /// </summary>
    internal static string TypeName(DataTypeReference type)
    {
        if (type is SqlDataTypeReference sql)
        {
            var name = sql.SqlDataTypeOption.ToString().ToLowerInvariant();
            return sql.Parameters.Count == 0 ? name : $"{name}({string.Join(",", sql.Parameters.Select(p => p is MaxLiteral ? "-1" : p.Value))})";
        }

        var userType = type.Name.BaseIdentifier.Value.ToLowerInvariant();
        return userType == "sysname" ? "nvarchar(128)" : userType;
    }

    // ---- the T-SQL forms SQLite writes otherwise ----

    public override void Visit(NamedTableReference node)
    {
        var schema = node.SchemaObject.SchemaIdentifier?.Value;
        var view = SqlServerCatalog.View(schema, node.SchemaObject.BaseIdentifier.Value);
        if (view != null)
        {
            _catalogViews.Add(node.SchemaObject.BaseIdentifier.Value);
        }

        Replace(node, () => view != null
            ? $"({view}) AS {Quote(node.Alias?.Value ?? node.SchemaObject.BaseIdentifier.Value)}"
            : TableName(node.SchemaObject) + (node.Alias != null ? " AS " + Quote(node.Alias.Value) : string.Empty));
    }

    public override void Visit(QuerySpecification node)
    {
        if (node.TopRowFilter == null)
        {
            return;
        }

        Replace(node.TopRowFilter, () => node.TopRowFilter.Percent || node.TopRowFilter.WithTies ? throw Unsupported("TOP with PERCENT or WITH TIES") : string.Empty);
        Replace(node, () => Sql(node) + " LIMIT " + Sql(node.TopRowFilter.Expression));
    }

    public override void Visit(OffsetClause node)
        => Replace(node, () => "LIMIT " + (node.FetchExpression == null ? "-1" : Sql(node.FetchExpression)) + " OFFSET " + Sql(node.OffsetExpression));

    public override void Visit(FunctionCall node)
    {
        if (node.CallTarget != null)
        {
            return;
        }

        var name = node.FunctionName.Value.ToUpperInvariant();
        switch (name)
        {
            case "ISNULL":
                Replace(node.FunctionName, () => "ifnull");
                break;
            case "COUNT_BIG":
                Replace(node.FunctionName, () => "count");
                break;
            case "JSON_VALUE":
                Replace(node.FunctionName, () => "json_extract");
                break;
            case "SCOPE_IDENTITY" or "ERROR_MESSAGE" or "ERROR_NUMBER" or "ERROR_SEVERITY" or "ERROR_STATE" or "ERROR_LINE" or "ERROR_PROCEDURE":
                Replace(node, () => "@__" + name.ToLowerInvariant());
                break;
        }
    }

    public override void Visit(GlobalVariableExpression node) => Replace(node, () => "@__" + node.Name.TrimStart('@').ToLowerInvariant());

    public override void Visit(CastCall node) => Convert(node, node.Parameter, node.DataType, false);

    public override void Visit(ConvertCall node) => Convert(node, node.Parameter, node.DataType, false);

    public override void Visit(TryCastCall node) => Convert(node, node.Parameter, node.DataType, true);

    public override void Visit(TryConvertCall node) => Convert(node, node.Parameter, node.DataType, true);

    private void Convert(TSqlFragment node, ScalarExpression value, DataTypeReference type, bool tryConvert)
        => Replace(node, () => value is Literal literal and not NullLiteral
            ? Literal(SqlServerStandIn.ConvertValue(LiteralValue(literal), TypeName(type), tryConvert))
            : $"sqlserver_convert({Sql(value)}, '{TypeName(type)}', {(tryConvert ? 1 : 0)})");

    public override void Visit(LeftFunctionCall node) => Replace(node, () => $"substr({Sql(node.Parameters[0])}, 1, {Sql(node.Parameters[1])})");

    public override void Visit(RightFunctionCall node) => Replace(node, () => $"substr({Sql(node.Parameters[0])}, -({Sql(node.Parameters[1])}))");

    public override void Visit(IIfCall node)
        => Replace(node, () => $"CASE WHEN {Sql(node.Predicate)} THEN {Sql(node.ThenExpression)} ELSE {Sql(node.ElseExpression)} END");

    public override void Visit(BinaryExpression node)
    {
        if (node.BinaryExpressionType != BinaryExpressionType.Add)
        {
            return;
        }

        for (var i = node.FirstExpression.LastTokenIndex + 1; i < node.SecondExpression.FirstTokenIndex; i++)
        {
            if (_tokens[i].TokenType == TSqlTokenType.Plus)
            {
                Replace(node, i, i, () => IsString(node) ? "||" : "+");
            }
        }
    }

    public override void Visit(OpenJsonTableReference node)
        => Replace(node, () => "(SELECT " + string.Join(", ", node.SchemaDeclarationItems.Select(item =>
                $"sqlserver_convert(json_extract(value, {(item.Mapping != null ? Sql(item.Mapping) : $"'$.{item.ColumnDefinition.ColumnIdentifier.Value}'")}), " +
                $"'{TypeName(item.ColumnDefinition.DataType)}', 0) AS {Quote(item.ColumnDefinition.ColumnIdentifier.Value)}"))
            + $" FROM json_each({Sql(node.Variable)}{(node.RowPattern != null ? ", " + Sql(node.RowPattern) : string.Empty)})) AS {Quote(node.Alias?.Value ?? "openjson")}");

    public override void Visit(OutputClause node) => Replace(node, () => string.Empty);

    public override void Visit(OutputIntoClause node) => Replace(node, () => throw Unsupported("OUTPUT INTO"));

    /// <summary>SQLite names the column a SET assigns without its table.</summary>
    public override void Visit(AssignmentSetClause node)
    {
        if (node.Variable != null || node.AssignmentKind != AssignmentKind.Equals)
        {
            Replace(node, () => throw Unsupported("SET with a variable or a compound assignment"));
        }
        else if (node.Column?.MultiPartIdentifier?.Count > 1)
        {
            Replace(node.Column, () => Quote(node.Column.MultiPartIdentifier.Identifiers[^1].Value));
        }
    }

    /// <summary>SELECT @v = x: the batch reads x and assigns it, from "@v += x" and "@v = @v + x" it appends x.</summary>
    public override void Visit(SelectSetVariable node) => Replace(node, () => Sql(AssignedValue(node)));

    internal static ScalarExpression AssignedValue(SelectSetVariable node)
        => node.AssignmentKind == AssignmentKind.Equals
           && node.Expression is BinaryExpression { BinaryExpressionType: BinaryExpressionType.Add, FirstExpression: VariableReference self } sum
           && self.Name.Equals(node.Variable.Name, StringComparison.OrdinalIgnoreCase)
            ? sum.SecondExpression
            : node.Expression;

    public override void Visit(UpdateSpecification node)
    {
        if (node.TopRowFilter != null || node.FromClause != null)
        {
            Replace(node, () => node.TopRowFilter != null ? throw Unsupported("UPDATE TOP") : UpdateFrom(node));
        }
    }

    public override void Visit(DeleteSpecification node)
    {
        if (node.FromClause != null)
        {
            Replace(node, () => throw Unsupported("DELETE ... FROM"));
        }
        else if (node.TopRowFilter != null)
        {
            Replace(node, () => $"DELETE FROM {Sql(node.Target)} WHERE rowid IN (SELECT rowid FROM {Sql(node.Target)} {Sql(node.WhereClause)} LIMIT {Sql(node.TopRowFilter.Expression)})");
        }
    }

    /// <summary>
    /// UPDATE alias SET ... FROM table alias JOIN other ON ... WHERE ...: SQLite updates the table itself under its
    /// alias and reads the other tables in its FROM, the join conditions going to the WHERE.
    /// </summary>
    private string UpdateFrom(UpdateSpecification node)
    {
        var tables = new List<TableReference>();
        var conditions = new List<BooleanExpression>();
        void Flatten(TableReference reference)
        {
            if (reference is QualifiedJoin { QualifiedJoinType: QualifiedJoinType.Inner } join)
            {
                Flatten(join.FirstTableReference);
                Flatten(join.SecondTableReference);
                conditions.Add(join.SearchCondition);
            }
            else
            {
                tables.Add(reference);
            }
        }

        node.FromClause.TableReferences.ToList().ForEach(Flatten);
        var targetName = ((NamedTableReference)node.Target).SchemaObject.BaseIdentifier.Value;
        var target = tables.OfType<NamedTableReference>().FirstOrDefault(t =>
            (t.Alias?.Value ?? t.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase));
        string table;
        if (target != null)
        {
            tables.Remove(target);
            table = TableName(target.SchemaObject) + " AS " + Quote(target.Alias?.Value ?? targetName);
        }
        else
        {
            table = Sql(node.Target);
        }

        if (node.WhereClause != null)
        {
            conditions.Add(node.WhereClause.SearchCondition);
        }

        return $"UPDATE {table} SET {string.Join(", ", node.SetClauses.Select(Sql))}"
               + (tables.Count > 0 ? " FROM " + string.Join(", ", tables.Select(Sql)) : string.Empty)
               + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions.Select(c => "(" + Sql(c) + ")")) : string.Empty);
    }

    /// <summary>INSERT, UPDATE or DELETE; its OUTPUT INSERTED.x or DELETED.x columns as RETURNING x.</summary>
    internal string Dml(DataModificationStatement statement)
    {
        var output = statement switch
        {
            InsertStatement insert => insert.InsertSpecification.OutputClause,
            UpdateStatement update => update.UpdateSpecification.OutputClause,
            DeleteStatement delete => delete.DeleteSpecification.OutputClause,
            _ => null
        };
        var text = Statement(statement);
        if (output != null)
        {
            text += " RETURNING " + string.Join(", ", output.SelectColumns.Select(column => column switch
            {
                SelectStarExpression => "*",
                SelectScalarExpression { Expression: ColumnReferenceExpression reference } scalar =>
                    Quote(reference.MultiPartIdentifier.Identifiers[^1].Value) + (scalar.ColumnName != null ? " AS " + Quote(scalar.ColumnName.Value) : string.Empty),
                _ => Sql(column)
            }));
        }

        return text;
    }

    /// <summary>
    /// MERGE target USING source ON ...: the matched rows are updated (or deleted) first, then the source rows that
    /// match no target row are inserted, as the MERGE reads the target once before it changes it.
    /// </summary>
    internal IEnumerable<string> Merge(MergeStatement statement)
    {
        var merge = statement.MergeSpecification;
        var target = (NamedTableReference)merge.Target;
        var alias = Quote(merge.TableAlias?.Value ?? target.Alias?.Value ?? target.SchemaObject.BaseIdentifier.Value);
        var table = TableName(target.SchemaObject);
        var source = Sql(merge.TableReference);
        var on = Sql(merge.SearchCondition);
        foreach (var clause in merge.ActionClauses.OrderBy(c => c.Condition == MergeCondition.Matched ? 0 : 1))
        {
            var extra = clause.SearchCondition != null ? $" AND ({Sql(clause.SearchCondition)})" : string.Empty;
            switch (clause.Condition, clause.Action)
            {
                case (MergeCondition.Matched, UpdateMergeAction update):
                    yield return $"UPDATE {table} AS {alias} SET {string.Join(", ", update.SetClauses.Select(Sql))} FROM {source} WHERE ({on}){extra}";
                    break;
                case (MergeCondition.Matched, DeleteMergeAction):
                    yield return $"DELETE FROM {table} AS {alias} WHERE EXISTS (SELECT 1 FROM {source} WHERE ({on}){extra})";
                    break;
                case (MergeCondition.NotMatched or MergeCondition.NotMatchedByTarget, InsertMergeAction insert):
                    var values = ((ValuesInsertSource)insert.Source).RowValues[0].ColumnValues;
                    yield return $"INSERT INTO {table} ({string.Join(", ", insert.Columns.Select(c => Quote(c.MultiPartIdentifier.Identifiers[^1].Value)))}) " +
                                 $"SELECT {string.Join(", ", values.Select(Sql))} FROM {source} WHERE NOT EXISTS (SELECT 1 FROM {table} AS {alias} WHERE {on}){extra}";
                    break;
                default:
                    throw Unsupported("MERGE with WHEN NOT MATCHED BY SOURCE");
            }
        }
    }

    /// <summary>CREATE TABLE with its columns, keys and checks, then its inline indexes.</summary>
    internal IEnumerable<string> CreateTable(CreateTableStatement statement)
    {
        var definition = statement.Definition;
        var identity = definition.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
        var parts = definition.ColumnDefinitions.Select(c => Column(c, c == identity)).ToList();

        // A key that names its columns belongs to the table even where it follows a column without a comma.
        foreach (var constraint in definition.TableConstraints.Concat(definition.ColumnDefinitions.SelectMany(c => c.Constraints).Where(NamesColumns)))
        {
            if (constraint is UniqueConstraintDefinition { IsPrimaryKey: true } key && identity != null
                && key.Columns.Count == 1 && key.Columns[0].Column.MultiPartIdentifier.Identifiers[^1].Value.Equals(identity.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            parts.Add(Constraint(constraint));
        }

        yield return $"CREATE {(statement.SchemaObjectName.BaseIdentifier.Value.StartsWith('#') ? "TEMP " : string.Empty)}TABLE {TableName(statement.SchemaObjectName)} (\n  {string.Join(",\n  ", parts)}\n)";
        foreach (var index in definition.Indexes)
        {
            yield return Index(index.Unique, index.Name.Value, statement.SchemaObjectName, index.Columns, index.FilterPredicate);
        }
    }

    /// <summary>
    /// A column as SQLite keeps it: its T-SQL type as the declared type, NOT NULL, DEFAULT, case-insensitive text
    /// (SQL Server's default collation) and, for (n) text, a check that stands for SQL Server's truncation error.
    /// An identity column is SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, its T-SQL type kept in a comment.
    /// </summary>
    internal string Column(ColumnDefinition column, bool identity)
    {
        var name = Quote(column.ColumnIdentifier.Value);
        if (column.ComputedColumnExpression != null)
        {
            var computedType = TypeOf(column.ComputedColumnExpression) ?? "sql_variant";
            return $"{name} {(computedType == "nvarchar" ? "nvarchar(128)" : computedType)} GENERATED ALWAYS AS ({Sql(column.ComputedColumnExpression)}) VIRTUAL";
        }

        var type = TypeName(column.DataType);
        if (identity)
        {
            return $"{name} INTEGER /*{SqlServerTypes.Parse(type).Name}*/ PRIMARY KEY AUTOINCREMENT";
        }

        var text = new StringBuilder(name).Append(' ').Append(type);
        if (column.Constraints.OfType<NullableConstraintDefinition>().Any(c => !c.Nullable))
        {
            text.Append(" NOT NULL");
        }

        if (column.DefaultConstraint != null)
        {
            text.Append(" DEFAULT (").Append(Sql(column.DefaultConstraint.Expression).Trim()).Append(')');
        }

        text.Append(Text(column.ColumnIdentifier.Value, type));
        foreach (var constraint in column.Constraints.Where(c => c is not NullableConstraintDefinition && !NamesColumns(c)))
        {
            text.Append(' ').Append(constraint switch
            {
                UniqueConstraintDefinition { IsPrimaryKey: true } => "PRIMARY KEY",
                UniqueConstraintDefinition => "UNIQUE",
                _ => Constraint(constraint)
            });
        }

        return text.ToString();
    }

    private static bool NamesColumns(ConstraintDefinition constraint)
        => constraint is UniqueConstraintDefinition { Columns.Count: > 0 } or ForeignKeyConstraintDefinition { Columns.Count: > 0 };

    /// <summary>COLLATE NOCASE for text; the length check for text of a given length.</summary>
    internal static string Text(string column, string type)
    {
        var (name, length) = SqlServerTypes.Parse(type);
        if (!SqlServerTypes.IsCharacter(name))
        {
            return string.Empty;
        }

        return " COLLATE NOCASE" + (length > 0 ? $" CONSTRAINT {Quote("sqlserver_length " + column)} CHECK (length({Quote(column)}) <= {length})" : string.Empty);
    }

    private string Constraint(ConstraintDefinition constraint)
    {
        var name = constraint.ConstraintIdentifier != null ? "CONSTRAINT " + Quote(constraint.ConstraintIdentifier.Value) + " " : string.Empty;
        return name + constraint switch
        {
            UniqueConstraintDefinition unique => $"{(unique.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE")} ({string.Join(", ", unique.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers[^1].Value)))})",
            ForeignKeyConstraintDefinition key =>
                (key.Columns.Count > 0 ? $"FOREIGN KEY ({string.Join(", ", key.Columns.Select(c => Quote(c.Value)))}) " : string.Empty)
                + $"REFERENCES {Quote(key.ReferenceTableName.BaseIdentifier.Value)} ({string.Join(", ", key.ReferencedTableColumns.Select(c => Quote(c.Value)))})"
                + Action("DELETE", key.DeleteAction) + Action("UPDATE", key.UpdateAction),
            CheckConstraintDefinition check => $"CHECK ({Sql(check.CheckCondition)})",
            _ => throw Unsupported(constraint.GetType().Name)
        };
    }

    private static string Action(string on, DeleteUpdateAction action) => action switch
    {
        DeleteUpdateAction.Cascade => $" ON {on} CASCADE",
        DeleteUpdateAction.SetNull => $" ON {on} SET NULL",
        DeleteUpdateAction.SetDefault => $" ON {on} SET DEFAULT",
        _ => string.Empty
    };

    /// <summary>CREATE [UNIQUE] INDEX in the table's schema; INCLUDE columns have no place in SQLite's index.</summary>
    internal string Index(bool unique, string name, SchemaObjectName table, IEnumerable<ColumnWithSortOrder> columns, BooleanExpression filter)
        => $"CREATE {(unique ? "UNIQUE " : string.Empty)}INDEX {Quote(SchemaOf(table))}.{Quote(name)} ON {Quote(table.BaseIdentifier.Value)} "
           + $"({string.Join(", ", columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers[^1].Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : string.Empty)))})"
           + (filter != null ? " WHERE " + Sql(filter) : string.Empty);

    // ---- the SQL Server types of expressions ----

    /// <summary>The SQL Server type of each result column whose expression tells it; null where the column does.</summary>
    internal IReadOnlyList<string> ResultTypes(QueryExpression query)
    {
        while (query is BinaryQueryExpression union)
        {
            query = union.FirstQueryExpression;
        }

        if (query is QueryParenthesisExpression parenthesis)
        {
            return ResultTypes(parenthesis.QueryExpression);
        }

        if (query is not QuerySpecification specification || specification.SelectElements.Any(e => e is not SelectScalarExpression))
        {
            return null;
        }

        return specification.SelectElements.Cast<SelectScalarExpression>().Select(e => TypeOf(e.Expression)).ToList();
    }

    internal bool IsString(ScalarExpression expression) => expression is BinaryExpression { BinaryExpressionType: BinaryExpressionType.Add } sum
        ? IsString(sum.FirstExpression) || IsString(sum.SecondExpression)
        : SqlServerTypes.IsCharacter(SqlServerTypes.Parse(TypeOf(expression)).Name);

    private static readonly string[] NumericRanks = ["bit", "tinyint", "smallint", "int", "bigint", "money", "decimal", "numeric", "real", "float"];

    internal string TypeOf(ScalarExpression expression) => expression switch
    {
        IntegerLiteral integer => long.TryParse(integer.Value, out var value) && value is >= int.MinValue and <= int.MaxValue ? "int" : "bigint",
        NumericLiteral => "decimal",
        RealLiteral => "float",
        StringLiteral text => text.IsNational ? "nvarchar" : "varchar",
        VariableReference variable => _variableType(variable.Name),
        GlobalVariableExpression global => global.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? "numeric" : "int",
        ParenthesisExpression parenthesis => TypeOf(parenthesis.Expression),
        UnaryExpression unary => TypeOf(unary.Expression),
        CastCall cast => TypeName(cast.DataType),
        ConvertCall convert => TypeName(convert.DataType),
        TryCastCall cast => TypeName(cast.DataType),
        TryConvertCall convert => TypeName(convert.DataType),
        ScalarSubquery subquery => ResultTypes(subquery.QueryExpression)?.FirstOrDefault(),
        SearchedCaseExpression searched => searched.WhenClauses.Select(w => TypeOf(w.ThenExpression)).FirstOrDefault(t => t != null) ?? TypeOf(searched.ElseExpression),
        SimpleCaseExpression simple => simple.WhenClauses.Select(w => TypeOf(w.ThenExpression)).FirstOrDefault(t => t != null) ?? TypeOf(simple.ElseExpression),
        CoalesceExpression coalesce => coalesce.Expressions.Select(TypeOf).FirstOrDefault(t => t != null),
        NullIfExpression nullIf => TypeOf(nullIf.FirstExpression),
        IIfCall iif => TypeOf(iif.ThenExpression) ?? TypeOf(iif.ElseExpression),
        LeftFunctionCall or RightFunctionCall => "nvarchar",
        BinaryExpression sum when sum.BinaryExpressionType == BinaryExpressionType.Add && IsString(sum) => "nvarchar",
        BinaryExpression binary => Wider(TypeOf(binary.FirstExpression), TypeOf(binary.SecondExpression)),
        FunctionCall call => FunctionType(call),
        ColumnReferenceExpression column when _catalogViews.Count > 0 && column.MultiPartIdentifier != null
                                              && SqlServerCatalog.ColumnTypes.TryGetValue(column.MultiPartIdentifier.Identifiers[^1].Value, out var type) => type,
        _ => null
    };

    private static string Wider(string first, string second)
    {
        if (first == null || second == null)
        {
            return null;
        }

        var ranks = new[] { SqlServerTypes.Parse(first).Name, SqlServerTypes.Parse(second).Name }.Select(t => Array.IndexOf(NumericRanks, t)).ToArray();
        return ranks.All(r => r >= 0) ? NumericRanks[Math.Max(Math.Max(ranks[0], ranks[1]), 3)] : null;
    }

    private string FunctionType(FunctionCall call)
    {
        ScalarExpression Argument(int i) => call.Parameters.Count > i ? call.Parameters[i] : null;
        return call.FunctionName.Value.ToUpperInvariant() switch
        {
            "COUNT" or "OBJECT_ID" or "SCHEMA_ID" or "LEN" or "CHARINDEX" or "DATALENGTH" or "ERROR_NUMBER" or "ERROR_SEVERITY" or "ERROR_STATE" or "ERROR_LINE" => "int",
            "COUNT_BIG" => "bigint",
            "SCOPE_IDENTITY" or "IDENT_CURRENT" => "numeric",
            "GETDATE" or "GETUTCDATE" => "datetime",
            "SYSDATETIME" => "datetime2",
            "NEWID" => "uniqueidentifier",
            "ISNULL" => TypeOf(Argument(0)) ?? TypeOf(Argument(1)),
            "MAX" or "MIN" or "SUM" or "AVG" or "ABS" or "ROUND" or "FLOOR" or "CEILING" => TypeOf(Argument(0)),
            "OBJECT_NAME" or "OBJECT_SCHEMA_NAME" or "SCHEMA_NAME" or "QUOTENAME" or "UPPER" or "LOWER" or "LTRIM" or "RTRIM" or "TRIM" or "REPLACE"
                or "SUBSTRING" or "CONCAT" or "FORMAT" or "STR" or "CHAR" or "NCHAR" or "ERROR_MESSAGE" or "ERROR_PROCEDURE" or "REPLICATE" or "STUFF"
                or "REVERSE" or "JSON_VALUE" or "DB_NAME" => "nvarchar",
            _ => null
        };
    }

    // ---- literals ----

    internal static object LiteralValue(Literal literal) => literal switch
    {
        IntegerLiteral integer => long.Parse(integer.Value, CultureInfo.InvariantCulture),
        NumericLiteral or RealLiteral or MoneyLiteral => double.Parse(literal.Value, CultureInfo.InvariantCulture),
        NullLiteral => null,
        _ => literal.Value
    };

    internal static string Literal(object value) => value switch
    {
        null => "NULL",
        string text => "'" + text.Replace("'", "''") + "'",
        double real => real.ToString("R", CultureInfo.InvariantCulture),
        _ => System.Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    internal static SqlException Unsupported(string what)
        => new($"The database stand-in does not run this T-SQL: {what}.", 40517);
}
