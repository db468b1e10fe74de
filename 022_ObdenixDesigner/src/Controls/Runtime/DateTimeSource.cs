using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

using Obdenix.Designer.DataModels;
using Obdenix.Common.Logging;

namespace Obdenix.Designer.Controls.Runtime
{
    /// <summary>
    /// Represents an list of <see cref="DateTime"/> and their values.
    /// </summary>
    public class DateTimeSource : IEnumerable
    {
        private readonly IList _list;
        private readonly string _dateColumn, _dateInputFormat, _valueColumn, _dateTimeColumn;

        private PropertyInfo? _dateColumnPI, _valueColumnPI;

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeSource"/> class with the specified parameters.
        /// </summary>
        /// <param name="list">The base list which provide the values.</param>
        public DateTimeSource(IList list, string dateColumn, string dateInputFormat, string valueColumn, string dateTimeColumn)
        {
            _list = list;
            _dateColumn = dateColumn;
            _dateInputFormat = dateInputFormat;
            _valueColumn = valueColumn;
            _dateTimeColumn = dateTimeColumn;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through the collection.</returns>
        public IEnumerator GetEnumerator()
        {
            // Every enumeration rebuilds the sorted list from the source list, so later changes to
            // the source show up on the next pass.
            try
            {
                // Keyed by date, so the points come out in ascending date order whatever order the
                // source list has.
                SortedList<DateTime, object?> list = new SortedList<DateTime, object?>();

                // Now is read once, so every fallback date in one pass uses the same base time.
                var now = DateTime.Now;
                for (int i = 0; i < _list.Count; i++)
                {
                    // Items that are not ObjectElementInfo are skipped without producing a point.
                    if (_list[i] is ObjectElementInfo oei)
                    {
                        var dateEl = oei.Properties[_dateColumn];
                        var valueEl = oei.Properties[_valueColumn];

                        // A date element of any other type leaves dateValue null, and the fallback
                        // date is used.
                        string? dateValue = null;
                        // A value element that is not a number type gives the point a value of 0.
                        double value = 0;

                        if (dateEl is ObdenixStringElementInfo pSEI)
                        {
                            dateValue = pSEI.ValueOfType ?? string.Empty;
                        }
                        else if (dateEl is StringElementInfo sEI)
                        {
                            dateValue = sEI.ValueOfType ?? string.Empty;
                        }
                        else if (dateEl is NumberElementInfo nEI)
                        {
                            // Numeric dates are turned into strings with the current culture and
                            // then parsed with the given format, so they only match if that format
                            // fits the text.
                            dateValue = nEI.ValueOfType.ToString();
                        }
                        else if (dateEl is ObdenixNumberElementInfo pNEI)
                        {
                            dateValue = pNEI.ValueOfType.ToString();
                        }

                        if (valueEl is NumberElementInfo neInfo)
                        {
                            value = neInfo.ValueOfType;
                        }
                        else if (valueEl is ObdenixNumberElementInfo pNeInfo)
                        {
                            value = pNeInfo.ValueOfType;
                        }

                        var item = new DateTimeSourceItem();

                        DateTime time;
                        // Parsing uses the invariant culture and the exact format. For example,
                        // with format "yyyy-MM-dd", the text "2024-03-05" parses, but "05.03.2024"
                        // falls back.
                        if (dateValue.IsNullOrWhiteSpace() == true || DateTime.TryParseExact(dateValue, _dateInputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) == false)
                        {
                            // A date that is missing or cannot be parsed becomes now plus the
                            // item's index in days. For example, index 3 gives now + 3 days, which
                            // keeps these points in source order.
                            time = now.AddDays(i);
                        }

                        item.AddProperty(_dateTimeColumn, time);
                        item.AddProperty(_valueColumn, value);

                        // On a duplicate date the later item replaces the earlier one and a
                        // warning is logged, so only one point per date remains.
                        if (list.ContainsKey(time))
                        {
                            list[time] = item;
                            Log.Warning($"A data point for the chart at the point {time} already existed.");
                        }
                        else
                        {
                            list.Add(time, item);
                        }
                    }
                }

                // The enumerator is over the items sorted by date, not over the source list.
                return list.Values.GetEnumerator();
            }
            catch (IndexOutOfRangeException)
            {
                // An index error while reading the list is turned into InvalidOperationException,
                // and the original exception is not kept.
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Represents a converter which creates a <see cref="DateTimeSource"/> from a given <see cref="IList"/>.
    /// </summary>
    [ValueConversion(typeof(IList), typeof(IList))]
    public class DateTimeSourceConverter : IValueConverter
    {
        /// <summary>
        /// Gets an instance of the <see cref="DateTimeSourceConverter"/>.
        /// </summary>
        public static DateTimeSourceConverter Instance = new DateTimeSourceConverter();

        /// <summary>
        /// Converts the given value.
        /// </summary>
        /// <param name="value">An enumerable collection.</param>
        /// <param name="targetType">Unused parameter.</param>
        /// <param name="parameter">A binding parameter for a <see cref="DateTimeSource"/>.</param>
        /// <param name="culture">The current <see cref="CultureInfo"/>.</param>
        /// <returns>Returns a <see cref="DateTimeSource"/> or <c>null</c> if it was not possible to convert the value.</returns>
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string of four parts separated by '|': the date column, the
            // date input format, the value column and the date-time column. Example:
            // "Date|yyyy-MM-dd|Amount|Time".
            if (value is IList list && parameter is string parameters)
            {
                // Empty parts are dropped, so "a||b|c|d" still counts as four parts.
                var parts = parameters.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                // Any other number of parts, or a value that is not an IList, gives null.
                if (parts.Length == 4)
                {
                    var column1 = parts[0].Trim();
                    var column2 = parts[1].Trim();
                    var column3 = parts[2].Trim();
                    var column4 = parts[3].Trim();

                    return new DateTimeSource(list, column1, column2, column3, column4);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Represents a custom type descriptor to describe each item.
    /// </summary>
    public class DateTimeSourceItem : ICustomTypeDescriptor
    {
        private readonly Dictionary<string, object?> _properties = new();

        /// <summary>
        /// Adds a property/value pair.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public void AddProperty(string name, object value)
        {
            // Adding a name that already exists overwrites its value, so each name appears only
            // once.
            if (_properties.ContainsKey(name))
            {
                _properties[name] = value;
            }
            else
            {
                _properties.Add(name, value);
            }
        }

        public AttributeCollection? GetAttributes() => null;
        public string? GetClassName() => null;
        public string? GetComponentName() => null;
        public TypeConverter GetConverter() => new TypeConverter();
        public EventDescriptor? GetDefaultEvent() => null;
        public PropertyDescriptor? GetDefaultProperty() => null;
        public object? GetEditor(Type editorBaseType) => null;
        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
        public object? GetPropertyOwner(PropertyDescriptor pd) => null;
        public PropertyDescriptorCollection GetProperties() => GetProperties(Array.Empty<Attribute>());
        public PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
        {
            // A request filtered by any attribute gets an empty collection, since no property here
            // carries attributes.
            if (attributes != null && attributes.Length > 0)
            {
                return PropertyDescriptorCollection.Empty;
            }

            var props = new List<DateTimeSourceItemPropertyDescriptor>(_properties.Count);

            // The item's own type is used as the component type of every descriptor.
            var type = GetType();
            foreach (var pair in _properties)
            {
                props.Add(new DateTimeSourceItemPropertyDescriptor(type, pair.Key, pair.Value));
            }

            return new PropertyDescriptorCollection(props.ToArray());
        }
    }

    /// <summary>
    /// Represents a customized implementation of the <see cref="PropertyDescriptor"/> class.
    /// </summary>
    public class DateTimeSourceItemPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Gets the <see cref="Type"/> of the <see cref="ComponentType"/>.
        /// </summary>
        public override Type ComponentType { get; }

        /// <summary>
        /// Gets the <see cref="Type"/> of the <see cref="PropertyType"/>.
        /// </summary>
        public override Type PropertyType { get; }

        /// <summary>
        /// The descriptor is read-only and SetValue ignores writes, so bound targets cannot change
        /// the items.
        /// </summary>
        public override bool IsReadOnly => true;

        /// <summary>
        /// Gets the <see cref="TypeConverter"/> based on the base <see cref="TypeConverter"/>.
        /// </summary>
        public override TypeConverter? Converter => base.Converter;

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        private object? Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeSourceItemPropertyDescriptor"/> class with the specified parameters.
        /// </summary>
        /// <param name="componentType">The <see cref="Type"/> of the component.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public DateTimeSourceItemPropertyDescriptor(Type componentType, string name, object? value)
            : base(name, null)
        {
            ComponentType = componentType;
            // The property type comes from the runtime type of the value, so a null value throws
            // here.
            PropertyType = value.GetType();
            Value = value;
        }

        /// <summary>
        /// Returns the value of the property.
        /// </summary>
        /// <param name="component">The component to get the property value for.</param>
        /// <returns>The property value.</returns>
        public override object? GetValue(object? component)
        {
            // A null component gives null; any other component gets the stored value, whatever it
            // is.
            return component == null ? null : Value;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="component">No effect.</param>
        /// <param name="value">No effect.</param>
        public override void SetValue(object? component, object? value)
        {
        }

        /// <summary>
        /// Returns <c>false</c>.
        /// </summary>
        /// <param name="component">No effect.</param>
        /// <returns><c>false</c></returns>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="component">No effect.</param>
        public override void ResetValue(object component)
        { 
        }

        /// <summary>
        /// Returns <c>false</c>.
        /// </summary>
        /// <param name="component">No effect.</param>
        /// <returns><c>false</c></returns>
        public override bool ShouldSerializeValue(object? component)
        {
            return false;
        }
    }
}
