/*
 * Customizes Json.NET contracts in two ways: members marked with JsonProperty are read and written
 * under their C# member name, and enums declared in DataElement's namespace are converted as
 * strings. The enum list is collected once in the constructor by scanning the executing assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Obdenix.Runtime.JSON
{
    /// <summary>
    /// Damit die Json-Eigenschaften ungeändert bleiben, sollen die Namen
    /// der Eigenschaften müssen dieselben wie im json sein.
    /// </summary>
    public class UnderlyingNameContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Enums from the executing assembly in DataElement's namespace; never null after
        /// construction, and empty if the scan fails.
        /// </summary>
        private readonly Type[] _enumTypes;

        public UnderlyingNameContractResolver() : base()
        {
            try
            {
                var @namespace = typeof(DataElement).Namespace;
                
                _enumTypes = Assembly.GetExecutingAssembly()?.GetTypes()?.Where(t => t != null && t.IsEnum && t.Namespace == @namespace)?.ToArray();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, the ones that did load are still scanned; entries
                // in ex.Types can be null, hence the filter.
                if (ex.Types != null)
                {
                    var @namespace = typeof(DataElement).Namespace;
                    _enumTypes = ex.Types.Where(t => t != null && t.IsEnum && t.Namespace == @namespace)?.ToArray();
                }
            }
            catch (Exception)
            {
            }

            if (_enumTypes == null)
            {
                _enumTypes = Array.Empty<Type>();
            }
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // A name given in the attribute is dropped: [JsonProperty("foo")] on a property Bar
            // still maps to "Bar".
            if (member.GetCustomAttributes(typeof(JsonPropertyAttribute), true).Any()) // Only if there was JsonProperty
            {
                if (prop.PropertyName != null)
                {
                    prop.PropertyName = prop.UnderlyingName;
                }
            }

            return prop;
        }

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            var baseResult = base.ResolveContractConverter(objectType);
            
            // Only the listed enums get a StringEnumConverter, so their values appear as names
            // instead of numbers; every other type keeps the base resolver's converter.
            if (objectType is not null && _enumTypes.Contains(objectType) && objectType.IsEnum && objectType.Namespace == typeof(DataElement).Namespace)
            {
                return new StringEnumConverter();
            }

            return baseResult;
        }
    }
}
