using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	///     Represents an aggregation step.
	/// </summary>
	[LocalizedDisplayName("_General_Aggregate")]
	[AssociatedDialog(typeof(EditQueryAppliedStepAggregateDialog))]
	class QueryListElementAppliedStepAggregateInfo : QueryListElementAppliedStepInfo
	{
		#region Fields

		private string _groups;
		private string _functions;
		private string _timeBasedAggData;

		#endregion

		/// <summary>
		///     Gets or sets the groups.
		/// </summary>
		public string Groups
		{
			get => _groups;
			set => SetProperty(value, ref _groups, nameof(Groups));
		}

		/// <summary>
		///     Gets or sets the aggregation functions.
		/// </summary>
		public string Functions
		{
			get => _functions;
			set => SetProperty(value, ref _functions, nameof(Functions));
		}

		/// <summary>
		/// Gets or sets the configuration values for a time-based aggregation in a JSON format.
		/// </summary>
		public string TimeBasedAggData
		{
			get => _timeBasedAggData;
			set => SetProperty(value, ref _timeBasedAggData, nameof(TimeBasedAggData));
		}

		/// <inheritdoc />
		public QueryListElementAppliedStepAggregateInfo()
		{
			Category = QueryListStepCategories.Calculations;
			IsQuickAdd = true;
			Icon = "pb_icon_aggregate";
			PreviewImage = PreviewImageBaseUrl + "23_Aggregate.gif";
			PreviewDescription = ResourcesHelper.GetValue("QueryListAggregateStep_PreviewDescription");
			PreviewInfo = ResourcesHelper.GetValue("QueryListAggregateStep_PreviewInfo");

			SetUnchanged();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepAggregateInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementAppliedStepAggregateInfo>(c =>
			{
				c.Groups = Groups;
				c.Functions = Functions;
				c.TimeBasedAggData = TimeBasedAggData;
			}));
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			// Groups is comma-separated and Functions is separated by '#'; empty pieces are
			// dropped, and a null or empty value yields an empty table in the script.
			var gSplit = Groups?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			var fSplit = Functions?.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

			// Behavior in QueryList add step: [column name]#[aggregate mode]#[column name]
			var groupsParsed = gSplit == null || gSplit.Length == 0 ? string.Empty : '\'' + string.Join("', '", gSplit) + "' ";
			// Each piece is quoted and joined, so functions A#sum#B becomes { 'A', 'sum', 'B' }.
			var functionParsed = fSplit == null || fSplit.Length == 0 ? string.Empty : '\'' + string.Join("', '", fSplit) + "' ";

			// Doubled braces produce literal braces in the interpolated string.
			code.AppendLine($"query.aggregate({{ {groupsParsed}}}, {{ {functionParsed}}})");
		}

		/// <inheritdoc />
		public override void AddParameters(QueryListElementVariableInfoCollection variables)
		{
			// In case time-based-aggregation is selected format is changed an query step parameter is added
			// Example TimeBasedAggData: {"GroupColumn":"Datum.DATE;Datum","IntervalInSeconds":"3600","InputDateFormat":"M/d/yyyy h:mm:ss tt","OutputDateFormat":"M/d/yyyy h:mm:ss tt"}
			if (TimeBasedAggData.IsNotNullOrWhiteSpace())
			{
				// remove group column at this point since the group column is already handled with groups var
				var timeAggJobj = JObject.Parse(TimeBasedAggData);
				// Only the remaining settings are emitted as the JSON parameter; the group column
				// reaches the script through Groups.
				timeAggJobj.Property("GroupColumn")?.Remove();

				variables.Add(new QueryListElementVariableInfo
				{
					Name = Groups?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Split(';')[1],
					Value = JsonConvert.SerializeObject(timeAggJobj),
					Type = QueryListElementVariableInfoTypes.Json,
				});
			}
		}
	}

	/// <summary>
	/// Typed shape of the JSON held in TimeBasedAggData; every value, including the interval, is
	/// kept as a string.
	/// </summary>
	class QueryListElementTimeAggregationDefinition
	{
		public string GroupColumn { get; set; }

		public string IntervalInSeconds { get; set; }

		public string InputDateFormat { get; set; }

		public string OutputDateFormat { get; set; }

		public string StartTime { get; set; }
	}
}
