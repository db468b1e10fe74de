/*
 * Value converters for WPF bindings in the designer UI: each one turns a bound model object, list,
 * enum or control into something the view can show, such as a Boolean, a Visibility, a Thickness,
 * a display string, a brush or an image Uri. The converters are independent of one another. Every
 * converter except LeftMarginMultiplierConverter exposes a static Instance, so markup can reuse
 * one object. Only LiveTileInfoTransitionEffectToDisplayNameConverter keeps shared state: a static
 * item table built once in its type initializer. ConvertBack throws NotSupportedException
 * everywhere except in ListSourceValueWithBracesConverter, which turns its one-way transformation
 * around.
 */
using Obdenix.Common.Logging;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Common.DataReload;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Converts a condition data row block item in combination with a data element info
    /// to a Boolean that indicates if parameter features are available.
    /// </summary>
    public class GetQueryListElementParametersEnabledConverter : IMultiValueConverter
    {
        #region Static fields

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static GetQueryListElementParametersEnabledConverter Instance = new GetQueryListElementParametersEnabledConverter();

        #endregion

        #region Public methods

        /// <summary>
        /// Expects exactly four binding values in a fixed order: the condition block item, the data
        /// source selector, the field's DataElementInfoTypes value and the selected
        /// DataElementInfo. It returns true only when the data element is a QueryListElementInfo
        /// that has at least one parameter of the type matching the field. Any other count, order
        /// or type of values yields false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The selector in values[1] is only type-checked and not read afterwards, so the
            // converter reports false while the selector is missing.
            if (values != null && values.Length == 4 && values[0] is FilterStepConditionBlockItem itemInfo && values[1] is ConditionDataSourceSelector)
            {
                if (values[2] is DataElementInfoTypes fieldDataType)
                {
                    var dataSourceInfo = values[3] as DataElementInfo;
                    if (dataSourceInfo != null && dataSourceInfo is QueryListElementInfo qlInfo && qlInfo.Parameters != null && qlInfo.Parameters.Count > 0)
                    {
                        QueryListElementParameterInfoTypes queryListParameterTypeMatch = QueryListElementParameterInfoTypes.String;
                        // Maps the field type onto a query list parameter type: Number to Number,
                        // Boolean to Boolean, and every other field type, text included, to
                        // String.
                        switch (fieldDataType)
                        {
                            case DataElementInfoTypes.Number:
                                queryListParameterTypeMatch = QueryListElementParameterInfoTypes.Number;
                                break;
                            case DataElementInfoTypes.Boolean:
                                queryListParameterTypeMatch = QueryListElementParameterInfoTypes.Boolean;
                                break;
                            default:
                                queryListParameterTypeMatch = QueryListElementParameterInfoTypes.String;
                                break;
                        }

                        // Count parameters with matching data type
                        int matches = 0;
                        // Example: a Number field against parameters typed [String, Number,
                        // Number] counts 2 matches and returns true; against [String, Boolean] it
                        // counts 0 and returns false.
                        foreach (var parameterInfo in qlInfo.Parameters)
                        {
                            if (parameterInfo.Type == queryListParameterTypeMatch)
                            {
                                matches++;
                            }
                        }
                        return matches > 0;
                    }
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #region InverseEmptyListToVisibilityConverter 

    [ValueConversion(typeof(System.Collections.Generic.IList<object>), typeof(Visibility))]
    public class InverseEmptyListToVisibilityConverter : IValueConverter
    {
        #region Static fields

        public static InverseEmptyListToVisibilityConverter Instance = new InverseEmptyListToVisibilityConverter();

        #endregion

        #region Public methods

        /// <summary>
        /// Converts an input value from an array or a data table to an object or a visibility accordingly to the
        /// count.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Count stays 0 when the value is neither an IList nor a DataTable, including null, so
            // such values are treated as empty and shown.
            int count = 0;
            IList valueAsList = value as IList;

            if (valueAsList != null)
            {
                count = valueAsList.Count;
            }

            // A DataTable is measured by its number of columns, not rows; DataTable does not
            // implement IList, so at most one of the two checks applies.
            DataTable valueAsTable = value as DataTable;

            if (valueAsTable != null)
            {
                count = valueAsTable.Columns.Count;
            }

            int param = 0;

            // The parameter must be null or a string, because of the cast. A missing or
            // non-numeric string leaves the threshold at 0.
            int.TryParse((string)parameter, out param);

            // Example: with parameter "1", a list of one item is Visible and a list of two is
            // Collapsed; with no parameter, only an empty list or table is Visible.
            if (count <= param)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

    #region LeftMarginMultiplierConverter 

    public class LeftMarginMultiplierConverter : IValueConverter
    {
        #region Public properties

        /// <summary>
        /// Indent per depth level in device-independent units, set per instance in markup, since
        /// this converter has no shared Instance.
        /// </summary>
        public double Length { get; set; } = 0.0;

        #endregion

        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TreeViewItem targetItem))
                return new Thickness(0);
            // Example: with Length 19 and a GetDepth result of 2, the item gets a left margin of
            // 38 and zero on the other sides; a value that is not a TreeViewItem gets no margin.
            return new Thickness(Length * targetItem.GetDepth(), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

    #region ListBoxItemToIndexConverter 

    /// <summary>
    /// Converts a <see cref="ListBoxItem"/> object to an index string. <paramref name="parameter"/> can contain an
    /// optional value that will be added to the retrieved index (default value is 0).
    /// </summary>
    [ValueConversion(typeof(ListBoxItem), typeof(System.String))]
    public class ListBoxItemToIndexConverter : IValueConverter
    {
        #region Static fields

        public static ListBoxItemToIndexConverter Instance = new ListBoxItemToIndexConverter();

        #endregion

        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var listBoxItem = value as ListBoxItem;

            if (listBoxItem == null)
            {
                return "?";
            }
            // The offset to add to the index. It accepts a boxed int or a string that parses as an
            // int; anything else, or an unparsable string, leaves the offset at 0.
            int number = 0;
            if (parameter is int)
            {
                int param = (int)parameter;
                number = param;
            }
            else
            {
                var paramString = parameter as string;

                if (paramString != null)
                {
                    int param;
                    if (int.TryParse(paramString, out param))
                    {
                        number = param;
                    }
                }
            }

            // The item is resolved to its owning ListBox. When it belongs to no ListBox, the
            // ListBox has no generator, or the cast fails, index stays null and "?" is returned.
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(listBoxItem) as ListBox;

            // IndexFromContainer returns -1 for a container the generator does not own; that still
            // has a value, so the result becomes the offset minus one.
            var index = itemsControl?.ItemContainerGenerator?.IndexFromContainer(listBoxItem);

            if (!index.HasValue)
            {
                return "?";
            }
            else
            {
                // Example: the first item (index 0) with parameter "1" displays "1", which gives
                // one-based numbering.
                return (index + number).ToString();
            }
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ListCountVisibilityConverter : IValueConverter
    {
        public static ListCountVisibilityConverter Instance = new ListCountVisibilityConverter();

        /// <summary>
        /// Retrieves the visibility according to whether the list is empty.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Indicates whether the Visibily is normal or inverted</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is compared as an invariant-culture string, so only the exact
            // lowercase text "inverse" switches modes. Normal mode shows the element only for an
            // empty list.
            if (System.Convert.ToString(parameter, CultureInfo.InvariantCulture) == "inverse")
            {
                // For null or a value that is not an IList, the lifted comparison null == 0 is
                // false, so inverse mode shows the element and normal mode collapses it.
                if ((value as IList)?.Count == 0)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            if ((value as IList)?.Count == 0)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ListCountVisibilityHiddenConverter : IValueConverter
    {
        public static ListCountVisibilityHiddenConverter Instance = new ListCountVisibilityHiddenConverter();

        /// <summary>
        /// Retrieves the visibility according to whether the list is empty.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Indicates whether the Visibily is normal or inverted</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rules as ListCountVisibilityConverter, except that it returns Hidden instead of
            // Collapsed, so the element keeps its layout space while invisible.
            if (System.Convert.ToString(parameter, CultureInfo.InvariantCulture) == "inverse")
            {
                if ((value as IList)?.Count == 0)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
            if ((value as IList)?.Count == 0)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ListElementColumnTypeConverter : IMultiValueConverter
    {
        public static ListElementColumnTypeConverter Instance = new ListElementColumnTypeConverter();

        #region Public methods

        /// <summary>
        /// Expects the column collection in value[0] and the column key in value[1]; the key is
        /// converted with ToString before lookup through the collection's string indexer.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array or a null key returns null before the collection is touched.
            if (value?[1] == null)
                return null;

            var column = (value[0] as ListElementColumnInfoCollection)?[value[1].ToString()];

            if (column == null)
                return null;
            // Text columns map to 0 and Number columns to 1; other data types, an unknown key, or
            // a value[0] that is not a ListElementColumnInfoCollection give null.
            if (column.DataType == DataElementInfoTypes.Text)
                return 0;
            if (column.DataType == DataElementInfoTypes.Number)
                return 1;

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ListElementInfoToIconPathConverter : IValueConverter
    {
        public static ListElementInfoToIconPathConverter Instance = new ListElementInfoToIconPathConverter();

        #region Public methods

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not ListElementInfo element)
                return "";

            // Attributes are read from the element's runtime type with inherit set to true, so a
            // base class attribute also counts. The match requires the exact type
            // DisplayIconAttribute, so subclasses of it are skipped, and the first match wins.
            var attribute = element.GetType().GetCustomAttributes(true).
                FirstOrDefault(a => a.GetType().Equals(typeof(DisplayIconAttribute))) as DisplayIconAttribute;

            if (attribute == null)
                return "";

            return attribute.Path;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class ListSourceValueWithBracesConverter : IValueConverter
    {
        public static ListSourceValueWithBracesConverter Instance = new ListSourceValueWithBracesConverter();

        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trim removes every leading and trailing brace, not just one pair: "{{a}}" becomes
            // "a". Strings without both an opening and a closing brace pass through unchanged.
            if (value is string query && query.StartsWith("{") && query.EndsWith("}"))
                return query.Trim(new [] { '{', '}' });
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Braces are added only when the text neither starts nor ends with one, so "x" becomes
            // "{x}" while a partly braced "x}" is returned as is. Together with Convert, "{x}"
            // round-trips through "x" back to "{x}".
            if (value is string query && !query.StartsWith("{") && !query.EndsWith("}"))
                return "{" + query + "}";
            return value;
        }

        #endregion
    }

    [ValueConversion(typeof(LiveTileInfoTransitionEffects), typeof(string))]
    public class LiveTileInfoTransitionEffectToDisplayNameConverter : IValueConverter
    {
        #region Private static fields

        public static LiveTileInfoTransitionEffectToDisplayNameConverter Instance = new LiveTileInfoTransitionEffectToDisplayNameConverter();
        /// <summary>
        /// Display items for every transition effect, filled once by the static constructor and
        /// shared by all lookups.
        /// </summary>
        private static readonly Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection _sItems;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once before first use of the type and takes its items from the same items source
        /// class that supplies the property grid's list, so labels here match that list.
        /// </summary>
        static LiveTileInfoTransitionEffectToDisplayNameConverter()
        {
            LiveTileInfoTransitionEffectItemsSource itemContainer = new LiveTileInfoTransitionEffectItemsSource();
            _sItems = itemContainer.GetValues();
        }

        #endregion

        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LiveTileInfoTransitionEffects)
            {
                var effect = (LiveTileInfoTransitionEffects)value;
                var key = effect.ToString();
                // Items are matched by comparing their Value, as a string, with the enum member's
                // name. A linear scan is enough for a short effect list.
                foreach (var item in _sItems)
                {
                    var itemValue = item.Value as string;
                    if (itemValue != null && itemValue == key)
                    {
                        return item.DisplayName;
                    }
                }
            }

            // Returned for a non-enum value or for an effect name that no item carries.
            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ReloadStateToLocalizedStringConverter : IValueConverter
    {
        public static ReloadStateToLocalizedStringConverter Instance = new ReloadStateToLocalizedStringConverter();
        #region Public methods

        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null becomes an empty string, so the final ToString call returns "" instead of
            // throwing.
            if (value == null)
            {
                value = string.Empty;
            }

            if (value is ReloadState)
            {
                var reloadState = (ReloadState)value;
                string resourceKey;
                // Each named state maps to the key "ReloadState_" plus its name, which is then
                // looked up through ResourcesHelper.
                switch (reloadState)
                {
                    case ReloadState.Unknown:
                        resourceKey = "ReloadState_Unknown";
                        break;
                    case ReloadState.Periodic:
                        resourceKey = "ReloadState_Periodic";
                        break;
                    case ReloadState.Startup:
                        resourceKey = "ReloadState_Startup";
                        break;
                    case ReloadState.TriggeredByFlow:
                        resourceKey = "ReloadState_TriggeredByFlow";
                        break;
                    case ReloadState.TriggeredBySource:
                        resourceKey = "ReloadState_TriggeredBySource";
                        break;
                    case ReloadState.Manual:
                        resourceKey = "ReloadState_Manual";
                        break;
                    case ReloadState.PushOnly:
                        resourceKey = "ReloadState_PushOnly";
                        break;
                    case ReloadState.Subscription:
                        resourceKey = "ReloadState_Subscription";
                        break;
                    default:
                        // A state not listed above falls back to its bare enum name as the
                        // resource key.
                        resourceKey = reloadState.ToString();
                        break;

                }
                return ResourcesHelper.GetValue(resourceKey);
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Converts a <see cref="LogLevel"/> object to a <see cref="SolidColorBrush"/>.
    /// </summary>
    [ValueConversion(typeof(LogLevel), typeof(Brush))]
    public class LogLevelToColorBrushConverter : IValueConverter
    {
        public static LogLevelToColorBrushConverter Instance = new LogLevelToColorBrushConverter();

        #region Public methods

        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The value must be a boxed LogLevel, since the direct cast throws on null or any
            // other type.
            LogLevel level = (LogLevel)value;

            string color = "";

            // Each level maps to a fixed hex color string in #RRGGBB form.
            switch (level)
            {
                case LogLevel.Debug:
                    color = "#3C96A6";
                    break;
                case LogLevel.Trace:
                    color = "#54A470";
                    break;
                case LogLevel.Info:
                    color = "#BBB9B9";
                    break;
                case LogLevel.Warn:
                    color = "#FFA500";
                    break;
                case LogLevel.Fatal:
                    color = "#FF6124";
                    break;
                case LogLevel.Error:
                    color = "#CD2009";
                    break;
            }

            // The hex string is parsed by ColorConverter, and a new brush is created on every
            // call.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Converts a screenshot name to the <see cref="Uri"/> of its stored image, or of a default image.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Uri))]
    public class ManageDialogBoxToImageConverter : IValueConverter
    {
        public static ManageDialogBoxToImageConverter Instance = new ManageDialogBoxToImageConverter();

        #region Public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Screenshots live under the roaming application data folder, in a Obdenix subfolder.
            // They are named "<value>.png".
            var data = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // conversion.
            Directory.CreateDirectory(data + "\\Obdenix");

            // The value must be a string (or null) because of the cast. The full path is the
            // application data folder, then \Obdenix\, then the value, then ".png".
            if (File.Exists(data + "\\Obdenix\\" + (string)value + ".png"))
            {
                // An existing screenshot is returned as an absolute file Uri.
                return new Uri(data + "\\Obdenix\\" + (string)value + ".png");
            }

            // Without a stored screenshot, the bundled placeholder image is returned as a relative
            // pack resource Uri inside the designer assembly.
            return new Uri("/Obdenix.Designer;component/Resources/Images/LoadScreenshot.png",
                       UriKind.Relative);
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
