/*
 * Supplies one-way WPF binding converters for a filter-condition editor. One picks the caption for
 * the add-condition button from whether the bound list is empty. One shows an AND label for every
 * list item except the first. One turns a data element type into the array of comparison operators
 * offered for that type. FilterChangerOperator.Create wraps each operator and reads its enum
 * member's Description attribute for display text; every ConvertBack throws NotSupportedException.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Globalization;
using System.Linq; using System.Windows; using System.Windows.Data;
using Obdenix.Designer.DataModels; using Obdenix.Designer.Views.Data.ObdenixHUBDataFilter;

namespace Obdenix.Designer.Controls
{
    [ValueConversion(typeof(object), typeof(String))]
    public class AddAndConditionButtonContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-list value makes this comparison false, so only a non-null list with
            // zero items gets the plain caption; for example, an empty list gives
            // _General_AddCondition and a list with one condition gives _General_AddANDCondition.
            if ((value as IList)?.Count == 0)
            {
                return ResourcesHelper.GetValue("_General_AddCondition");
            }
            return ResourcesHelper.GetValue("_General_AddANDCondition");
        }

       
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static AddAndConditionButtonContentConverter Instance = new AddAndConditionButtonContentConverter();
    }

    [ValueConversion(typeof(object), typeof(Visibility))]
    public class AndTextVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects value[0] to be the item and value[1] the list that holds it. IndexOf returns
            // 0 only for the first item, so the AND text is collapsed there and visible for later
            // items; an item not found gives -1 and is also shown. If value[1] is not a list, the
            // result is Collapsed.
            if (value?[1] is IList && (value[1] as IList).IndexOf(value[0]) != 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static AndTextVisibilityConverter Instance = new AndTextVisibilityConverter();
    }

    public class FilterOperatorsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts empty, so a value that is not a DataElementInfoTypes yields an empty array
            // rather than null.
            List<FilterChangerOperator> filterOperators = new List<FilterChangerOperator>();
            if (value is DataElementInfoTypes)
            {
                var type = (DataElementInfoTypes)value;
                // Equality and inequality are offered for every element type; types other than
                // String and Number get only these two.
                filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.EQ));
                filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.NE));

                switch (type)
                {
                    // Strings get ordering plus text matching, 2 + 7 = 9 operators in all.
                    case DataElementInfoTypes.String:
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.GT));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.GE));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.LT));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.LE));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.StartWith));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.EndsWith));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.Contains));
                        break;

                    // Numbers get ordering only, 2 + 4 = 6 operators in all.
                    case DataElementInfoTypes.Number:
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.GT));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.GE));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.LT));
                        filterOperators.Add(FilterChangerOperator.Create(FilterChangerOperators.LE));
                        break;
                }
            }
            
            // The order in which the operators were added is the order of the returned array.
            return filterOperators.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static FilterOperatorsConverter Instance = new FilterOperatorsConverter();
    }

    /// <summary>
    /// Pairs an operator enum value with its display text.
    /// </summary>
    public class FilterChangerOperator
    {
        public FilterChangerOperators Value { get; set; }
        public string Description { get; set; }

        public static FilterChangerOperator Create(FilterChangerOperators value)
        {
            // Finds the enum field by name through reflection and reads its DescriptionAttribute,
            // without inheritance; when the member has none, Description falls back to the member
            // name, so a member without the attribute shows as, for example, "EQ".
            var attribute = typeof(FilterChangerOperators).GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).FirstOrDefault() as System.ComponentModel.DescriptionAttribute;

            return new FilterChangerOperator
            {
                Value = value,
                Description = attribute != null ? attribute.Description : value.ToString()
            };
        }
    }
}
