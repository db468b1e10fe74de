/*
 * Step that parses XML held in the column named by the column-based base class into table rows. It
 * is driven by a row index, an element name, an item limit and a list of column definitions. As
 * with the JSON step, the column definitions are serialized to JSON and stored as a new variable
 * under the next function parameter name. The script line passes only that variable's name.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("QueryListElementAppliedStepParseTableFromXmlInfo_ParseTableFromXmlText")]
    [AssociatedDialog(typeof(EditQueryAppliedStepParseTableFromXmlDialog))]
    internal class QueryListElementAppliedStepParseTableFromXmlInfo : QueryListElementAppliedStepColumnBasedInfo, ISpecifyXml
    {
        private int _rowIndex;
        /// <summary>
        /// This field backs the ElementName property.
        /// </summary>
        private string _xPath;
        private ListElementColumnInfoCollection _columns;
        private int _maxItems;

        public int RowIndex
        {
            get => _rowIndex;
            set => SetProperty(value, ref _rowIndex);
        }

        public string ElementName
        {
            get => _xPath;
            set => SetProperty(value, ref _xPath);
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

        public QueryListElementAppliedStepParseTableFromXmlInfo()
        {
            // Starts as an empty collection, so the clone step has a list to copy.
            Columns = new ListElementColumnInfoCollection();
            MaxItems = 0;

            Category = QueryListStepCategories.ParseTable;
            IsQuickAdd = false;
            Icon = "pb_datasource_xml";
            PreviewImage = $"{PreviewImageBaseUrl}26_ParseXml.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListParseTableFromXmlStep_PreviewDescription");
            PreviewInfo = ResourcesHelper.GetValue("QueryListParseTableFromXmlStep_PreviewInfo");

            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepParseTableFromXmlInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepParseTableFromXmlInfo>(delegate (QueryListElementAppliedStepParseTableFromXmlInfo c)
            {
                c.RowIndex = RowIndex;
                c.ElementName = ElementName;
                // The column list is cloned rather than shared, so the copy's columns can change
                // on their own.
                c.Columns = Columns.Clone() as ListElementColumnInfoCollection;
                c.MaxItems = MaxItems;
            }));
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // A fresh parameter name is taken and registered before the line is written, and the
            // line refers to it.
            var variableName = variables.GetNextFunctionParameterName();
            var columnsJson = JsonHelper.SerializeObject(Columns, false);

            variables.Add(new QueryListElementVariableInfo()
            {
                Name = variableName,
                Type = QueryListElementVariableInfoTypes.Json,
                Value = columnsJson
            });

            // Example: ColumnName "Body", RowIndex 0, ElementName "item", variable "p1", MaxItems
            // 0 gives query.parsetablefromxml('Body', 0, 'item', 'p1', 0). This call has no skip
            // count and no naming flag.
            code.AppendLine($"query.parsetablefromxml('{ColumnName}', {RowIndex}, '{ElementName}', '{variableName}', {MaxItems})");
        }
    }
}
