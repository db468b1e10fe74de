/*
 * Models the step that names a query's base data source. The step cannot be deleted, Validate
 * requires a non-blank Source, and ToScriptCode emits a single query.addSource line. Source is
 * also supplied as extra display-name text, so the source can be identified from the step's name.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Represents a step for adding a data source.
	/// </summary>
	[LocalizedDisplayName("QueryListElementAppliedStepAddSourceInfo_AddBaseDataSource")]
	[AssociatedDialog(typeof(EditQueryAppliedStepAddSourceDialog))]
	class QueryListElementAppliedStepAddSourceInfo : QueryListElementAppliedStepInfo
	{
		#region Fields

		private string _source;

		#endregion

		/// <summary>
		/// Gets or sets the name of the data source.
		/// </summary>
		public string Source
		{
			get { return _source; }
			set { SetProperty(value, ref _source, nameof(Source)); }
		}

		/// <inheritdoc />
		public override bool CanDelete => false;
        
		/// <inheritdoc />
		public QueryListElementAppliedStepAddSourceInfo()
		{
			// Only the icon is set here. Unlike the other steps, no category, quick-add flag or
			// preview content is assigned.
			Icon = "pb_icon_hyperlink";

			SetUnchanged();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepAddSourceInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementAppliedStepAddSourceInfo>(c =>
			{
				c.Source = Source;
			}));
		}

		/// <inheritdoc />
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
			// Whitespace-only counts as missing, so Source must contain at least one non-blank
			// character.
			if (Source.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddSourceInfo_SourceIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			// Source is inserted unquoted as a member of data. For example, Orders gives
			// query.addSource(data.Orders).
			code.AppendLine($"query.addSource(data.{Source})");
		}

		/// <inheritdoc />
		protected override string GetDisplayNameExtraText()
		{
			// Supplies the raw Source value, which may be null or empty before the step has been
			// configured.
			return Source;
		}
	}
}
