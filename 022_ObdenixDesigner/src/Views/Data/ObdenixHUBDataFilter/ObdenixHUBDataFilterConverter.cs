using System;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
	/// <summary>
	/// The Designer's side of the HUB data filter text: the filter is stored as JSON with its outer
	/// braces removed (the runtime's <see cref="Obdenix.Runtime.ObdenixHUBDataFilterConverter"/>
	/// reads it back), and each condition value is rebuilt from its raw text before it is stored.
	/// </summary>
	internal static class ObdenixHUBDataFilterConverter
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
		/// Reads a stored filter; null when the text does not parse.
		/// </summary>
		public static ObdenixHUBDataFilterModel FromJsonRepresentation(string jsonData)
		{
			return Obdenix.Runtime.ObdenixHUBDataFilterConverter.FromJsonRepresentation(jsonData);
		}

		/// <summary>
		/// Rebuilds the condition values from their raw text and writes the filter as stored text.
		/// </summary>
		public static string ToJsonRepresentation(ObdenixHUBDataFilterModel filterModel)
		{
			SetConditionBlockModels(filterModel);
			return ModelToJsonRepresentation(filterModel);
		}

		/// <summary>
		/// Writes the filter as it is (with the runtime values already set) as stored text.
		/// </summary>
		public static string ModelToJsonRepresentation(ObdenixHUBDataFilterModel filterModel)
		{
			return JsonConvert.SerializeObject(filterModel, CreateSettings())
				.TrimStart("{", StringComparison.OrdinalIgnoreCase)
				.TrimEnd("}", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Rebuilds each condition's left and right values from their raw text, for the top-level
		/// AND items and the AND items inside each OR block.
		/// </summary>
		public static void SetConditionBlockModels(ObdenixHUBDataFilterModel filterModel)
		{
			var allConditionBlockItems = filterModel.AndBlockConditionItems.ToList();
			allConditionBlockItems.AddRange(filterModel.OrBlockItems.SelectMany(a => a.AndBlockConditionItems));
			foreach (var item in allConditionBlockItems)
			{
				item.LeftValue = ConvertConditionBlockStringToModel(item.LeftValue?.RawValue);
				item.RightValue = ConvertConditionBlockStringToModel(item.RightValue?.RawValue);
			}
		}

		/// <summary>
		/// Raw text that parses as a designer binding fills in the source, column and row;
		/// otherwise text that is code is flagged as script.
		/// </summary>
		public static HubConditionBlockValueDataModel ConvertConditionBlockStringToModel(string conditionBlockString)
		{
			var result = new HubConditionBlockValueDataModel(conditionBlockString);
			if (string.IsNullOrEmpty(conditionBlockString))
			{
				return result;
			}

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

		/// <summary>
		/// Sets the value the HUB filters with for each right-hand condition value: scripts are
		/// evaluated, other values are taken as written.
		/// </summary>
		public static ObdenixHUBDataFilterModel EvalScripts(ObdenixHUBDataFilterModel filterModel)
		{
			if (filterModel == null)
			{
				return null;
			}

			var allConditionBlockItems = filterModel.AndBlockConditionItems.ToList();
			allConditionBlockItems.AddRange(filterModel.OrBlockItems.SelectMany(a => a.AndBlockConditionItems));
			foreach (var value in allConditionBlockItems.Select(a => a.RightValue).Where(v => v != null))
			{
				value.RuntimeValue = value.IsScript ? ScriptHelper.EvalText(value.RawValue) : value.RawValue;
			}

			return filterModel;
		}
	}
}
