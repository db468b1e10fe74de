/*
 * Models the function name, tag and typed values that are exchanged when a custom list function
 * runs. Each value is wrapped in a CustomListExecuteFunctionValue, which records the .NET type
 * name. Scalars are stored as text in StringValue, while elements and element collections go in
 * their own fields. The AddValue overloads forward to the matching From factory, so callers pass
 * raw values and the wrapping happens here.
 */
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListExecuteContext
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("fn")]
        public string FunctionName { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("t")]
        public string Tag { get; set; }

        [DataMember(Order = 2)]
        [JsonPropertyName("v")]
        public CustomListExecuteFunctionValueCollection Values { get; set; }

        /// <summary>
        /// Values starts empty so that AddValue can append at once.
        /// </summary>
        public CustomListExecuteContext() 
        {
            Values = new CustomListExecuteFunctionValueCollection();
        }

        public void AddValue(string value) => Values.Add(CustomListExecuteFunctionValue.From(value));
        public void AddValue(double value) => Values.Add(CustomListExecuteFunctionValue.From(value));
        public void AddValue(bool value) => Values.Add(CustomListExecuteFunctionValue.From(value));
        /// <summary>
        /// Overloads bind at compile time, so an int argument picks the double overload; only
        /// values typed as object reach the runtime dispatch in From(object).
        /// </summary>
        public void AddValue(object value) => Values.Add(CustomListExecuteFunctionValue.From(value));
        public void AddValue(CustomListObjectElement value) => Values.Add(CustomListExecuteFunctionValue.From(value));
        public void AddValue(CustomListObjectElementCollection value) => Values.Add(CustomListExecuteFunctionValue.From(value));
    }

    [DataContract]
    public class CustomListExecuteFunctionValue
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("tn")]
        public string TypeName { get; set; }
        [DataMember(Order = 1)]
        [JsonPropertyName("sv")]
        public string StringValue { get; set; }
        [DataMember(Order = 2)]
        [JsonPropertyName("ov")]
        public CustomListObjectElement ObjectValue { get; set; }
        [DataMember(Order = 3)]
        [JsonPropertyName("cv")]
        public CustomListObjectElementCollection CollectionValue { get; set; }

        public static CustomListExecuteFunctionValue From(string value)
        {
            return new CustomListExecuteFunctionValue() { TypeName = typeof(string).Name, StringValue = value };
        }

        public static CustomListExecuteFunctionValue From(double value)
        {
            // Invariant culture keeps the decimal point fixed, so 1.5 becomes "1.5" with TypeName
            // "Double" whatever the current culture is.
            return new CustomListExecuteFunctionValue() { TypeName = typeof(double).Name, StringValue = value.ToString(CultureInfo.InvariantCulture) };
        }

        public static CustomListExecuteFunctionValue From(bool value)
        {
            // Stored as "True" or "False" with TypeName "Boolean".
            return new CustomListExecuteFunctionValue() { TypeName = typeof(bool).Name, StringValue = value.ToString() };
        }

        public static CustomListExecuteFunctionValue From(CustomListObjectElement value)
        {
            return new CustomListExecuteFunctionValue() { TypeName = typeof(CustomListObjectElement).Name, ObjectValue = value };
        }

        public static CustomListExecuteFunctionValue From(CustomListObjectElementCollection value)
        {
            return new CustomListExecuteFunctionValue() { TypeName = typeof(CustomListObjectElementCollection).Name, CollectionValue = value };
        }

        /// <summary>
        /// Dispatches on the runtime type. Null becomes a String value with a null StringValue, and
        /// any other unmatched type falls back to ToString tagged as String, so a boxed 42 arrives
        /// as TypeName "String" with StringValue "42".
        /// </summary>
        public static CustomListExecuteFunctionValue From(object value)
        {
            if (value == null || value is string) return From(value as string);
            if (value is double d) return From(d);
            if (value is bool b) return From(b);
            if (value is CustomListObjectElement c) return From(c);
            if (value is CustomListObjectElementCollection ec) return From(ec);

            return From(value.ToString());
        }
    }

    public class CustomListExecuteFunctionValueCollection : ItemCollection<CustomListExecuteFunctionValue> { }
}
