/*
 * Builds the rule operators offered for a column from three bound values: column name, column
 * collection and rule. Every operator enum member is returned, except that a Boolean column gets
 * only EQ and NE. Any other input yields an empty sequence.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    internal class RuleOperatorFilterMultiConverter :  IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value count other than three returns null rather than an empty sequence.
            if (values.Length != 3)
            {
                return null;
            }

            object item0 = values[0];
            string columnName = item0 as string;

            if (columnName != null)
            {
                var columns = values[1] as ListElementColumnInfoCollection;
                var rule = values[2] as ObdenixTemplateSelectorRule;

                if (columns != null && rule != null)
                {
                    // Checking Any first means a name missing from the collection goes to the
                    // empty result and never reaches the indexer.
                    if (columns.Any(p => p.Name.Equals(columnName)))
                    {
                        var columnInfo = columns[columnName];
                        // The markup extension is called directly with a null service provider to
                        // get the enum members, then copied into a filterable list.
                        var operators  = ((EnumerationMember[])new EnumerationExtension(typeof(ObdenixTemplateSelectorRuleOperators)).ProvideValue(null)).ToList();

                        if (columnInfo.DataType == DataElementInfoTypes.Boolean)
                        {
                            operators = operators.Where(m => (ObdenixTemplateSelectorRuleOperators)m.Value == ObdenixTemplateSelectorRuleOperators.EQ ||
                                                             (ObdenixTemplateSelectorRuleOperators)m.Value == ObdenixTemplateSelectorRuleOperators.NE).ToList();

                        }

                        return operators;
                    }
                }
            }

            return Enumerable.Empty<EnumerationMember>();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
