/*
 * Renames several columns at once. The Nth name in ColumnNames is paired with the Nth name in
 * NewColumnNames, and both are comma-separated strings. Validate runs its checks in a fixed order
 * and returns at the first failure, so it reports at most one error of its own per step.
 * ToScriptCode writes both lists as brace-enclosed quoted lists to query.renameColumn, the same
 * call the single rename step makes with two plain strings.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_RenameColumns")]
    [AssociatedDialog(typeof(EditQueryAppliedStepRenameColumnsDialog))]
    internal class QueryListElementAppliedStepRenameColumnsInfo : QueryListElementAppliedStepInfo
    {
        /// <summary>
        /// Pairing is by position, so the order of names in both strings must match.
        /// </summary>
        private string _columnNames;
        private string _newColumnNames;

        public string ColumnNames
        {
            get => _columnNames;
            set => SetProperty(value, ref _columnNames);
        }

        public string NewColumnNames
        {
            get => _newColumnNames;
            set => SetProperty(value, ref _newColumnNames);
        }

        public QueryListElementAppliedStepRenameColumnsInfo()
        {
            Category = QueryListStepCategories.EditColumnsAndTables;
            IsQuickAdd = true;
            Icon = "pb_icon_rename";
            PreviewImage = $"{PreviewImageBaseUrl}02_RenameColumn.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListRenameColumnsStep_PreviewDescription");
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepRenameColumnsInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepRenameColumnsInfo>(delegate (QueryListElementAppliedStepRenameColumnsInfo c)
            {
                c.ColumnNames = ColumnNames;
                c.NewColumnNames = NewColumnNames;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            var newColumnNames = NewColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Null, empty and comma-only values such as ",," all split to zero names and stop
            // here.
            if (newColumnNames == null || newColumnNames.Length == 0)
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepRenameColumnsInfo_NoColumnsDefinedForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
                return;
            }

            // Counts are compared after empty entries are dropped. For example, ColumnNames
            // "A,B,C" with NewColumnNames "X,,Z" gives 3 against 2, which is reported with the
            // empty-name message.
            if (newColumnNames.Any(c => c.IsNullOrEmpty()) ||
                (ColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length ?? 0) != newColumnNames.Length)
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsEmptyForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
                return;
            }

            // Every new name must pass DataSourceHelper.IsValidColumnName; one bad name is enough
            // to fail.
            if (newColumnNames.Any(c => !DataSourceHelper.IsValidColumnName(c)))
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
                return;
            }

            // Names are compared in lowercase invariant form, so "Total,total" counts as a
            // duplicate. The duplicate values returned through the out parameter are discarded.
            if (newColumnNames.DuplicatesFound(c => c.ToLowerInvariant(), out _))
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepRenameColumnsInfo_AtLeastOneNewColumnNameIsDefinedMoreThanOnceForStep_0_OfData",
                    GetDisplayName(addExtraText: false), GetParentQueryName()));
            }
        }

        /// <summary>
        /// No line is written when either list is null or the two lists differ in length. Validate
        /// reports a length mismatch as an error.
        /// </summary>
        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            var columns = ColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var newColumnNames = NewColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (columns != null && newColumnNames != null && columns.Length == newColumnNames.Length)
            {
                // Example: "A,B" and "X,Y" give query.renameColumn({ 'A', 'B' }, { 'X', 'Y' }).
                code.AppendLine($"query.renameColumn({{ '{string.Join("', '", columns)}' }}, {{ '{string.Join("', '", newColumnNames)}' }})");
            }
        }
    }
}
