/*
 * Removes several columns at once. The names are given as one comma-separated string, and the step
 * is offered for quick add under column and table editing. At script time the names are split and
 * written as a brace-enclosed list to the same query.removeColumn call that the single-column step
 * uses with one plain name.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_RemoveColumns")]
    [AssociatedDialog(typeof(EditQueryAppliedStepRemoveColumnsDialog))]
    internal class QueryListElementAppliedStepRemoveColumnsInfo : QueryListElementAppliedStepInfo
    {
        private string _columnNames;

        public string ColumnNames
        {
            get => _columnNames;
            set => SetProperty(value, ref _columnNames);
        }

        public QueryListElementAppliedStepRemoveColumnsInfo()
        {
            Category = QueryListStepCategories.EditColumnsAndTables;
            IsQuickAdd = true;
            Icon = "pb_icon_bin";
            PreviewImage = $"{PreviewImageBaseUrl}06_RemoveColumns.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListRemoveColumnsStep_PreviewDescription");
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepRemoveColumnsInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepRemoveColumnsInfo>(delegate (QueryListElementAppliedStepRemoveColumnsInfo c)
            {
                c.ColumnNames = ColumnNames;
            }));
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Null ColumnNames writes nothing. Empty entries are dropped, so "A,,B" gives
            // query.removeColumn({ 'A', 'B' }).
            var columns = ColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (columns != null)
            {
                code.AppendLine($"query.removeColumn({{ '{string.Join("', '", columns)}' }})");
            }
        }
    }
}
