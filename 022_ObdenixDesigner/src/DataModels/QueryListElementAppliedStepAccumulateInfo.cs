using Obdenix.Designer.Core;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Represents an accumulation step in a query list.
	/// </summary>
	[LocalizedDisplayName("_General_Accumulate")]
	[AssociatedDialog(typeof(EditQueryAppliedStepAccumulateDialog))]
	class QueryListElementAppliedStepAccumulateInfo : QueryListElementAppliedStepInfo
	{
		#region Fields

		private string _targetColumnName;
		private string _accumulatedColumnName;
		private bool _useReferenceColumn;
		private string _referenceColumnName;

		#endregion

		/// <summary>
		/// Gets or sets the target column name.
		/// </summary>
		public string TargetColumnName
		{
			get { return _targetColumnName; }
			set { SetProperty(value, ref _targetColumnName, nameof(TargetColumnName)); }
		}

		/// <summary>
		/// Gets or sets the accumulated column name.
		/// </summary>
		public string AccumulatedColumnName
		{
			get { return _accumulatedColumnName; }
			set { SetProperty(value, ref _accumulatedColumnName, nameof(AccumulatedColumnName)); }
		}

		/// <summary>
		/// Gets or sets whether or not a reference column is used.
		/// </summary>
		public bool UseReferenceColumn
		{
			get { return _useReferenceColumn; }
			set { SetProperty(value, ref _useReferenceColumn, nameof(UseReferenceColumn)); }
		}

		/// <summary>
		/// Gets or sets the reference column name.
		/// </summary>
		public string ReferenceColumnName
		{
			get { return _referenceColumnName; }
			set { SetProperty(value, ref _referenceColumnName, nameof(ReferenceColumnName)); }
		}
        
		/// <inheritdoc />
		public QueryListElementAppliedStepAccumulateInfo()
		{
			Category = QueryListStepCategories.Calculations;
			IsQuickAdd = false;
			Icon = "pb_icon_accumulate";
			PreviewImage = PreviewImageBaseUrl + "24_Accumulate.gif";
			PreviewDescription = ResourcesHelper.GetValue("QueryListAccumulateStep_PreviewDescription");
			PreviewInfo = ResourcesHelper.GetValue("QueryListAccumulateStep_PreviewInfo");

			SetUnchanged();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepAccumulateInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			// Copies this step's four settings onto the clone made by CloneOverride and then lets
			// the base class copy its shared state.
			return base.CloneProperties(clone.As<QueryListElementAppliedStepAccumulateInfo>(c =>
			{
				c.TargetColumnName = TargetColumnName;
				c.AccumulatedColumnName = AccumulatedColumnName;
				c.UseReferenceColumn = UseReferenceColumn;
				c.ReferenceColumnName = ReferenceColumnName;
			}));
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			// The reference column is emitted only when the flag is on and a name is present;
			// otherwise the script gets nil, so a stored name with the flag off is ignored.
			string referenceColumnName = UseReferenceColumn
				&& !ReferenceColumnName.IsNullOrEmpty()
				? "'" + ReferenceColumnName + "'"
				: "nil";
			
			// Column names are wrapped in single quotes without escaping, so a name holding a
			// quote would break the generated line.
			code.AppendLine($"query.accumulate('{TargetColumnName}', '{AccumulatedColumnName}', {referenceColumnName})");
		}
	}
}
