using Obdenix.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Represents a data source for date and time based on the specified columns and input format.
    /// </summary>
    /// <exclude />
    public class DateTimeSource : IEnumerable
    {
        private IList _list;
        private string _dateColumn;
        private string _dateInputFormat;
        private string _valueColumn;
        private string _dateTimeColumn;

        private PropertyInfo _dateColumnPI;
        private PropertyInfo _valueColumnPI;


        internal ChartSeriesBase ChartSeries { get; set; }

        /// <summary>
        /// Represents a data source for date and time based on the specified columns and input format.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dateColumn"></param>
        /// <param name="dateInputFormat"></param>
        /// <param name="valueColumn"></param>
        /// <param name="dateTimeColumn"></param>
        public DateTimeSource(IList list, string dateColumn, string dateInputFormat, string valueColumn, string dateTimeColumn)
        {
            _list = list;
            _dateColumn = dateColumn;
            _dateInputFormat = dateInputFormat;
            _valueColumn = valueColumn;
            _dateTimeColumn = dateTimeColumn;

            // Only an ObjectElementCollection raises Changed; any other list is read once and the
            // chart is not told of later edits.
            if (_list is ObjectElementCollection items)
                items.Changed += OnCollectionChanged;
        }

        private void OnCollectionChanged(object? sender, EventArgs e)
        {
            try
            {
                // OnBindingPathChanged is a non-public member of the chart series, reached by
                // reflection so the series re-enumerates this source; if the method is not found,
                // the null-conditional call skips it silently.
                if (sender is IList && ChartSeries != null)
                    ChartSeries.GetType()
                        .GetMethod("OnBindingPathChanged", BindingFlags.Instance | BindingFlags.NonPublic)?
                        .Invoke(ChartSeries, new object[] { null });
            }
            catch
            {
                // A failed refresh is logged and swallowed so a collection edit never throws into
                // the code that raised Changed.
                Log.Error("Chart series data refresh on collection change failed (DateTimeSource).");
            }
        }

        /// <summary>
        /// Represents an enumerator for iterating through a collection of DateTimeSourceItem objects.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            try
            {
                // Keying by date keeps points in ascending date order whatever the order of the
                // list.
                SortedList<DateTime, object> items = new SortedList<DateTime, object>();

                // Read once per enumeration, so every fallback date in one pass counts from the
                // same instant.
                DateTime dateTimeFallback = DateTime.Now;

                // The loop index, not a count of records kept, drives the fallback offset: a
                // fallback record at index 3 lands three days after now, even if earlier items
                // were skipped.
                for (int i = 0; i < _list.Count; i++)
                {
                    if (_list[i] is ObjectElement chartValue)
                    {
                        DataElement dateValue = chartValue.Properties[_dateColumn];
                        DataElement valueValue = chartValue.Properties[_valueColumn];


                        string? dateColumnInput = null;
                        double valueColumnInput = 0;

                        // Dates held as numbers are turned into text too, so they must still match
                        // the input format.
                        if (dateValue is StringElement stringDate)
                            dateColumnInput = stringDate.Value?.ToString() ?? string.Empty;
                        else if (dateValue is NumberElement numberDate)
                            dateColumnInput = numberDate.Value?.ToString() ?? string.Empty;

                        // A missing or non-numeric value column charts as zero.
                        if (valueValue is NumberElement valueValueNumberElement)
                            valueColumnInput = (double)(valueValueNumberElement.Value ?? 0.0);

                        var item = new DateTimeSourceItem();

                        // Parsing uses the invariant culture, so the format must match the stored
                        // text exactly and does not follow the user's locale.
                        if (!dateColumnInput.IsNullOrWhiteSpace()
                            && DateTime.TryParseExact(dateColumnInput, _dateInputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateValueParsed))
                        {
                        }
                        else
                        {
                            // Unparsable or empty dates get today plus the record's index in days,
                            // so every record still yields a point.
                            dateValueParsed = dateTimeFallback.AddDays(i);
                        }

                        item.AddProperty(_dateTimeColumn, dateValueParsed);
                        item.AddProperty(_valueColumn, valueColumnInput);

                        // A later record with the same date replaces the earlier one; only the
                        // last one for each date is charted.
                        if (items.ContainsKey(dateValueParsed))
                        {
                            items[dateValueParsed] = item;
                            
                            Log.Warning($"A data point for the chart at the point {dateValueParsed} already existed.");
                        }
                        else
                        {
                            items.Add(dateValueParsed, item);
                        }
                    }
                }

                return items.Values.GetEnumerator();
            }
            catch (IndexOutOfRangeException)
            {
                // The original exception is dropped; callers only see that enumeration failed.
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Represents a value converter that converts an IList to a DateTimeSource object.
    /// </summary>
    [ValueConversion(typeof(IList), typeof(IList))]
    public class DateTimeSourceConverter : IValueConverter
    {
        /// <summary>
        /// Converts the provided IList to a DateTimeSource object based on the specified parameter.
        /// </summary>
        /// <param name="value">The IList to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The conversion parameter used to specify the columns and date format.</param>
        /// <param name="culture">The culture information for the conversion.</param>
        /// <returns>A DateTimeSource object based on the provided IList, or null if conversion fails.</returns>
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsList = value as IList;
            
            if (valueAsList != null)
            {
                var parameterAsString = parameter as string;
                
                if (parameterAsString != null)
                {
                    // Empty segments are removed before counting, so an empty field shifts the
                    // others and the parameter no longer has four parts.
                    var parameterSplit = parameterAsString.Split('|', StringSplitOptions.RemoveEmptyEntries);

                    // Expected form is "dateColumn|dateInputFormat|valueColumn|dateTimeColumn";
                    // any other count yields null.
                    if (parameterSplit.Length == 4)
                    {
                        var dateColumn = parameterSplit[0].Trim();
                        var dateInputFormat = parameterSplit[1].Trim();
                        var valueColumn = parameterSplit[2].Trim();
                        var dateTimeColumn = parameterSplit[3].Trim();

                        return new DateTimeSource(valueAsList, dateColumn, dateInputFormat, valueColumn, dateTimeColumn);
                    }
                }
            }

            // A null result leaves the chart with no items source.
            return null;
        }

        /// <summary>
        /// Converts the object back to a specified target type.
        /// <param name="value">The value to convert back.</param>
        /// <param name="targetType">The target type to convert the value back to.</param>
        /// <param name="parameter">The conversion parameter.</param>
        /// <param name="culture">The culture information.</param>
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A shared instance of the DateTimeSourceConverter class.
        /// </summary>

        public static DateTimeSourceConverter Instance = new DateTimeSourceConverter();
    }

    /// <summary>
    /// Represents a property descriptor for a DateTimeSourceItem.
    /// </summary>
    /// <exclude />
    public class DateTimeSourceItemPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Gets the type of the component this property is bound to.
        /// </summary>
        public override Type ComponentType { get; }
        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public override Type PropertyType { get; }
        /// <summary>
        /// Gets a value indicating whether the property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                // Each descriptor holds one fixed value, so nothing can be written through it.
                return true;
            }
        }
        /// <summary>
        /// Gets the type converter for this property.
        /// </summary>
        public override TypeConverter Converter 
        { 
            get
            {
                return base.Converter;
            } 
        }

        private object Value { get; set; }

        /// <summary>
        /// Represents a property descriptor for a DateTimeSourceItem object.
        /// </summary>
        public DateTimeSourceItemPropertyDescriptor(Type componentType, string name, object value) : base(name, null)
        {
            ComponentType = componentType;
            // Throws if value is null; the property type is taken from the stored value.
            PropertyType = value.GetType();
            Value = value;
        }

        /// <summary>
        /// Gets the value of the property for the specified component.
        /// </summary>
        /// <param name="component">The component that the property value is being retrieved from.</param>
        /// <returns>The value of the property for the specified component.</returns>
        public override object? GetValue(object? component)
        {
            // Every non-null component gets the same stored value; the component itself is not
            // read.
            if (component != null)
                return Value;
            else
                return null;
        }

        /// <summary>Sets the value of the property for the specified component.</summary>
        /// <param name="component">The component to set the property value for.</param>
        /// <param name="value">The value to set the property to.</param>
        public override void SetValue(object? component, object? value)
        {
        }

        /// <summary>
        /// Determines whether the value of the property can be reset for the specified component.
        /// </summary>
        /// <param name="component">The component for which the property value reset capability is checked.</param>
        /// <returns>true if the property value can be reset for the specified component; otherwise, false.</returns>
        public override bool CanResetValue(object? component)
        {
            return false;
        }

        /// <summary>
        /// Resets the value of the property for the specified component.
        /// </summary>
        /// <param name="component">The component to reset the property for.</param>
        public override void ResetValue(object? component)
        {
        }

        /// <summary>
        /// Determines whether the specified value should be serialized for the given component.
        /// </summary>
        /// <param name="component">The component for which the serialization decision is being made.</param>
        /// <returns>true if the value should be serialized; otherwise, false.</returns>
        public override bool ShouldSerializeValue(object? component)
        {
            return false;
        }
    }
}
