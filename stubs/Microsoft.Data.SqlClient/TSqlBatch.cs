// Stand-in for SQL Server's running of a T-SQL batch: ScriptDom parses the command text, and the batch's statements
// run one by one as SQL Server runs them: variables (DECLARE, SET, SELECT @v = ...), IF/ELSE and WHILE,
// BEGIN TRANSACTION/COMMIT/ROLLBACK and @@TRANCOUNT, BEGIN TRY ... END TRY BEGIN CATCH ... END CATCH (the catch runs
// when a statement of the try fails, THROW and RAISERROR raise a SqlException), SET NOCOUNT, EXEC of a stored
// procedure, of sp_executesql, sp_rename or a string, CREATE PROCEDURE, TRUNCATE TABLE, DBCC CHECKIDENT and ALTER
// TABLE; each query and data statement runs as the SQLite statement TSqlTranslator writes for it. The command's
// parameters are the batch's first variables; its result sets and rows affected are those of SqlClient.
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Microsoft.Data.SqlClient;

internal sealed class TSqlBatch
{
    private sealed class Variable
    {
        internal string Type;
        internal object Value;
    }

    /// <summary>RETURN: leaves the batch or procedure.</summary>
    private sealed class ReturnSignal : Exception;

    private readonly SqlConnection _connection;
    private readonly List<ResultSet> _results;
    private readonly Dictionary<string, Variable> _variables = new(StringComparer.OrdinalIgnoreCase);
    private TSqlTranslator _translator;
    private int _recordsAffected = -1;
    private long? _scopeIdentity;
    private int _rowCount;
    private bool _noCount;
    private SqlException _caught;

    private TSqlBatch(SqlConnection connection, List<ResultSet> results)
    {
        _connection = connection;
        _results = results;
    }

    private SqliteConnection Sqlite => _connection.Inner;

    /// <summary>Runs a command's text (or its stored procedure) with its parameters.</summary>
    internal static (List<ResultSet> Results, int RecordsAffected) Execute(SqlConnection connection, string text, CommandType type, SqlParameterCollection parameters, int timeoutSeconds)
    {
        if (connection?.State != ConnectionState.Open)
        {
            throw new InvalidOperationException("The command requires an open and available Connection.");
        }

        // A timeout of 0 waits as long as it takes, as SqlClient's does.
        SQLitePCL.raw.sqlite3_busy_timeout(connection.Inner.Handle, timeoutSeconds <= 0 ? int.MaxValue : timeoutSeconds * 1000);
        if (SQLitePCL.raw.sqlite3_get_autocommit(connection.Inner.Handle) != 0)
        {
            connection.TranCount = 0;
        }

        var batch = new TSqlBatch(connection, []);
        foreach (SqlParameter parameter in parameters)
        {
            var name = parameter.ParameterName.StartsWith('@') ? parameter.ParameterName : "@" + parameter.ParameterName;
            var value = parameter.Value is DBNull ? null : parameter.Value;
            batch._variables[name] = new Variable { Type = SqlServerTypes.TypeOfValue(value) ?? parameter.SqlDbType.ToString().ToLowerInvariant(), Value = value };
        }

        try
        {
            if (type == CommandType.StoredProcedure)
            {
                batch.RunProcedure(text, batch._variables.ToDictionary(v => v.Key, v => v.Value.Value, StringComparer.OrdinalIgnoreCase));
            }
            else
            {
                batch.Run(text);
            }
        }
        catch (ReturnSignal)
        {
        }

        return (batch._results, batch._recordsAffected);
    }

    /// <summary>The SQLite text of a command of one query or data statement, null for any other text.</summary>
    internal static string TranslateStatement(string text)
    {
        var script = Parse(text);
        var statements = script.Batches.SelectMany(b => b.Statements).ToList();
        if (statements.Count != 1)
        {
            return null;
        }

        var translator = new TSqlTranslator(script, _ => null);
        return statements[0] switch
        {
            SelectStatement select => translator.Statement(select),
            InsertStatement or UpdateStatement or DeleteStatement => translator.Dml((DataModificationStatement)statements[0]),
            _ => null
        };
    }

    private static TSqlScript Parse(string text)
    {
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(text ?? string.Empty), out var errors);
        if (errors.Count > 0)
        {
            throw new SqlException($"Incorrect syntax (line {errors[0].Line}, column {errors[0].Column}): {errors[0].Message}", 102);
        }

        return script;
    }

    private void Run(string text)
    {
        var script = Parse(text);
        _translator = new TSqlTranslator(script, name => _variables.TryGetValue(name, out var v) ? v.Type : null);
        if (_translator.ReadsModules)
        {
            SqlServerCatalog.EnsureModules(Sqlite);
        }

        foreach (var batch in script.Batches)
        {
            Run(batch.Statements);
        }
    }

    private void Run(IEnumerable<TSqlStatement> statements)
    {
        foreach (var statement in statements)
        {
            Run(statement);
        }
    }

    private void Run(TSqlStatement statement)
    {
        switch (statement)
        {
            case BeginEndBlockStatement block:
                Run(block.StatementList.Statements);
                break;
            case TryCatchStatement tryCatch:
                try
                {
                    Run(tryCatch.TryStatements.Statements);
                }
                catch (SqlException ex)
                {
                    var outer = _caught;
                    _caught = ex;
                    try
                    {
                        Run(tryCatch.CatchStatements.Statements);
                    }
                    finally
                    {
                        _caught = outer;
                    }
                }

                break;
            case IfStatement ifStatement:
                if (Predicate(ifStatement.Predicate))
                {
                    Run(ifStatement.ThenStatement);
                }
                else if (ifStatement.ElseStatement != null)
                {
                    Run(ifStatement.ElseStatement);
                }

                break;
            case WhileStatement loop:
                while (Predicate(loop.Predicate))
                {
                    Run(loop.Statement);
                }

                break;
            case DeclareVariableStatement declare:
                foreach (var element in declare.Declarations)
                {
                    var type = TSqlTranslator.TypeName(element.DataType);
                    _variables[element.VariableName.Value] = new Variable { Type = type, Value = element.Value == null ? null : Typed(Evaluate(element.Value), type) };
                }

                break;
            case SetVariableStatement set:
                Assign(set.Variable.Name, set.AssignmentKind, Evaluate(set.Expression));
                break;
            case PredicateSetStatement options:
                if (options.Options.HasFlag(SetOptions.NoCount))
                {
                    _noCount = options.IsOn;
                }

                break;
            case BeginTransactionStatement:
                if (_connection.TranCount == 0 && SQLitePCL.raw.sqlite3_get_autocommit(Sqlite.Handle) != 0)
                {
                    SqliteStatements.Execute(Sqlite, "BEGIN IMMEDIATE");
                }

                _connection.TranCount++;
                break;
            case CommitTransactionStatement:
                if (_connection.TranCount == 0)
                {
                    throw new SqlException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
                }

                if (--_connection.TranCount == 0 && SQLitePCL.raw.sqlite3_get_autocommit(Sqlite.Handle) == 0)
                {
                    SqliteStatements.Execute(Sqlite, "COMMIT");
                }

                break;
            case RollbackTransactionStatement:
                if (SQLitePCL.raw.sqlite3_get_autocommit(Sqlite.Handle) != 0)
                {
                    throw new SqlException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
                }

                SqliteStatements.Execute(Sqlite, "ROLLBACK");
                _connection.TranCount = 0;
                break;
            case ThrowStatement throwStatement:
                if (throwStatement.ErrorNumber == null)
                {
                    throw _caught ?? new SqlException("THROW without parameters should be executed inside a CATCH block.", 10704);
                }

                throw new SqlException(Convert.ToString(Evaluate(throwStatement.Message), CultureInfo.InvariantCulture),
                    Convert.ToInt32(Evaluate(throwStatement.ErrorNumber), CultureInfo.InvariantCulture), state: Convert.ToByte(Evaluate(throwStatement.State), CultureInfo.InvariantCulture));
            case RaiseErrorStatement raise:
                RaiseError(raise);
                break;
            case PrintStatement:
                break;
            case ReturnStatement:
                throw new ReturnSignal();
            case ExecuteStatement execute:
                Execute(execute.ExecuteSpecification);
                break;
            case ProcedureStatementBody procedure when statement is CreateProcedureStatement or CreateOrAlterProcedureStatement or AlterProcedureStatement:
                var name = procedure.ProcedureReference.Name;
                SqlServerCatalog.SaveModule(Sqlite, name.SchemaIdentifier?.Value, name.BaseIdentifier.Value, "P",
                    _translator.Sql(procedure), statement is not CreateProcedureStatement);
                break;
            case DropProcedureStatement drop:
                foreach (var procedureName in drop.Objects)
                {
                    SqlServerCatalog.DropModule(Sqlite, procedureName.BaseIdentifier.Value);
                }

                break;
            case CreateSchemaStatement schema:
                throw new SqlException($"There is already an object named '{schema.Name.Value}' in the database.", 2714);
            case CreateTableStatement create:
                foreach (var sql in _translator.CreateTable(create))
                {
                    SqliteStatements.Execute(Sqlite, sql);
                }

                break;
            case CreateIndexStatement index:
                SqliteStatements.Execute(Sqlite, _translator.Index(index.Unique, index.Name.Value, index.OnName, index.Columns, index.FilterPredicate));
                break;
            case DropTableStatement dropTable:
                foreach (var table in dropTable.Objects)
                {
                    SqliteStatements.Execute(Sqlite, $"DROP TABLE {(dropTable.IsIfExists ? "IF EXISTS " : string.Empty)}{TSqlTranslator.TableName(table)}");
                }

                break;
            case DropIndexStatement dropIndex:
                foreach (var clause in dropIndex.DropIndexClauses.Cast<DropIndexClause>())
                {
                    SqliteStatements.Execute(Sqlite, $"DROP INDEX {(dropIndex.IsIfExists ? "IF EXISTS " : string.Empty)}{TSqlTranslator.Quote(TSqlTranslator.SchemaOf(clause.Object))}.{TSqlTranslator.Quote(clause.Index.Value)}");
                }

                break;
            case DropTriggerStatement dropTrigger:
                foreach (var trigger in dropTrigger.Objects)
                {
                    SqliteStatements.Execute(Sqlite, $"DROP TRIGGER {(dropTrigger.IsIfExists ? "IF EXISTS " : string.Empty)}{TSqlTranslator.TableName(trigger)}");
                }

                break;
            case DropSecurityPolicyStatement dropPolicy:
                if (!dropPolicy.IsIfExists)
                {
                    throw new SqlException("Cannot drop the security policy, because it does not exist.", 15151);
                }

                break;
            case TruncateTableStatement truncate:
                var truncated = truncate.TableName;
                SqliteStatements.Execute(Sqlite, $"DELETE FROM {TSqlTranslator.TableName(truncated)}");
                ResetIdentity(truncated, null);
                break;
            case DbccStatement dbcc when dbcc.Command == DbccCommand.CheckIdent:
                CheckIdent(dbcc);
                break;
            case AlterTableStatement alter:
                SqliteSchemaEditor.Alter(Sqlite, _translator, alter);
                break;
            case SelectStatement select:
                Select(select);
                break;
            case InsertStatement or UpdateStatement or DeleteStatement:
                Modify((DataModificationStatement)statement, [_translator.Dml((DataModificationStatement)statement)]);
                break;
            case MergeStatement merge:
                Modify(merge, _translator.Merge(merge).ToList());
                break;
            default:
                throw TSqlTranslator.Unsupported(statement.GetType().Name);
        }
    }

    private void Select(SelectStatement select)
    {
        if (select.Into != null)
        {
            throw TSqlTranslator.Unsupported("SELECT INTO");
        }

        var sql = _translator.Statement(select);
        if (select.QueryExpression is QuerySpecification specification && specification.SelectElements.Any(e => e is SelectSetVariable))
        {
            var assignments = specification.SelectElements.Cast<SelectSetVariable>().ToList();
            var (rows, _) = SqliteStatements.Run(Sqlite, sql, Parameter);
            foreach (var row in rows.Rows)
            {
                for (var i = 0; i < assignments.Count; i++)
                {
                    var appends = assignments[i].AssignmentKind == AssignmentKind.AddEquals || TSqlTranslator.AssignedValue(assignments[i]) != assignments[i].Expression;
                    Assign(assignments[i].Variable.Name, appends ? AssignmentKind.AddEquals : assignments[i].AssignmentKind, row[i]);
                }
            }

            _rowCount = rows.Rows.Count;
            return;
        }

        var (result, _) = SqliteStatements.Run(Sqlite, sql, Parameter, _translator.ResultTypes(select.QueryExpression));
        _results.Add(result);
        _rowCount = result.Rows.Count;
    }

    private void Modify(TSqlStatement statement, List<string> sqlStatements)
    {
        var changes = 0;
        foreach (var sql in sqlStatements)
        {
            var (rows, changed) = SqliteStatements.Run(Sqlite, sql, Parameter);
            if (rows != null)
            {
                _results.Add(rows);
            }

            changes += changed;
        }

        if (statement is InsertStatement { InsertSpecification.Target: NamedTableReference target } && changes > 0
            && SqliteStatements.TableSql(Sqlite, TSqlTranslator.SchemaOf(target.SchemaObject), target.SchemaObject.BaseIdentifier.Value) is { } table
            && table.Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase))
        {
            _scopeIdentity = SQLitePCL.raw.sqlite3_last_insert_rowid(Sqlite.Handle);
        }

        _rowCount = changes;
        if (!_noCount)
        {
            _recordsAffected = Math.Max(_recordsAffected, 0) + changes;
        }
    }

    // ---- values ----

    /// <summary>A value the batch knows by name: a variable, a parameter, or @@ROWCOUNT, SCOPE_IDENTITY() and the like.</summary>
    private object Parameter(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "@__scope_identity" or "@__identity":
                return _scopeIdentity;
            case "@__rowcount":
                return _rowCount;
            case "@__trancount":
                return _connection.TranCount;
            case "@__error":
                return 0;
            case "@__error_message":
                return _caught?.Message;
            case "@__error_number":
                return _caught?.Number;
            case "@__error_severity":
                return _caught?.Class;
            case "@__error_state":
                return _caught?.State;
            case "@__error_line":
                return _caught == null ? null : 1;
            case "@__error_procedure":
                return null;
        }

        return _variables.TryGetValue(name, out var variable)
            ? variable.Value
            : throw new SqlException($"Must declare the scalar variable \"{name}\".", 137);
    }

    private object Evaluate(ScalarExpression expression)
    {
        switch (expression)
        {
            case null:
                return null;
            case Literal literal:
                return TSqlTranslator.LiteralValue(literal);
            case VariableReference variable:
                return Parameter(variable.Name);
        }

        var (rows, _) = SqliteStatements.Run(Sqlite, "SELECT " + _translator.Sql(expression), Parameter, [_translator.TypeOf(expression)]);
        var value = rows.Rows.Count == 0 ? null : rows.Rows[0][0];
        return value is DBNull ? null : value;
    }

    private bool Predicate(BooleanExpression predicate)
        => Convert.ToInt64(SqliteStatements.Scalar(Sqlite, $"SELECT CASE WHEN {_translator.Sql(predicate)} THEN 1 ELSE 0 END", Parameter), CultureInfo.InvariantCulture) == 1;

    private static object Typed(object value, string type)
    {
        if (value == null || value is DBNull)
        {
            return null;
        }

        var (name, length) = SqlServerTypes.Parse(type);
        if (SqlServerTypes.IsCharacter(name))
        {
            var text = value is double d ? d.ToString("G15", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return length > 0 && text.Length > length ? text[..length.Value] : text;
        }

        if (value is string s && name is "int" or "bigint" or "smallint" or "tinyint" or "bit" or "float" or "real" or "decimal" or "numeric")
        {
            value = SqlServerStandIn.ConvertValue(s, type, false);
        }

        return SqlServerTypes.ToClr(value, SqlServerTypes.ClrType(type) ?? value.GetType());
    }

    private void Assign(string name, AssignmentKind kind, object value)
    {
        if (!_variables.TryGetValue(name, out var variable))
        {
            throw new SqlException($"Must declare the scalar variable \"{name}\".", 137);
        }

        value = value is DBNull ? null : value;
        if (kind == AssignmentKind.AddEquals)
        {
            value = variable.Value == null || value == null ? null
                : SqlServerTypes.IsCharacter(SqlServerTypes.Parse(variable.Type).Name)
                    ? Convert.ToString(variable.Value, CultureInfo.InvariantCulture) + Convert.ToString(value, CultureInfo.InvariantCulture)
                    : Convert.ToDouble(variable.Value, CultureInfo.InvariantCulture) + Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        else if (kind != AssignmentKind.Equals)
        {
            throw TSqlTranslator.Unsupported("SET with " + kind);
        }

        variable.Value = Typed(value, variable.Type);
    }

    private void RaiseError(RaiseErrorStatement raise)
    {
        var first = Evaluate(raise.FirstParameter);
        var severity = Convert.ToInt32(Evaluate(raise.SecondParameter), CultureInfo.InvariantCulture);
        var arguments = raise.OptionalParameters.Select(Evaluate).ToList();
        var next = 0;
        var message = System.Text.RegularExpressions.Regex.Replace(Convert.ToString(first, CultureInfo.InvariantCulture) ?? string.Empty, "%[-+ 0#]*\\d*[sdiuxXo]",
            _ => next < arguments.Count ? Convert.ToString(arguments[next++], CultureInfo.InvariantCulture) : "(null)");
        if (severity > 10)
        {
            throw new SqlException(message, first is long number ? (int)number : 50000, severity: (byte)severity,
                state: Convert.ToByte(Evaluate(raise.ThirdParameter), CultureInfo.InvariantCulture));
        }
    }

    // ---- EXEC ----

    private void Execute(ExecuteSpecification specification)
    {
        switch (specification.ExecutableEntity)
        {
            case ExecutableStringList strings:
                RunDynamic(string.Concat(strings.Strings.Select(s => Convert.ToString(Evaluate(s), CultureInfo.InvariantCulture))), []);
                break;
            case ExecutableProcedureReference { ProcedureReference.ProcedureReference: { } reference } procedure:
                var name = reference.Name.BaseIdentifier.Value;
                var arguments = procedure.Parameters.Select(p => (Name: p.Variable?.Name, Value: Evaluate(p.ParameterValue))).ToList();
                switch (name.ToLowerInvariant())
                {
                    case "sp_executesql":
                        ExecuteSql(arguments);
                        break;
                    case "sp_rename":
                        SqliteSchemaEditor.Rename(Sqlite, Convert.ToString(arguments[0].Value, CultureInfo.InvariantCulture),
                            Convert.ToString(arguments[1].Value, CultureInfo.InvariantCulture), arguments.Count > 2 ? Convert.ToString(arguments[2].Value, CultureInfo.InvariantCulture) : null);
                        break;
                    default:
                        RunProcedure(name, arguments.Select((a, i) => (a.Name ?? "#" + i, a.Value)).ToDictionary(a => a.Item1, a => a.Value, StringComparer.OrdinalIgnoreCase));
                        break;
                }

                break;
            default:
                throw TSqlTranslator.Unsupported("EXEC of " + specification.ExecutableEntity.GetType().Name);
        }
    }

    /// <summary>sp_executesql @stmt, N'@a int, @b nvarchar(10)', @a = 1, @b = N'x'.</summary>
    private void ExecuteSql(List<(string Name, object Value)> arguments)
    {
        var variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        if (arguments.Count > 1 && arguments[1].Value is string declarations && !string.IsNullOrWhiteSpace(declarations))
        {
            var declared = (TSqlScript)new TSql160Parser(true).Parse(new StringReader("DECLARE " + declarations), out _);
            var elements = declared.Batches.SelectMany(b => b.Statements).OfType<DeclareVariableStatement>().SelectMany(d => d.Declarations).ToList();
            for (var i = 0; i < elements.Count; i++)
            {
                var type = TSqlTranslator.TypeName(elements[i].DataType);
                var argument = arguments.Skip(2).FirstOrDefault(a => elements[i].VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase));
                var value = argument.Name != null ? argument.Value : arguments.Count > i + 2 && arguments[i + 2].Name == null ? arguments[i + 2].Value : null;
                variables[elements[i].VariableName.Value] = new Variable { Type = type, Value = Typed(value, type) };
            }
        }

        RunDynamic(Convert.ToString(arguments[0].Value, CultureInfo.InvariantCulture), variables);
    }

    /// <summary>Dynamic SQL runs as a batch of its own on the same connection: it sees none of this batch's variables.</summary>
    private void RunDynamic(string text, Dictionary<string, Variable> variables)
    {
        var batch = new TSqlBatch(_connection, _results) { _noCount = _noCount };
        foreach (var variable in variables)
        {
            batch._variables[variable.Key] = variable.Value;
        }

        try
        {
            batch.Run(text);
        }
        catch (ReturnSignal)
        {
        }

        _rowCount = batch._rowCount;
        _recordsAffected = batch._recordsAffected < 0 ? _recordsAffected : Math.Max(_recordsAffected, 0) + batch._recordsAffected;
    }

    /// <summary>A stored procedure the update scripts created, run with its parameters by name or position.</summary>
    private void RunProcedure(string name, Dictionary<string, object> arguments)
    {
        var definition = SqlServerCatalog.LoadModule(Sqlite, SqlServerStandIn.SplitName(name)[^1])
                         ?? throw new SqlException($"Could not find stored procedure '{name}'.", 2812);
        var script = Parse(definition);
        var procedure = script.Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().Single();
        var batch = new TSqlBatch(_connection, _results);
        batch._translator = new TSqlTranslator(script, n => batch._variables.TryGetValue(n, out var v) ? v.Type : null);
        for (var i = 0; i < procedure.Parameters.Count; i++)
        {
            var parameter = procedure.Parameters[i];
            var type = TSqlTranslator.TypeName(parameter.DataType);
            var value = arguments.TryGetValue(parameter.VariableName.Value, out var named) ? named
                : arguments.TryGetValue("#" + i, out var positional) ? positional
                : parameter.Value != null ? TSqlTranslator.LiteralValue((Literal)parameter.Value)
                : throw new SqlException($"Procedure or function '{name}' expects parameter '{parameter.VariableName.Value}', which was not supplied.", 201);
            batch._variables[parameter.VariableName.Value] = new Variable { Type = type, Value = Typed(value, type) };
        }

        try
        {
            batch.Run(procedure.StatementList.Statements);
        }
        catch (ReturnSignal)
        {
        }

        _recordsAffected = batch._recordsAffected < 0 ? _recordsAffected : Math.Max(_recordsAffected, 0) + batch._recordsAffected;
    }

    // ---- identity ----

    /// <summary>
    /// TRUNCATE gives the identity its seed again; DBCC CHECKIDENT (RESEED, n) makes n the next value of a table that
    /// holds no rows, n + 1 the next of one that does.
    /// </summary>
    private void ResetIdentity(SchemaObjectName table, long? reseed)
    {
        var schema = TSqlTranslator.Quote(TSqlTranslator.SchemaOf(table));
        var name = table.BaseIdentifier.Value;
        if (SqliteStatements.Scalar(Sqlite, $"SELECT 1 FROM {schema}.sqlite_master WHERE name = 'sqlite_sequence'", Parameter) == null)
        {
            return;
        }

        SqliteStatements.Run(Sqlite, $"DELETE FROM {schema}.sqlite_sequence WHERE name = @name COLLATE NOCASE", _ => name);
        if (reseed != null)
        {
            var empty = SqliteStatements.Scalar(Sqlite, $"SELECT 1 FROM {TSqlTranslator.TableName(table)} LIMIT 1", Parameter) == null;
            var values = new Dictionary<string, object> { ["@name"] = name, ["@seq"] = empty ? reseed - 1 : reseed };
            SqliteStatements.Run(Sqlite, $"INSERT INTO {schema}.sqlite_sequence (name, seq) VALUES (@name, @seq)", p => values[p]);
        }
    }

    private void CheckIdent(DbccStatement dbcc)
    {
        var values = dbcc.Literals.Select(l => l.Value).ToList();
        var tableName = Convert.ToString(Evaluate(values[0]), CultureInfo.InvariantCulture);
        var parts = SqlServerStandIn.SplitName(tableName);
        var table = new SchemaObjectName();
        if (parts.Length > 1)
        {
            table.Identifiers.Add(new Identifier { Value = parts[^2] });
        }

        table.Identifiers.Add(new Identifier { Value = parts[^1] });
        if (values.Count > 2 && values[1] is IdentifierLiteral { Value: var option } && option.Equals("RESEED", StringComparison.OrdinalIgnoreCase))
        {
            ResetIdentity(table, Convert.ToInt64(Evaluate(values[2]), CultureInfo.InvariantCulture));
        }
    }
}
