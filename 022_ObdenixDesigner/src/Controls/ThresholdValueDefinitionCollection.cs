/*
 * Holds an observable list of threshold definitions and converts it to and from pipe-separated
 * text. FromStringRepresentation accepts two layouts. The first is the full colon-separated record
 * written by ThresholdValueDefinition. The second is a two-field value:colour entry, which becomes
 * a less-or-equal threshold ordered by value. WriteXmlForConditionalFormatting parses such text
 * and writes a conditional formatting attribute for the entries whose value is a binding.
 */
namespace Obdenix.Designer.Controls
{
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;

    public class ThresholdValueDefinitionCollection : ObservableCollection<ThresholdValueDefinition>
    {
        public string ToStringRepresentation()
        {
            var stringBuilder = new StringBuilder();

            foreach (var item in this)
            {
                stringBuilder.Append(item.ToStringRepresentation()).Append("|");
            }

            // Removes the separator left after the last item, so an empty collection yields an
            // empty string.
            return stringBuilder.ToString().TrimEnd('|');
        }

        public static ThresholdValueDefinitionCollection FromStringRepresentation(string value)
        {
            var collection = new ThresholdValueDefinitionCollection();

            SortedList<double, ThresholdValueDefinition> fallbacks = null;
  
            if (!value.IsNullOrEmpty())
            {
                var parts = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var part in parts)
                {
                    var fragments = part.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);

                    if (fragments.Length == 2)
                    {
                        // The fallback list is created on the first legacy entry and shared by
                        // all later ones.
                        fallbacks = fallbacks ?? new SortedList<double, ThresholdValueDefinition>();

                        // A legacy entry such as "0.5:Red" becomes an LE threshold of 0.5 with a
                        // red segment and no line. An entry whose number does not parse is skipped
                        // silently. A repeated value makes SortedList.Add throw; the catch logs
                        // the error and skips that entry.
                        if (double.TryParse(fragments[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var fValue))
                        {
                            try
                            {
                                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fragments[1]));
                                fallbacks.Add(fValue, new ThresholdValueDefinition(ThresholdValueOperator.LE, $"{fValue}", brush, false, Brushes.Red, 3));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error(ex);
                            }
                        }
                    }
                    else if (fragments.Length >= 3)
                    {
                        // An unknown operator name falls back to LT.
                        if (!Enum.TryParse<ThresholdValueOperator>(fragments[0], out var op))
                        {
                            op = ThresholdValueOperator.LT;
                        }

                        var vb = fragments[1];

                        // If the colour text cannot be converted, the error is logged and
                        // AliceBlue is kept as the segment brush.
                        var mbrush = Brushes.AliceBlue;

                        try
                        {
                            mbrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fragments[2]));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                        }

                        var showLine = false;

                        if (fragments.Length > 3)
                        {
                            // Only the exact text "1" turns the line on.
                            showLine = fragments[3] == "1";
                        }

                        var lineBrush = Brushes.Red;
                        if (fragments.Length > 4)
                        {
                            try
                            {
                                lineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fragments[4]));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error(ex);
                            }
                        }

                        var thickness = 3.0;
                        // The thickness defaults to 3 and is parsed with the current culture
                        // settings.
                        if (fragments.Length > 5 && double.TryParse(fragments[5], out var th))
                        {
                            thickness = th;
                        }

                        collection.Add(new ThresholdValueDefinition(op, vb, mbrush, showLine, lineBrush, thickness));
                    }
                }

                // Legacy entries are used only when no full record was read. A string that mixes
                // both layouts keeps the full records and drops the legacy ones.
                if (collection.Count == 0 && fallbacks != null && fallbacks.Count > 0)
                {
                    foreach (var kvp in fallbacks)
                    {
                        collection.Add(kvp.Value);
                    }
                }
            }

            return collection;
        }

        public static void WriteXmlForConditionalFormatting(System.Xml.XmlTextWriter writer, string thresholdValues, string source)
        {
            var ts = FromStringRepresentation(thresholdValues);

            if (ts != null && ts.Count > 0)
            {
                // The source binding supplies the element name used as the template data source.
                // If parsing yields null, nothing is written.
                var binding = DesignerBinding.Parse(source, false);
                if (binding != null)
                {
                    var srcName = binding.ElementName;
                    var cfm = new ConditionalFormattingModel()
                    {
                        IsDataTemplateControl = true,
                        TemplateDataSourceName = srcName
                    };

                    var counter = 1;

                    // Only thresholds whose value text starts with '{' become rules, numbered
                    // THV1, THV2 and so on in collection order.
                    foreach (var t in ts.Where(d => d.ValueOrBinding.StartsWith("{")))
                    {
                        var rule = new RuleModel()
                        {
                            Title = $"THV{counter++}"
                        };

                        cfm.Rules.Add(rule);

                        // Each rule tests the bound value as GE double.MinValue, which any finite
                        // number meets, and its then-part sets ThresholdValueStatus to 1.
                        var anditem = new ContitionBlockItemModel()
                        {
                            LeftValue = new ConditionBlockValueDataModel(t.ValueOrBinding),
                            Operator = ObdenixRuleChangerDataOperators.GE,
                            RightValue = new ConditionBlockValueDataModel(double.MinValue.ToString()),
                        };

                        rule.AndBlockConditionItems.Add(anditem);

                        var then = new ThenBlockItemModel()
                        {
                            PropertyName = "ThresholdValueStatus",
                            Value = 1.ToString()
                        };

                        rule.ThenBlockItems.Add(then);
                    }

                    // When no threshold is a binding, no attribute is written, even if numeric
                    // thresholds exist.
                    if (cfm.Rules.Count > 0)
                    {
                        var conditionalFormattingJson = ConditionalFormattingConverter.ToJsonRepresentation(cfm);

                        writer.WriteAttributeString("controls:ObdenixXaml.ConditionalFormatting", conditionalFormattingJson);
                    }
                }
            }
        }
    }

}
