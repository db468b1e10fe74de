/*
 * Deserializes a polymorphic object whose concrete type is named by a string property in its own
 * JSON. Subclasses only supply that property's name; writing is left to Json.NET's default
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime.JSON
{
    public abstract class ObdenixJsonConverter<T> : JsonConverter
    {
        /// <summary>
        /// Per-instance cache from computed type name to the closed
        /// JObject.ToObject&lt;T&gt;(JsonSerializer) method, so the reflection lookup runs once per
        /// type name.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _methodCache = new Dictionary<string, MethodInfo>();

        protected abstract string PropertyName { get; }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            try
            {
                JObject jo = JObject.Load(reader);

                // The type name joins the target type's namespace with the property's value and
                // removes every "Info", so the concrete type must sit in that namespace and be
                // found by Type.GetType.
                string typeName = "{0}.{1}".ReplaceWith(objectType.Namespace, jo[PropertyName].Value<string>()).Replace("Info", "");

                MethodInfo methodInfo;

                if (_methodCache.ContainsKey(typeName))
                {
                    methodInfo = _methodCache[typeName];
                }
                else
                {
                    MethodInfo method = typeof(JObject).GetMethod("ToObject", new[] {typeof(JsonSerializer)});
                    Type type = Type.GetType(typeName);
                    methodInfo = method.MakeGenericMethod(type);
                    _methodCache.Add(typeName, methodInfo);
                }

                // CanConvert matches only T itself, so deserializing the concrete subtype with the
                // same serializer does not re-enter this converter.
                return methodInfo.Invoke(jo, new object[] {serializer});
            }
            catch (Exception e)
            {
                // Any failure, such as a missing property or an unresolvable type, surfaces as one
                // JsonException naming the property.
                throw new JsonException("The value of {0} is unknown.".ReplaceWith(PropertyName), e);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
