/*
 * Step that parses JSON held in the column named by the column-based base class into table rows.
 * It is driven by a JPath string, a row index, a skip count, an item limit, a column-naming flag
 * and a list of column definitions. At script time the column definitions are serialized to JSON
 * and registered as a new variable under the next function parameter name from the variables
 * collection. The script line refers to that variable by name instead of embedding the JSON.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("QueryListElementAppliedStepParseTableFromJsonInfo_ParseTableFromJsonText")]
    [AssociatedDialog(typeof(EditQueryAppliedStepParseTableFromJsonDialog))]
    internal class QueryListElementAppliedStepParseTableFromJsonInfo : QueryListElementAppliedStepColumnBasedInfo, ISpecifyJson
    {
        /// <summary>
        /// RowIndex, SkipRows and MaxItems are written into the script as plain integer literals.
        /// </summary>
        private int _rowIndex;
        private string _jpath;
        private int _skipRows;
        private ListElementColumnInfoCollection _columns;
        private int _maxItems;
        private bool _useFullPathForColumnNaming;

        public int RowIndex
        {
            get => _rowIndex;
            set => SetProperty(value, ref _rowIndex);
        }

        public string JPath
        {
            get => _jpath;
            set => SetProperty(value, ref _jpath);
        }

        public int SkipRows
        {
            get => _skipRows;
            set => SetProperty(value, ref _skipRows);
        }

        public ListElementColumnInfoCollection Columns
        {
            get => _columns;
            set => SetProperty(value, ref _columns);
        }

        public int MaxItems
        {
            get => _maxItems;
            set => SetProperty(value, ref _maxItems);
        }

        /// <summary>
        /// Written into the script as lowercase true or false.
        /// </summary>
        public bool UseFullPathForColumnNaming
        {
            get => _useFullPathForColumnNaming;
            set => SetProperty(value, ref _useFullPathForColumnNaming);
        }

        public QueryListElementAppliedStepParseTableFromJsonInfo()
        {
            // Starts as an empty collection, so the clone step has a list to copy.
            Columns = new ListElementColumnInfoCollection();
            MaxItems = 0;

            Category = QueryListStepCategories.ParseTable;
            IsQuickAdd = false;
            Icon = "pb_datasource_json";
            PreviewImage = $"{PreviewImageBaseUrl}25_ParseJson.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListParseTableFromJsonStep_PreviewDescription");
            PreviewInfo = ResourcesHelper.GetValue("QueryListParseTableFromJsonStep_PreviewInfo");

            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepParseTableFromJsonInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepParseTableFromJsonInfo>(delegate (QueryListElementAppliedStepParseTableFromJsonInfo c)
            {
                c.RowIndex = RowIndex;
                c.JPath = JPath;
                c.SkipRows = SkipRows;
                // The column list is cloned rather than shared, so editing a copy's columns leaves
                // the original unchanged.
                c.Columns = Columns.Clone() as ListElementColumnInfoCollection;
                c.MaxItems = MaxItems;
                c.UseFullPathForColumnNaming = UseFullPathForColumnNaming;
            }));
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Each call takes a new parameter name before adding the variable, so two parse steps
            // in one script get separate variables for their column lists.
            var variableName = variables.GetNextFunctionParameterName();
            var columnsJson = JsonHelper.SerializeObject(Columns, false);

            variables.Add(new QueryListElementVariableInfo()
            {
                Name = variableName,
                Type = QueryListElementVariableInfoTypes.Json,
                Value = columnsJson
            });

            // Single quotes in JPath are prefixed with a backslash, e.g. $['a'] becomes $[\'a\'].
            // ToString().ToLower() turns True or False into true or false.
            code.AppendLine($"query.parsetablefromjson('{ColumnName}', {RowIndex}, '{JPath.Replace("'", "\\'")}', {SkipRows}, '{variableName}', {MaxItems}, {UseFullPathForColumnNaming.ToString().ToLower()})");
        }
    }
}
