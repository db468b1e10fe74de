/*
 * Removes duplicate rows judged by one column. The column is held in this class's own ColumnName
 * field, because the class derives from the plain step base rather than the column-based one. The
 * step sits in the filter-and-sort category and is not offered for quick add.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("QueryListElementAppliedStepRemoveDuplicatesInfo_RemoveDuplicates")]
    [AssociatedDialog(typeof(EditQueryAppliedStepRemoveDuplicatesDialog))]
    internal class QueryListElementAppliedStepRemoveDuplicatesInfo : QueryListElementAppliedStepInfo
    {
        private string _columnName;

        public string ColumnName
        {
            get => _columnName;
            set => SetProperty(value, ref _columnName);
        }

        public QueryListElementAppliedStepRemoveDuplicatesInfo()
        {
            Category = QueryListStepCategories.FilterAndSort;
            IsQuickAdd = false;
            Icon = "pb_icon_remove_duplicate";
            PreviewImage = $"{PreviewImageBaseUrl}16_RemoveDuplicates.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListRemoveDuplicatesStep_PreviewDescription");
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepRemoveDuplicatesInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies only the column name. The base copy adds IsEnabled and StepName.
            return base.CloneProperties(clone.As<QueryListElementAppliedStepRemoveDuplicatesInfo>(delegate (QueryListElementAppliedStepRemoveDuplicatesInfo c)
            {
                c.ColumnName = ColumnName;
            }));
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Writes nothing when no column is set. For example, ColumnName "Email" gives
            // query.removeDuplicates('Email').
            if (ColumnName != null)
            {
                code.AppendLine($"query.removeDuplicates('{ColumnName}')");
            }
        }
    }
}
