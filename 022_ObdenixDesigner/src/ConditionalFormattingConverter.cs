/*
 * Converts conditional-formatting rules between their object model and compact JSON, and resolves
 * the binding strings inside them into a data-source name, a column and a row index.
 * ToJsonRepresentation fills those binding fields on every condition value and then-item before it
 * serializes. FromJsonRepresentation reads that text back and puts the outer braces around it
 * again. Parsing depends on the ambient ObjectContext template-designer flag, which turns on
 * fallbacks for values bound to a data template. ConvertRightValuesToIndexBasedFormat separately
 * rewrites plain right-hand column references into "[index]" bindings for data-template controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer;
internal static class ConditionalFormattingConverter
{
    /// <summary>
    /// Expects the object body without its enclosing braces, as ToJsonRepresentation writes it. Any
    /// parse or conversion error yields null instead of an exception.
    /// </summary>
    public static ConditionalFormattingModel? FromJsonRepresentation(string jsonData)
    {
        try
        {
            return JsonConvert.DeserializeObject<ConditionalFormattingModel>("{" + jsonData + "}", CreateSettings());
        }
        catch
        {
            return null;
        }
    }

    public static string ToJsonRepresentation(ConditionalFormattingModel conditionalFormattingModel)
    {
        // Mutates the passed model in place. Binding fields are refreshed before serialization so
        // the stored JSON carries them, and condition values are replaced by new instances.
        SetConditionBlockModels(conditionalFormattingModel.Rules);
        SetThenBlockModels(conditionalFormattingModel.Rules);
        var serialized = JsonConvert.SerializeObject(conditionalFormattingModel, CreateSettings());
        // Strips the outer braces so the text matches what FromJsonRepresentation wraps again.
        serialized = serialized.TrimStart("{", StringComparison.OrdinalIgnoreCase).TrimEnd("}", StringComparison.OrdinalIgnoreCase);
        return serialized;
    }

    public static string RulesToJsonRepresentation(IList<RuleModel> rules)
    {
        var serialized = JsonConvert.SerializeObject(rules, CreateSettings());
        return serialized;
    }

    /// <summary>
    /// Returns null on malformed input rather than throwing, so callers must check the result.
    /// </summary>
    public static List<RuleModel>? RulesFromJsonRepresentation(string jsonRules)
    {
        try
        {
            return JsonConvert.DeserializeObject<List<RuleModel>>(jsonRules, CreateSettings());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gathers conditions from the rule itself and from every nested or-block. Left values are
    /// resolved without the "[index]" fallback, and right values with it.
    /// </summary>
    private static void SetConditionBlockModels(List<RuleModel> rules)
    {
        var conditionItems = rules.SelectMany(a => a.AndBlockConditionItems).ToList();
        conditionItems.AddRange(rules.SelectMany(a => a.OrBlockItems).SelectMany(a => a.AndBlockConditionItems).ToList());
        foreach (var conditionBlockItem in conditionItems)
        {
            conditionBlockItem.LeftValue = ConvertConditionBlockStringToModel(conditionBlockItem.LeftValue);
            conditionBlockItem.RightValue = ConvertConditionBlockStringToModel(conditionBlockItem.RightValue, true);
        }
    }

    private static void SetThenBlockModels(List<RuleModel> rules)
    {
        var thenItems = rules.SelectMany(a => a.ThenBlockItems).ToList();
        foreach (var thenItem in thenItems)
        {
            // A successful parse copies the row index, column path and element name. If no parse
            // succeeds, the item keeps the binding fields it already had.
            var designerBinding = DesignerBinding.Parse(thenItem.Value, true);
            if (designerBinding != null)
            {
                thenItem.RowIndex = designerBinding.Index;
                thenItem.DataSourceColumnName = designerBinding.Path;
                thenItem.DataSourceName = designerBinding.ElementName;
            }
            else if (ObjectContext.Get(ObjectContextID.TemplateDesignerActive, false))
            {
                // There is a peak men format in which the binding to the data template control is also made with [index].
                // in case the binding is not resolved, the [index] is replaced by the [0] and a temporary binding is created.
                // the advantage of this method is that previous conditional formattings do not need to be automatically converted.
                designerBinding = DesignerBinding.Parse(thenItem.Value.Replace("[index]", "[0]"), true);
                if (designerBinding != null)
                {
                    thenItem.DataSourceColumnName = designerBinding.Path;
                    thenItem.DataSourceName = designerBinding.ElementName;
                    thenItem.RowIndex = designerBinding.Index;
                }
            }
        }
    }

    /// <summary>
    /// Always returns a new instance built from RawValue alone, so binding fields on the input are
    /// discarded and recomputed. For a null or empty raw value the result has no source or column,
    /// and RowIndex stays -1.
    /// </summary>
    public static ConditionBlockValueDataModel ConvertConditionBlockStringToModel(ConditionBlockValueDataModel conditionBlockValueDataModel, bool externalDataSourceIndexBindingEnabled = false)
    {
        var value = conditionBlockValueDataModel.RawValue;
        var returnedConditionBlockValueDataModel = new ConditionBlockValueDataModel(value);
        if (string.IsNullOrEmpty(value))
        {
            return returnedConditionBlockValueDataModel;
        }

        var designerBinding = DesignerBinding.Parse(value, true);
        // The fallback runs only in the template designer, only after a direct parse failed, and
        // only for a value wrapped in braces. An unbraced value that fails to parse stays
        // unresolved.
        if (ObjectContext.Get(ObjectContextID.TemplateDesignerActive, false) && designerBinding == null
            && value.StartsWith("{")
            && value.EndsWith("}"))
        {
            if (externalDataSourceIndexBindingEnabled)
            {
                // Right values may reference the template row as "[index]", which is parsed as row
                // 0.
                designerBinding = DesignerBinding.Parse(value.Replace("[index]", "[0]"), true);
                if (designerBinding != null)
                {
                    returnedConditionBlockValueDataModel.DataSourceColumnName = designerBinding.Path;
                    returnedConditionBlockValueDataModel.DataSourceName = designerBinding.ElementName;
                    returnedConditionBlockValueDataModel.RowIndex = designerBinding.Index;
                }
            }
            else
            {
                // Left values are treated as relative column names. With template source "Orders",
                // "{Price}" becomes "{Orders[0].Price}" before parsing, and if no template source
                // is set the prefix is only "[0].".
                value = value.TrimStart('{').TrimEnd('}');
                value = "{" + ObjectContext.Get<DataModels.DataElementInfo?>(ObjectContextID.TemplateDesignerSource, null)?.Name + "[0]." + value + "}";
                designerBinding = DesignerBinding.Parse(value, true);
                if (designerBinding != null)
                {
                    returnedConditionBlockValueDataModel.RowIndex = designerBinding.Index;
                    // This branch stores Path as the column and ElementName as the source, like
                    // the other branches.
                    returnedConditionBlockValueDataModel.DataSourceColumnName = designerBinding.Path;
                    returnedConditionBlockValueDataModel.DataSourceName = designerBinding.ElementName;
                }
            }
        }
        else if (designerBinding != null)
        {
            returnedConditionBlockValueDataModel.RowIndex = designerBinding.Index;
            returnedConditionBlockValueDataModel.DataSourceColumnName = designerBinding.Path;
            returnedConditionBlockValueDataModel.DataSourceName = designerBinding.ElementName;
        }

        return returnedConditionBlockValueDataModel;
    }

    /// <summary>
    /// Nulls are omitted, so unset binding fields such as DataSourceName do not appear in the
    /// output, and the output is unindented.
    /// </summary>
    private static JsonSerializerSettings CreateSettings()
    {
        return new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None,
        };
    }

    public static void ConvertRightValuesToIndexBasedFormat(ConditionalFormattingModel model, string dataSourceNameFromControl)
    {
        // Does nothing for a null model or for one not marked as a data-template control.
        if (model?.IsDataTemplateControl != true)
        {
            return;
        }

        // A non-blank name from the control wins over the name stored in the model.
        var dataSourceName = dataSourceNameFromControl.IsNullOrWhiteSpace() ? model.TemplateDataSourceName : dataSourceNameFromControl;
        foreach (var ruleModel in model.Rules)
        {
            foreach (var andBlock in ruleModel.AndBlockConditionItems)
            {
                andBlock.RightValue = TrySetRowValue(andBlock.RightValue, dataSourceName);
            }

            foreach (var orBlock in ruleModel.OrBlockItems)
            {
                foreach (var andOrBlock in orBlock.AndBlockConditionItems)
                {
                    andOrBlock.RightValue = TrySetRowValue(andOrBlock.RightValue, dataSourceName);
                }
            }
        }
    }

    /// <summary>
    /// Only a parsed value that has a source but no column and no row (RowIndex -1) is rewritten.
    /// Any other value, including null, comes back unchanged as the same instance.
    /// </summary>
    private static ConditionBlockValueDataModel? TrySetRowValue(ConditionBlockValueDataModel? rightValue, string? dataSourceName)
    {
        if (rightValue == null)
        {
            return null;
        }

        if (rightValue.DataSourceColumnName == null && dataSourceName.IsNotNullOrWhiteSpace() && rightValue is { IsListType: false, IsParsed: true, RawValue: not null, DataSourceName: not null, RowIndex: -1 })
        {
            var trimmedValueOriginallyMarkedInControl = rightValue.RawValue.TrimStart('{').TrimEnd('}');
            // For source "Orders" and RawValue "{Price}", the raw text becomes "{Orders[index]"
            // plus the accessor produced for "Price" plus "}". The new value gets column "Price"
            // and RowIndex 0.
            var newModel = new ConditionBlockValueDataModel($$"""{{{dataSourceName}}[index]{{DesignerBinding.FormatColumnAccessor(trimmedValueOriginallyMarkedInControl)}}}""")
            {
                DataSourceColumnName = trimmedValueOriginallyMarkedInControl,
                DataSourceName = dataSourceName,
                RowIndex = 0
            };

            return newModel;
        }

        return rightValue;
    }
}
