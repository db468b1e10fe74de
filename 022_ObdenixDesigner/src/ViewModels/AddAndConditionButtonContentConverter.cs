/*
 * Chooses the caption for the button that adds a condition, from the list bound to it: the plain
 * add-condition text while that list is empty, and the add-AND text once it holds anything.
 */
using Obdenix.Designer.ViewModels;
using System;
using System.Collections;
using System.Windows.Data;

namespace Obdenix.Designer.ViewModels
{
    [ValueConversion(typeof(object), typeof(string))]
    public class AddAndConditionButtonContentConverter : IValueConverter
    {
        public static AddAndConditionButtonContentConverter Instance = new AddAndConditionButtonContentConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-list value leaves items null, which fails the zero test and so also
            // gets the AND text.
            int? items = (value as IList)?.Count;
            if (items == 0)
            {
                return ResourcesHelper.GetValue("_General_AddCondition");
            }
            else
            {
                return ResourcesHelper.GetValue("_General_AddANDCondition");

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
