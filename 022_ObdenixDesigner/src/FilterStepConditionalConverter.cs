/*
 * Serializes the condition-builder model to and from a compact JSON string with short property
 * names, nulls omitted and no indentation. The stored form has its outer braces removed, so
 * FromJsonRepresentation adds them back before parsing. Before serializing, every condition's left
 * and right values are rebuilt from their raw text and classified as a data binding, a script, or
 * a literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
	internal static class FilterStepConditionalConverter
	{
		private static JsonSerializerSettings CreateSettings()
		{
			return new JsonSerializerSettings()
			{
				NullValueHandling = NullValueHandling.Ignore,
				Formatting = Formatting.None
			};
		}

		/// <summary>
		/// Convert a json string into the Conditional Filter Model
		/// </summary>
		public static FilterStepConditionalFilterModel FromJsonRepresentation(string jsonData)
		{
			try
			{
				// Input such as "ab":[] becomes {"ab":[]}; a null input becomes {} and yields an
				// empty model. Any parse error returns null instead of throwing.
				return JsonConvert.DeserializeObject<FilterStepConditionalFilterModel>(
					"{" + jsonData + "}", CreateSettings());
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Convert a Conditional Filter Model into a json string
		/// </summary>
		public static string ToJsonRepresentation(FilterStepConditionalFilterModel filterStepConditionalFilterModel)
		{
			SetConditionBlockModels(filterStepConditionalFilterModel);
			// The outer braces are trimmed so the result matches the brace-less form that
			// FromJsonRepresentation expects.
			return (JsonConvert
				.SerializeObject(filterStepConditionalFilterModel, CreateSettings()))
				.TrimStart("{", StringComparison.OrdinalIgnoreCase)
				.TrimEnd("}", StringComparison.OrdinalIgnoreCase);
		}

		public static void SetConditionBlockModels(FilterStepConditionalFilterModel filterModel)
		{
			// Gathers the top-level AND conditions plus each OR block's AND conditions into one
			// list. The items are shared with the model, so updating them changes the model.
			var allConditionBlockItems = filterModel.AndBlockConditionItems.ToList();
			allConditionBlockItems.AddRange(filterModel.OrBlockItems.SelectMany(a => a.AndBlockConditionItems)
				.ToList());
			foreach (var item in allConditionBlockItems)
			{
				// Each value is replaced by a fresh model built only from RawValue, so any binding
				// fields set earlier are dropped and recomputed.
				item.LeftValue = ConvertConditionBlockStringToModel(item.LeftValue.RawValue);
				item.RightValue = ConvertConditionBlockStringToModel(item.RightValue.RawValue);
			}
		}

		public static FilterStepConditionalBlockValueDataModel ConvertConditionBlockStringToModel(
			string conditionBlockString)
		{
			// Null or empty text yields a model with RowIndex -1 and no source, so both IsParsed
			// and IsListType are false.
			var result = new FilterStepConditionalBlockValueDataModel(conditionBlockString);
			if (string.IsNullOrEmpty(conditionBlockString))
			{
				return result;
			}

			// A recognised binding fills the source, column and row index. Otherwise, text that
			// contains code is flagged as a script, and anything else stays a plain literal.
			var designerDataBinding = DesignerBinding.Parse(conditionBlockString, true);
			if (designerDataBinding != null)
			{
				result.RowIndex = designerDataBinding.Index;
				result.DataSourceColumnName = designerDataBinding.Path;
				result.DataSourceName = designerDataBinding.ElementName;
			}
			else if (ScriptHelper.ContainsCode(conditionBlockString))
			{
				result.IsScript = true;
			}

			return result;
		}
	}

	public class FilterStepConditionalFilterModel
	{
		[JsonProperty("ab")]
		public List<FilterStepConditionalBlockItemModel> AndBlockConditionItems { get; } =
			new List<FilterStepConditionalBlockItemModel>();

		[JsonProperty("ob")]
		public List<FilterStepOrBlockItemModel> OrBlockItems { get; } = new List<FilterStepOrBlockItemModel>();
	}

	public class FilterStepConditionalBlockItemModel
	{
		[JsonProperty("o")]
		public FilterChangerOperators Operator { get; set; }

		[JsonProperty("l")]
		public FilterStepConditionalBlockValueDataModel LeftValue { get; set; }

		[JsonProperty("lt")]
		public DataElementInfoTypes? LeftValueType { get; set; }

		[JsonProperty("r")]
		public FilterStepConditionalBlockValueDataModel RightValue { get; set; }
	}

	public class FilterStepOrBlockItemModel
	{
		[JsonProperty("ab")]
		public List<FilterStepConditionalBlockItemModel> AndBlockConditionItems { get; } =
			new List<FilterStepConditionalBlockItemModel>();
	}

	public class FilterStepConditionalBlockValueDataModel
	{
		/// <summary>
		/// True only for a binding that names a source and a column and has a row index of at least
		/// 0.
		/// </summary>
		[JsonIgnore]
		public bool IsListType => !string.IsNullOrEmpty(DataSourceName) && !string.IsNullOrEmpty(DataSourceColumnName) && RowIndex >= 0;

		[JsonIgnore]
		public bool IsParsed => !string.IsNullOrEmpty(DataSourceName);

		[JsonProperty("d")]
		public string DataSourceName { get; set; }

		[JsonProperty("c")]
		public string DataSourceColumnName { get; set; }

		[JsonProperty("rv")]
		public string RawValue { get; }

		[JsonProperty("is")]
		public bool IsScript { get; set; }

		/// <summary>
		/// -1 marks a value that has no row index.
		/// </summary>
		[JsonProperty("ri")]
		public int RowIndex { get; set; } = -1;

		public FilterStepConditionalBlockValueDataModel(string rawValue)
		{
			RawValue = rawValue;
		}
	}
}
