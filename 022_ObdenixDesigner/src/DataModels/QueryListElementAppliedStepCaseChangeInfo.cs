/*
 * Models a step that converts the text of one column to upper or lower case. It stores the chosen
 * case type, copies it when cloned, and emits a single query.uppercase or query.lowercase call for
 * the column held by the column-based base class.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Represents a step for changing case of text data in a data column.
	/// </summary>
	[LocalizedDisplayName("QueryListElementAppliedStepCaseChangeInfo_ColumnText")]
	[AssociatedDialog(typeof(EditQueryAppliedStepCaseChangeDialog))]
	class QueryListElementAppliedStepCaseChangeInfo : QueryListElementAppliedStepColumnBasedInfo
	{
		#region Fields

        /// <summary>
        /// Only the Uppercase and Lowercase values produce script output in ToScriptCode.
        /// </summary>
        private TextCaseTypes _caseType;

		#endregion

		/// <summary>
		/// Gets or sets the case into which the text is to be converted.
		/// </summary>
        public TextCaseTypes CaseType
        {
            get { return _caseType; }
            set { SetProperty(value, ref _caseType, nameof(CaseType)); }
        }

		/// <inheritdoc />
		public QueryListElementAppliedStepCaseChangeInfo()
		{
			Category = QueryListStepCategories.ManipulateColumnData;
			IsQuickAdd = false;
			Icon = "pb_icon_font";
			PreviewImage = PreviewImageBaseUrl + "11_Uppercase-LowercaseColumnText.gif";
			PreviewDescription = ResourcesHelper.GetValue("QueryListCaseChangeStep_PreviewDescription");

			SetUnchanged();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepCaseChangeInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementAppliedStepCaseChangeInfo>(c =>
			{
				c.CaseType = CaseType;
			}));
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			// Any TextCaseTypes value other than Uppercase or Lowercase matches no case, so the
			// step appends nothing to the code.
			switch (CaseType)
			{
				case TextCaseTypes.Uppercase:
					// For example, a column named City gives query.uppercase('City'), and
					// Lowercase gives query.lowercase('City').
					code.AppendLine($"query.uppercase('{ColumnName}')");
					break;
                case TextCaseTypes.Lowercase:
                    code.AppendLine($"query.lowercase('{ColumnName}')");
                    break;
			}
		}
	}
}
