using Newtonsoft.Json;
using System;

namespace Obdenix.Runtime;
/// <summary>
/// Stores the model as JSON without its outer braces, so it can be embedded inside other text.
/// </summary>
internal static class ConditionalFormattingConverter
{
    public static ConditionalFormattingModel FromJsonRepresentation(string jsonData)
    {
        try
        {
            // Must be incapsulated in { } to be deserialized correctly

            var chartConditionalFormatting = JsonConvert.DeserializeObject<ConditionalFormattingModel>("{" + jsonData + "}", CreateSettings());
            return chartConditionalFormatting;
        }
        catch
        {
            return null;
        }
    }

    public static string ToJsonRepresentation(ConditionalFormattingModel conditionalFormattingModel)
    {
        var json = JsonConvert.SerializeObject(conditionalFormattingModel, CreateSettings());

        // Formatting.None keeps the JSON on one line, so only the first '{' and last '}' are
        // trimmed; a model whose first or last value ends with a brace loses that too.
        return json.TrimStart('{').TrimEnd('}'); // Remove enclosing curly braces
    }

    private static JsonSerializerSettings CreateSettings()
    {
        return new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None
        };
    }

    /// <summary>
    /// Converts all relevant right-operand values in the specified model so that they use
    /// an index-based binding format (e.g. {Data[index].SomeColumn}) for a data template control.
    /// This is typically invoked after deserializing the model from JSON so that legacy or partial
    /// references can be transformed into the new, fully qualified syntax.
    /// </summary>
    /// <param name="model">
    /// The conditional formatting model, containing rules and condition blocks.
    /// If <paramref name="model"/> is null or the control is not marked as a data template,
    /// the conversion is skipped.
    /// </param>
    /// <param name="dataSourceNameFromControl">
    /// An optional data source name provided by the control. If present, it takes precedence
    /// over the model's built-in template data source name.
    /// </param>
    public static void ConvertRightValuesToIndexBasedFormat(ConditionalFormattingModel model, string dataSourceNameFromControl)
    {

        // Only data template controls are rewritten; other models keep their right operands
        // unchanged.
        if (model == null || model.IsDataTemplateControl != true)
            return;

        // Is null if no data source was provided.
        var dataSource = string.IsNullOrWhiteSpace(dataSourceNameFromControl) ? model.TemplateDataSourceName : dataSourceNameFromControl;

        foreach (var rule in model.Rules)
        {
            foreach (var andBlockItem in rule.AndBlockConditionItems)
            {
                // Only right operands are converted; left operands are never touched.
                andBlockItem.RightValue = TrySetRowValue(andBlockItem.RightValue, dataSource);
            }

            foreach (var orBlock in rule.OrBlockItems)
            {
                foreach (var item in orBlock.AndBlockConditionItems)
                {
                    item.RightValue = TrySetRowValue(item.RightValue, dataSource);
                }
            }
        }
    }

    /// <summary>
    /// Rewrites a name-only reference such as "{Col}" with source "Src" into "{Src[index].Col}"
    /// with RowIndex 0; anything else is returned unchanged.
    /// </summary>
    private static ConditionBlockValueDataModel TrySetRowValue(ConditionBlockValueDataModel rightValue, string dataSourceName)
    {
        // If user did not select an value at all on this block item, it's an null object.
        // Just return, it's not an data template type.
        if (rightValue == null)
            return null;

        // If there's no data source specified yet but we have a data source name from the control and we have legacy format we parse and the raw value is anmy Designerbinding value
        //  we assume the right operand is from a data template and convert it accordingly.
        if (rightValue.DataSourceColumnName == null && !string.IsNullOrWhiteSpace(dataSourceName) && rightValue != null && !rightValue.IsListType && rightValue.IsParsed && rightValue.RawValue != null && rightValue.DataSourceName != null && rightValue.RowIndex == -1)
        {
            // Remove enclosing curly braces
            var  rawValueClean = rightValue.RawValue.TrimStart('{').TrimEnd('}');
            // Triple braces in the interpolation write literal '{' and '}' around the expression.
            return new ConditionBlockValueDataModel($"{{{dataSourceName}[index]{DesignerBinding.FormatColumnAccessor(rawValueClean)}}}") 
            { 
                DataSourceColumnName = rawValueClean,
                DataSourceName = dataSourceName,
                RowIndex = 0,
            };
        }
        return rightValue;
    }
}
