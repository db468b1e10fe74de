/*
 * Join step that merges the current table with another named data source on matching key columns.
 * Key and column lists are stored as comma-separated strings. Validate checks that they are
 * present. At script time they are split into brace-enclosed quoted lists for query.join. The join
 * type defaults to left join, and the right source name is appended to the display name.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_Join")]
    [AssociatedDialog(typeof(EditQueryAppliedStepJoinDialog))]
    internal class QueryListElementAppliedStepJoinInfo : QueryListElementAppliedStepInfo
    {
        /// <summary>
        /// The enum member name is written directly into the script as joinType.&lt;name&gt;.
        /// </summary>
        private QueryListElementAppliedStepJoinInfoJoinTypes _joinType;
        /// <summary>
        /// Comma-separated. Empty entries are dropped when the list is split, but spaces around
        /// names are kept.
        /// </summary>
        private string _leftKeyColumnNames;
        private string _rightSource;
        private string _rightKeyColumnNames;
        /// <summary>
        /// When true, SelectedColumnsNames is passed to query.join as a fifth list argument. When
        /// false, it is ignored.
        /// </summary>
        private bool _changeJoinedColumnsVisibility;
        private string _selectedColumnsNames;

        public QueryListElementAppliedStepJoinInfoJoinTypes JoinType
        {
            get => _joinType;
            set => SetProperty(value, ref _joinType);
        }

        public string LeftKeyColumnNames
        {
            get => _leftKeyColumnNames;
            set => SetProperty(value, ref _leftKeyColumnNames);
        }

        public string RightSource
        {
            get => _rightSource;
            set => SetProperty(value, ref _rightSource);
        }

        public string RightKeyColumnNames
        {
            get => _rightKeyColumnNames;
            set => SetProperty(value, ref _rightKeyColumnNames);
        }

        public bool ChangeJoinedColumnsVisibility
        {
            get => _changeJoinedColumnsVisibility;
            set => SetProperty(value, ref _changeJoinedColumnsVisibility);
        }

        public string SelectedColumnsNames
        {
            get => _selectedColumnsNames;
            set => SetProperty(value, ref _selectedColumnsNames);
        }

        /// <summary>
        /// The defaults are assigned through the change-tracking setters, then SetUnchanged is
        /// called last.
        /// </summary>
        public QueryListElementAppliedStepJoinInfo()
        {
            JoinType = QueryListElementAppliedStepJoinInfoJoinTypes.LeftJoin;
            Category = QueryListStepCategories.UniteTables;
            IsQuickAdd = true;
            Icon = "pb_icon_join";
            PreviewImage = $"{PreviewImageBaseUrl}17_Join.gif";
            PreviewDescription = ResourcesHelper.GetValue("QueryListJoinStep_PreviewDescription");
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepJoinInfo();
        }

        /// <summary>
        /// Copies all six join fields. The base copy adds IsEnabled and StepName.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepJoinInfo>(delegate (QueryListElementAppliedStepJoinInfo c)
            {
                c.JoinType = JoinType;
                c.LeftKeyColumnNames = LeftKeyColumnNames;
                c.RightSource = RightSource;
                c.RightKeyColumnNames = RightKeyColumnNames;
                c.SelectedColumnsNames = SelectedColumnsNames;
                c.ChangeJoinedColumnsVisibility = ChangeJoinedColumnsVisibility;
            }));
        }

        /// <summary>
        /// The three checks are independent, so one call can add up to three errors.
        /// Whitespace-only values count as missing. The display name is taken without extra text,
        /// so the right source does not appear in the message.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (LeftKeyColumnNames.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepJoinInfo_LeftKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
            }

            if (RightSource.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepJoinInfo_RightSourceIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
            }

            if (RightKeyColumnNames.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepJoinInfo_RightKeyColumnNamesAreNotValidForStep_0_OfDataflow_1_", GetDisplayName(addExtraText: false), GetParentQueryName()));
            }
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            // Example: Left "Id,Code", Right "CustId,CustCode", RightSource "Customers", LeftJoin,
            // visibility off gives query.join(joinType.LeftJoin, data.Customers, { 'Id', 'Code' },
            // { 'CustId', 'CustCode' }).
            var leftKeyColumnNames = LeftKeyColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var rightKeyColumnNames = RightKeyColumnNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // When SelectedColumnsNames is null, an empty array is used, so the five-argument form
            // can still be built.
            var selectedColumnsList = SelectedColumnsNames?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

            code.AppendLine(!ChangeJoinedColumnsVisibility
                ? $"query.join(joinType.{JoinType}, data.{RightSource}, {{ '{string.Join("', '", leftKeyColumnNames)}' }}, {{ '{string.Join("', '", rightKeyColumnNames)}' }})"
                : $"query.join(joinType.{JoinType}, data.{RightSource}, {{ '{string.Join("', '", leftKeyColumnNames)}' }}, {{ '{string.Join("', '", rightKeyColumnNames)}' }}, {{ '{string.Join("', '", selectedColumnsList)}' }})");
        }

        /// <summary>
        /// The right source becomes the bracketed suffix of DisplayName.
        /// </summary>
        protected override string GetDisplayNameExtraText()
        {
            return RightSource;
        }
    }
}
