/*
 * Builds the context menu for a filter condition's data source selector. The menu lists the
 * parameters of the chosen query list element whose type matches the condition's data type.
 * Clicking an entry passes that parameter's name to the selector. Null is returned whenever the
 * four inputs do not fit, so no menu is shown.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class GetQueryListElementParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Controls.ContextMenu result = null;

            // Expects exactly four values in this order: the condition block item, the selector,
            // the condition's data type and the chosen element.
            if (values != null && values.Length == 4)
            {
                if (values[0] is FilterStepConditionBlockItem && values[1] is ConditionDataSourceSelector selector && values[2] is DataElementInfoTypes type)
                {
                    var queryElement = values[3] as DataElementInfo;
                    if (queryElement != null)
                    {
                        var itemType = queryElement as QueryListElementInfo;
                        // Elements that are not query lists, and query lists with no parameters,
                        // give null instead of an empty menu.
                        if (itemType != null && itemType.Parameters != null && itemType.Parameters.Count > 0)
                        {
                            // We will only display parameters for matching element types as per #134941
                            var paramType = QueryListElementParameterInfoTypes.String;
                            // Number and Boolean conditions map to their own parameter type and
                            // icon. Every other data type uses the string parameter type.
                            var icon = "pb_datasource_string";

                            switch (type)
                            {
                                case DataElementInfoTypes.Number:
                                    paramType = QueryListElementParameterInfoTypes.Number;
                                    icon = "pb_datasource_number";
                                    break;
                                case DataElementInfoTypes.Boolean:
                                    paramType = QueryListElementParameterInfoTypes.Boolean;
                                    icon = "pb_datasource_boolean";
                                    break;
                            }

                            // Once this point is reached, a menu is returned even if no parameter
                            // matches, in which case it has no items.
                            result = new ContextMenu();
                            foreach (var param in itemType.Parameters)
                            {
                                if (param.Type == paramType)
                                {
                                    var item = new MenuItem();
                                    item.Header = param.Name;
                                    // The icon is set to a resource name string, not to an image
                                    // object.
                                    item.Icon = icon;
                                    // The foreach variable is new on each pass, so each item's
                                    // handler sets its own parameter's name.
                                    item.Click += (s, e) => selector.SetQueryParameter(param.Name);
                                    result.Items.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static GetQueryListElementParametersConverter Instance = new();
    }
}
