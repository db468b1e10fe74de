/*
 * WPF converters for the filter editor. One hides the AND label on the first condition of a list,
 * one picks the add button text depending on whether the list is empty, and one builds the
 * operator choices allowed for a column type. Operator choices are
 * ObdenixHubDataFilterChangerDataOperator objects that carry a display text from the enum's
 * Description attribute and compare equal by operator value alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class AndTextVisibilityConverter : IMultiValueConverter
    {

        public static AndTextVisibilityConverter Instance = new AndTextVisibilityConverter();

        /// <summary>
        /// value[0] is the condition and value[1] its list. An item not found in the list (index
        /// -1) is Visible too, while a missing or non-list second value gives Hidden, which keeps
        /// the label's layout space, unlike Collapsed.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // returns hidden if the andBlockItem is the first item of the collection or visible if not
            if (value?[1] is IList list && list.IndexOf(value[0]) != 0)
            { 
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
           
        }
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class AddAndConditionButtonContentConverter : IValueConverter
    {

        public static AddAndConditionButtonContentConverter Instance = new AddAndConditionButtonContentConverter();

        /// <summary>
        /// A null or non-list value makes Count null, which is not 0, so the AND text is returned;
        /// only an empty list gives the plain add-condition text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value as IList)?.Count == 0)
            {
                return ResourcesHelper.GetValue("_General_AddCondition");
            }
            return ResourcesHelper.GetValue("_General_AddANDCondition");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();

        }
    }

    public class ObdenixHubDataFilterOperatorsConverter : IValueConverter
    {

        public static ObdenixHubDataFilterOperatorsConverter Instance = new ObdenixHubDataFilterOperatorsConverter();

        /// <summary>
        /// EQ and NE are offered for every type. String adds the ordering operators plus StartWith,
        /// EndsWith and Contains, for nine in all, Number adds the four ordering operators for six,
        /// and Boolean stays at two. A value that is not a ListElementColumnInfoDataType, including
        /// null, gives an empty array.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<ObdenixHubDataFilterChangerDataOperator> operators = new List<ObdenixHubDataFilterChangerDataOperator>();

            if (value is ListElementColumnInfoDataType)
            {
                var dataType = (ListElementColumnInfoDataType)value;

                operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.EQ));
                operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.NE));

                switch (dataType)
                {
                    case ListElementColumnInfoDataType.String:
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.GT));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.GE));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.LT));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.LE));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.StartWith));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.EndsWith));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.Contains));
                        break;
                    case ListElementColumnInfoDataType.Number:
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.GT));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.GE));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.LT));
                        operators.Add(ObdenixHubDataFilterChangerDataOperator.Create(ObdenixHubDataFilterChangerOperators.LE));
                        break;
                    case ListElementColumnInfoDataType.Boolean:
                        break;
                }
            }

            return operators.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [DebuggerDisplay("{Value} {Description}")]
    public class ObdenixHubDataFilterChangerDataOperator
    {
        public ObdenixHubDataFilterChangerOperators Value { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Reads the DescriptionAttribute on the matching enum field through reflection and falls
        /// back to the enum name when there is none.
        /// </summary>
        public static ObdenixHubDataFilterChangerDataOperator Create(ObdenixHubDataFilterChangerOperators value)
        {
            var op = new ObdenixHubDataFilterChangerDataOperator() { Value = value, };
            var desc = typeof(ObdenixHubDataFilterChangerOperators)
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;

            op.Description = desc != null ? desc.Description : value.ToString();
            return op;
        }

        /// <summary>
        /// Equality uses Value only, so operators built by separate Convert calls compare equal,
        /// and a selected operator still matches one in a freshly built list.
        /// </summary>
        public override bool Equals(object obj)
        {
            var opp = obj as ObdenixHubDataFilterChangerDataOperator;
            return (object)opp != null && this.Value == opp.Value;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        /// <summary>
        /// object.Equals settles nulls first, so two nulls are equal and a single null is not,
        /// before the Equals override is called.
        /// </summary>
        public static bool operator ==(ObdenixHubDataFilterChangerDataOperator left, ObdenixHubDataFilterChangerDataOperator right)
        {
            return object.Equals(left, right);
        }
        public static bool operator !=(ObdenixHubDataFilterChangerDataOperator left, ObdenixHubDataFilterChangerDataOperator right)
        {
            return !object.Equals(left, right);
        }
    }
}
