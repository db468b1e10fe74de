using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Builds the runtime row types that the query list's aggregation groups and sums with Dynamic
    /// LINQ: one property per list column, typed after the column (numbers as double, booleans as
    /// bool, everything else as string).
    /// </summary>
    internal static class DynamicLinqHelper
    {
        public static List<DynamicProperty> CreateDynamicPropertyListForColumns(ListElementColumnInfoCollection columns)
        {
            return columns.Select(c => new DynamicProperty(c.Name, ToPropertyType(c.DataType))).ToList();
        }

        /// <summary>
        /// Creates the class that has the given properties.
        /// </summary>
        public static Type CreateType(this IList<DynamicProperty> properties)
        {
            return DynamicClassFactory.CreateType(properties);
        }

        /// <summary>
        /// Creates an instance of <paramref name="type"/> from a row: each property takes the value
        /// of the row's element of the same name; properties the row lacks keep their default.
        /// </summary>
        public static object CreateInstanceWithValues(Type type, DataElementInfoCollection values)
        {
            var instance = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var element = values?[property.Name];
                if (element?.Value != null)
                {
                    property.SetValue(instance, Convert.ChangeType(element.Value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            return instance;
        }

        /// <summary>
        /// Creates an instance of the generic type definition <paramref name="genericType"/> closed
        /// over <paramref name="typeArguments"/>, e.g. a List&lt;T&gt; for a row type made at run time.
        /// </summary>
        public static T CreateGenericInstance<T>(this Type genericType, Type[] typeArguments)
        {
            return (T)Activator.CreateInstance(genericType.MakeGenericType(typeArguments));
        }

        private static Type ToPropertyType(DataElementInfoTypes dataType)
        {
            switch (dataType)
            {
                case DataElementInfoTypes.Number:
                    return typeof(double);
                case DataElementInfoTypes.Boolean:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }
    }
}
