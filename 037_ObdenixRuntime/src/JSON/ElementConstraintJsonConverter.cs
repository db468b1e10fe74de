/*
 * Reads and writes ElementConstraint objects as flat JSON objects with a "Type" string plus
 * members for that type. A string constraint appears as a "Values" array of allowed strings or as
 * a one-element "Regex" array. A number constraint carries Min, Max, TickSize and optional script
 * strings. On write, Type comes from the runtime type of Value, not from the constraint's Type
 * property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Obdenix.Runtime.Json
{
    public class ElementConstraintJsonConverter : JsonConverter<ElementConstraint>
    {
        public override ElementConstraint ReadJson(JsonReader reader, Type objectType, ElementConstraint existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Creates an instance of objectType through its parameterless constructor only to test
            // its type, so a type without one fails here before any JSON is read.
            if (!(Activator.CreateInstance(objectType) is ElementConstraint))
            {
                throw new NotSupportedException($"The element constraint json converter does not support objects of type {objectType}.");
            }

            var jObject = JObject.Load(reader);
            var result = new ElementConstraint();
            // A missing "Type" member yields null, which makes Enum.Parse throw. Names must match
            // ConstraintType members exactly, including case.
            result.Type = (ConstraintType)Enum.Parse(typeof(ConstraintType), jObject.Value<string>("Type"));
            switch (result.Type)
            {
                case ConstraintType.StringConstraint:
                    var stringValues = new ElementConstraintCollection();
                    var jValues = jObject.GetValue("Values");
                    if (jValues is JArray jArray)
                    {
                        // Each array item is cast to JValue, so a nested object or array inside
                        // Values throws InvalidCastException.
                        foreach (JValue jValue in jArray)
                        {
                            stringValues.Add(new StringConstraintValue() { Value = (string)jValue.Value });
                        }
                    }
                    result.Value = stringValues;
                    // The three forms take precedence in this order: a "Regex" array wins over a
                    // string "Values", which wins over a "Values" array. Example:
                    // {"Type":"StringConstraint","Values":["a"],"Regex":["^x$"]} ends with the
                    // regex ^x$.
                    if ((jValues is JValue jValue1) && (jValue1.Type == JTokenType.String))
                    {
                        result.Value = new StringConstraintRegex() { Regex = jValue1.Value?.ToString() ?? string.Empty };
                    }
                    if ((jObject.GetValue("Regex") is JArray jRegex) && (jRegex.Count > 0))
                    {
                        // Only the first Regex entry is used, and a JSON null there becomes an
                        // empty pattern.
                        result.Value = new StringConstraintRegex() { Regex = (string)jRegex[0] ?? string.Empty };
                    }
                    break;
                case ConstraintType.NumberConstraint:
                    var min = jObject.Value<double>("Min");
                    var max = jObject.Value<double>("Max");
                    var tickSize = jObject.Value<double>("TickSize");
                    result.Value = new NumberConstraint(min, max, tickSize, jObject.Value<string>("MinScript"), jObject.Value<string>("MaxScript"), jObject.Value<string>("TickSizeScript"));
                    break;
            }

            // Constraint types other than the two handled above leave Value as the new
            // ElementConstraint set it.
            return result;
        }

        public override void WriteJson(JsonWriter writer, ElementConstraint value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // Members are written before "Type"; ReadJson loads the whole JObject first, so member
            // order does not matter to it.
            if (value.Value is ElementConstraintCollection collection)
            {
                writer.WritePropertyName("Values");
                writer.WriteStartArray();
                foreach (var stringValue in collection)
                {
                    writer.WriteValue(stringValue.Value);
                }
                writer.WriteEndArray();
                writer.WritePropertyName("Type");
                writer.WriteValue("StringConstraint");
            }
            else if (value.Value is NumberConstraint number)
            {
                writer.WritePropertyName("Min");
                writer.WriteValue(number.Min);
                writer.WritePropertyName("Max");
                writer.WriteValue(number.Max);
                writer.WritePropertyName("TickSize");
                writer.WriteValue(number.TickSize);
                // Null or empty scripts are left out; reading such an object then yields null for
                // them.
                WriteScriptIfDefined(writer, "MinScript", number.MinScript);
                WriteScriptIfDefined(writer, "MaxScript", number.MaxScript);
                WriteScriptIfDefined(writer, "TickSizeScript", number.TickSizeScript);
                writer.WritePropertyName("Type");
                writer.WriteValue("NumberConstraint");
            }
            else if (value.Value is StringConstraintValue stringValue)
            {
                // A single StringConstraintValue is written as a one-element Values array, so
                // reading it back produces an ElementConstraintCollection, not a
                // StringConstraintValue.
                writer.WritePropertyName("Values");
                writer.WriteStartArray();
                writer.WriteValue(stringValue.Value);
                writer.WriteEndArray();
                writer.WritePropertyName("Type");
                writer.WriteValue("StringConstraint");
            }
            else if (value.Value is StringConstraintRegex stringRegex)
            {
                writer.WritePropertyName("Regex");
                writer.WriteStartArray();
                writer.WriteValue(stringRegex.Regex);
                writer.WriteEndArray();
                writer.WritePropertyName("Type");
                writer.WriteValue("StringConstraint");
            }
            // A null or unrecognised Value produces an empty object with no Type, and ReadJson
            // throws on that at Enum.Parse.
            writer.WriteEndObject();
        }

        private static void WriteScriptIfDefined(JsonWriter writer, string propertyName, string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                return;
            }
            writer.WritePropertyName(propertyName);
            writer.WriteValue(script);
        }
    }
}
