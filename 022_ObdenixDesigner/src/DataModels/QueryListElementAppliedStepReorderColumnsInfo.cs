/*
 * Sets a new column order from one comma-separated ColumnList, and is offered for quick add under
 * column and table editing. Validate reports an error when the list is null, empty or
 * whitespace-only. ToScriptCode splits the list and writes each name, escaped for a single-quoted
 * literal, into a brace-enclosed list for query.reorderColumns.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_ReorderColumns")]
    [AssociatedDialog(typeof(EditQueryAppliedStepReorderColumnsDialog))]
    internal class QueryListElementAppliedStepReorderColumnsInfo : QueryListElementAppliedStepInfo
    {
        private string _columnList;

        public string ColumnList
        {
            get => _columnList;
            set => SetProperty(value, ref _columnList);
        }

        public QueryListElementAppliedStepReorderColumnsInfo()
        {
            Category = QueryListStepCategories.EditColumnsAndTables;
            IsQuickAdd = true;
            Icon = "pb_icon_reorder_column";
            PreviewImage = $"{PreviewImageBaseUrl}03_ReorderColumn.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListReorderColumnStep_PreviewDescription");
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepReorderColumnsInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepReorderColumnsInfo>(delegate (QueryListElementAppliedStepReorderColumnsInfo c)
            {
                c.ColumnList = ColumnList;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Only presence is checked. Individual names are not compared with the table's columns
            // here.
            if (ColumnList.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepReorderColumnsInfo_ColumnListIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
            }
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Null writes nothing. Empty entries are dropped, so "A,,B" yields two names.
            var columns = ColumnList?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (columns != null)
            {
                // Example: ColumnList "Name,O'Neil" gives query.reorderColumns({ 'Name', 'O\'Neil'
                // }).
                code.AppendLine($"query.reorderColumns({{ '{string.Join("', '", Array.ConvertAll(columns, EscapeLiteral))}' }})");
            }
        }

        private static string EscapeLiteral(string value)
        {
            // Backslashes must be doubled before quotes are escaped. In the reverse order, the
            // backslash added before each quote would be doubled too, turning ' into \\' instead
            // of \'.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
