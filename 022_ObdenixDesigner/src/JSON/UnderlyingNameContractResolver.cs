/*
 * A contract resolver for InfoObject models that serializes members marked with JsonProperty under
 * their own member name rather than the name given in the attribute. It also writes enums from the
 * InfoObject namespace of this assembly as strings. Those enum types are collected once in the
 * constructor by reflection, and ResolveContractConverter checks against that list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Obdenix.Designer.DataModels;
using System;
using System.Linq;
using System.Reflection;

namespace Obdenix.Designer.Json;

public class UnderlyingNameContractResolver : DefaultContractResolver
{
    private readonly Type[] _enumTypes;

    public UnderlyingNameContractResolver()
    {
        try
        {
            var infoObjNamespace = typeof(InfoObject).Namespace;
            // Only enum types whose namespace equals that of InfoObject are kept.
            _enumTypes = Assembly.GetExecutingAssembly()?
                .GetTypes()?
                .Where(t => t != null && t.IsEnum && t.Namespace == infoObjNamespace)?
                .ToArray();
        }
        catch (ReflectionTypeLoadException rfle)
        {
            // get those types that could be loaded
            if (rfle.Types != null)
            {
                // When some types fail to load, the ones that did load are still scanned. Any
                // other exception leaves the field null until the fallback below.
                var infoObjNamespace = typeof(InfoObject).Namespace;
                _enumTypes = rfle.Types
                    .Where(t => t != null && t.IsEnum && t.Namespace == infoObjNamespace)?
                    .ToArray();
            }
        }
        catch (Exception)
        {
        }

        // Guarantees a non-null array for the Contains check in ResolveContractConverter. An empty
        // array means no enum gets the string converter.
        _enumTypes ??= Array.Empty<Type>();
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        if (member.GetCustomAttributes(typeof(JsonPropertyAttribute), true).Any())
        {
            if (property.PropertyName != null)
            {
                // For example, a Color property marked [JsonProperty("col")] is written and read
                // as "Color".
                property.PropertyName = property.UnderlyingName;
            }
        }
        return property;
    }

    protected override JsonConverter ResolveContractConverter(Type objectType)
    {
        var converter = base.ResolveContractConverter(objectType);

        if (objectType != null && _enumTypes.Contains(objectType) && objectType.IsEnum && objectType.Namespace == typeof(InfoObject).Namespace)
        {
            // This replaces whatever converter the base resolved for the type, including one
            // declared by an attribute on the enum.
            return new StringEnumConverter();
        }

        return converter;
    }
}
