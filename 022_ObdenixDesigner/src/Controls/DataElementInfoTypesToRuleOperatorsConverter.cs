/*
 * Builds the list of rule operators offered for a data element type by walking every value of the
 * operator enum and filtering by type. With no known type every operator is kept. Numbers drop the
 * text operators StartWith, EndsWith and Contains, booleans keep only EQ and NE, and any other
 * type keeps all of them.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class DataElementInfoTypesToRuleOperatorsConverter : IValueConverter
    {
        public static DataElementInfoTypesToRuleOperatorsConverter Instance = new DataElementInfoTypesToRuleOperatorsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The "as" cast to a nullable enum yields null both for a null value and for any value
            // that is not a boxed DataElementInfoTypes.
            var infoType = value as DataElementInfoTypes?;

            var rules = new List<RuleChangerDataOperator>();
            // Operators are visited in the order Enum.GetValues returns, so the result keeps that
            // order.
            foreach (ObdenixRuleChangerDataOperators operatorEnum in Enum.GetValues(typeof(ObdenixRuleChangerDataOperators)))
            {
                if (infoType == null)
                {
                    rules.Add(RuleChangerDataOperator.Create(operatorEnum));
                }
                else
                {
                    switch (infoType)
                    {
                        case DataElementInfoTypes.Number:
                            if(operatorEnum == ObdenixRuleChangerDataOperators.StartWith || operatorEnum == ObdenixRuleChangerDataOperators.EndsWith || operatorEnum == ObdenixRuleChangerDataOperators.Contains)
                            {
                                // Here continue moves on to the next enum value and skips the Add
                                // below, while break only leaves the switch, so the operator is
                                // added.
                                continue;
                            }
                            break;
                        case DataElementInfoTypes.Boolean:
                            // Booleans can only be compared for equality or inequality, so all
                            // other operators are skipped.
                            if(operatorEnum != ObdenixRuleChangerDataOperators.EQ && operatorEnum != ObdenixRuleChangerDataOperators.NE)
                            {
                                continue;
                            }
                            break;
                        // Types without a case of their own keep every operator.
                        default:
                            break;
                    }
                    rules.Add(RuleChangerDataOperator.Create(operatorEnum));
                }
            }
            // An array is returned, so each conversion hands the binding a new collection.
            return rules.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
