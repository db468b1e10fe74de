/*
 * Renames the column named by the column-based base class to NewColumnName. Validate first runs
 * the base checks, then adds an error when the new name is empty or is rejected by
 * DataSourceHelper.IsValidColumnName. The script line passes the old and new names as quoted
 * strings. The display name is a fixed English text, and the constructor sets no category, icon or
 * preview.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Rename Column")]
    [AssociatedDialog(typeof(EditQueryAppliedStepRenameColumnDialog))]
    internal class QueryListElementAppliedStepRenameColumnInfo : QueryListElementAppliedStepColumnBasedInfo
    {
        private string _newColumnName;

        public string NewColumnName
        {
            get => _newColumnName;
            set => SetProperty(value, ref _newColumnName);
        }

        public QueryListElementAppliedStepRenameColumnInfo()
        {
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepRenameColumnInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepRenameColumnInfo>(delegate (QueryListElementAppliedStepRenameColumnInfo c)
            {
                c.NewColumnName = NewColumnName;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // A null or empty name short-circuits, so IsValidColumnName is only called with a
            // non-empty value.
            if (NewColumnName.IsNullOrEmpty() || !DataSourceHelper.IsValidColumnName(NewColumnName))
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepRenameColumnInfo_NewColumnNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
            }
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Example: ColumnName "Qty" and NewColumnName "Quantity" give
            // query.renameColumn('Qty', 'Quantity').
            code.AppendLine($"query.renameColumn('{ColumnName}', '{NewColumnName}')");
        }
    }
}
