using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Obdenix.HUB.Data;

/// <summary>
/// Checks the SQL script a user sends to read flow output lists or shared variable lists. It must be
/// one SELECT that reads nothing but the lists the user may read, named by their list name or by
/// their table ("flowlist.Name", "variablelist.Name" or "Name"); every such name is then written as
/// the list's table. Anything else (other tables, table functions, remote sources, SELECT INTO, more
/// statements) is refused with the reasons in <see cref="ValidationResult.Errors"/>.
/// </summary>
public static class TSqlHelper
{
    private const string FlowListSchema = "flowlist";

    private const string VariableListSchema = "variablelist";

    public sealed class ValidationResult
    {
        public List<string> Errors { get; } = new List<string>();

        /// <summary>The script as it is to run; null when there are errors.</summary>
        public string FormattedSqlScript { get; set; }
    }

    /// <param name="availableTables">The output lists the user may read: the table ("flowlist.Name") and the list name.</param>
    /// <param name="parser">The parser to read the script with; null takes SQL Server 2022's.</param>
    public static ValidationResult ValidateHubFlowOutputListFilterSqlScript(string sqlScript, IReadOnlyCollection<(string DbObject, string DataName)> availableTables, TSqlParser parser)
        => Validate(sqlScript, availableTables, parser, FlowListSchema);

    /// <param name="availableLists">The shared variable lists the user may read; a list's table is named as the list.</param>
    public static ValidationResult ValidateHubListFilterSqlScript(string sqlScript, IEnumerable<string> availableLists)
        => Validate(sqlScript, availableLists.Select(l => (VariableListSchema + "." + l, l)).ToList(), null, VariableListSchema);

    private static ValidationResult Validate(string sqlScript, IReadOnlyCollection<(string DbObject, string DataName)> availableTables, TSqlParser parser, string listSchema)
    {
        var result = new ValidationResult();
        parser ??= new TSql160Parser(true);

        var fragment = parser.Parse(new StringReader(sqlScript ?? string.Empty), out var parseErrors);
        foreach (var error in parseErrors)
        {
            result.Errors.Add($"Line {error.Line}, column {error.Column}: {error.Message}");
        }

        if (result.Errors.Count > 0)
        {
            return result;
        }

        var statements = ((TSqlScript)fragment).Batches.SelectMany(b => b.Statements).ToList();
        if (statements.Count != 1 || statements[0] is not SelectStatement select)
        {
            result.Errors.Add("The script must be exactly one SELECT statement.");
            return result;
        }

        if (select.Into != null)
        {
            result.Errors.Add("SELECT INTO is not allowed.");
        }

        // Names of the statement's own common table expressions may be read as tables.
        var cteNames = new HashSet<string>(
            select.WithCtesAndXmlNamespaces?.CommonTableExpressions.Select(c => c.ExpressionName.Value) ?? Enumerable.Empty<string>(),
            StringComparer.OrdinalIgnoreCase);

        var tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (dbObject, dataName) in availableTables ?? Array.Empty<(string, string)>())
        {
            if (string.IsNullOrEmpty(dbObject))
            {
                continue;
            }

            var tableName = dbObject.StartsWith(listSchema + ".", StringComparison.OrdinalIgnoreCase) ? dbObject[(listSchema.Length + 1)..] : dbObject;
            tables[dbObject] = tableName;
            tables[tableName] = tableName;
            if (!string.IsNullOrEmpty(dataName))
            {
                tables[dataName] = tableName;
            }
        }

        var visitor = new TableReferenceVisitor(tables, cteNames, result.Errors, listSchema);
        select.Accept(visitor);
        if (result.Errors.Count > 0)
        {
            return result;
        }

        new Sql160ScriptGenerator().GenerateScript(select, out var script);
        result.FormattedSqlScript = script;
        return result;
    }

    private sealed class TableReferenceVisitor : TSqlFragmentVisitor
    {
        private readonly Dictionary<string, string> _tables;
        private readonly HashSet<string> _cteNames;
        private readonly List<string> _errors;
        private readonly string _listSchema;

        public TableReferenceVisitor(Dictionary<string, string> tables, HashSet<string> cteNames, List<string> errors, string listSchema)
        {
            _tables = tables;
            _cteNames = cteNames;
            _errors = errors;
            _listSchema = listSchema;
        }

        public override void ExplicitVisit(NamedTableReference node)
        {
            var name = node.SchemaObject;
            var baseName = name.BaseIdentifier?.Value;
            var schema = name.SchemaIdentifier?.Value;
            var isLocal = name.ServerIdentifier == null && name.DatabaseIdentifier == null;

            if (isLocal && schema == null && baseName != null && _cteNames.Contains(baseName))
            {
                return;
            }

            var key = schema == null ? baseName : schema + "." + baseName;
            if (!isLocal || baseName == null || (schema != null && !schema.Equals(_listSchema, StringComparison.OrdinalIgnoreCase)) || !_tables.TryGetValue(key, out var tableName))
            {
                _errors.Add($"The list '{string.Join(".", name.Identifiers.Select(i => i.Value))}' does not exist or may not be read.");
                return;
            }

            name.Identifiers.Clear();
            name.Identifiers.Add(new Identifier { Value = _listSchema, QuoteType = QuoteType.SquareBracket });
            name.Identifiers.Add(new Identifier { Value = tableName, QuoteType = QuoteType.SquareBracket });
        }

        public override void ExplicitVisit(SchemaObjectFunctionTableReference node) => Refuse("Table functions");

        public override void ExplicitVisit(OpenRowsetTableReference node) => Refuse("OPENROWSET");

        public override void ExplicitVisit(BulkOpenRowset node) => Refuse("OPENROWSET");

        public override void ExplicitVisit(OpenQueryTableReference node) => Refuse("OPENQUERY");

        public override void ExplicitVisit(OpenXmlTableReference node) => Refuse("OPENXML");

        public override void ExplicitVisit(AdHocTableReference node) => Refuse("OPENDATASOURCE");

        public override void ExplicitVisit(FullTextTableReference node) => Refuse("Full-text table functions");

        public override void ExplicitVisit(FunctionCall node)
        {
            // A function with a target (dbo.f(), db.dbo.f()) is a user or remote function.
            if (node.CallTarget != null)
            {
                Refuse("User functions");
                return;
            }

            base.ExplicitVisit(node);
        }

        private void Refuse(string what) => _errors.Add($"{what} may not be used in a list script.");
    }
}
