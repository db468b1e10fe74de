using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obdenix.Designer.Json;

/// <summary>
/// Converts objects of a type "InfoObject" to and from JSON.
/// </summary>
/// <remarks>
/// <para>The JSON representation of an object contains a property that determines the concrete type of the object to be created.</para>
/// <para>Derived classes provide the property name via <see cref="PropertyName"/>.</para>
/// </remarks>
/// <typeparam name="T">The inherited <see cref="InfoObject"/> type that should be (de)serialized.</typeparam>
internal abstract class InfoObjectJsonConverter<T> : JsonConverter where T : InfoObject
{
    /// <summary>
    /// When this argument is present, failures produce detailed path and name diagnostics instead
    /// of user-facing messages.
    /// </summary>
    private const string CompilePackageFlag = "--compile-package";

    /// <summary>
    /// Holds one closed generic ToObject per type name, so reflection runs once per concrete type
    /// per converter instance.
    /// </summary>
    private readonly Dictionary<string, MethodInfo> _methodCache = new();

    /// <summary>
    /// Read only; writing falls back to the default serializer, so the type name property must be a
    /// real member of the model.
    /// </summary>
    public override bool CanWrite => false;

    /// <summary>
    /// Gets the name of the property that determines the concrete type of the object to be created.
    /// </summary>
    /// <remarks>
    /// <para>Derived classes provide the property name via this property.</para>
    /// </remarks>
    protected abstract string PropertyName { get; }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(T);
    }

    /// <summary>
    /// Loads the object, resolves "&lt;namespace of T&gt;.&lt;type name value&gt;" and deserializes
    /// into that concrete type. For example "Label" under ControlInfo becomes
    /// "Obdenix.Designer.DataModels.Label".
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var typeName = string.Empty;
        var propertyValue = string.Empty;
        var objectPath = string.Empty;
        // Captured before loading, because the reader path is the only location left if the load
        // itself fails.
        var readerPath = reader.Path;
        JObject jObject = null;

        try
        {
            jObject = JObject.Load(reader);
            objectPath = jObject.Path;
            var property = jObject[PropertyName];
            propertyValue = property?.Value<string>();
            // A missing property still gives a name ending in a dot, so the empty-name branch in
            // the catch is reached only when the failure happens earlier.
            typeName = $"{typeof(T).Namespace}.{property?.Value<string>()}";

            MethodInfo baseMethod;
            if (_methodCache.ContainsKey(typeName))
            {
                baseMethod = _methodCache[typeName];
            }
            else
            {
                baseMethod = typeof(JObject).GetMethod("ToObject",
                    new[] { typeof(JsonSerializer) });
                var concreteType = Type.GetType(typeName);
                // Rejects a resolvable type that does not derive from T, so the JSON cannot make
                // the loader build an unrelated class.
                if (concreteType != null && !typeof(T).IsAssignableFrom(concreteType))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not a '{typeof(T).Name}'.");
                }
                // We are registering the generic method with the concrete type we deserialized
                baseMethod = baseMethod.MakeGenericMethod(concreteType);
                // An unresolved type reaches MakeGenericMethod with null and throws before this
                // line, so failed names are never cached.
                _methodCache.Add(typeName, baseMethod);
            }

            // The current object's name becomes the parent context while its children deserialize,
            // which lets nested errors report the enclosing object.
            var previousParentName = InfoObjectJsonConverterContext.CurrentParentName;
            string currentObjectName = jObject["Name"]?.Value<string>() ?? jObject["n"]?.Value<string>();
            if (!string.IsNullOrEmpty(currentObjectName))
            {
                InfoObjectJsonConverterContext.CurrentParentName = currentObjectName;
            }
            try
            {
                return baseMethod.Invoke(jObject, new object[] { serializer });
            }
            finally
            {
                // Restored in finally so that a failed child does not leave a stale name for its
                // siblings.
                InfoObjectJsonConverterContext.CurrentParentName = previousParentName;
            }
        }
        catch (Exception ex)
        {
            // Compile mode reports which object failed, where it sits, and the whole chain of
            // inner exceptions.
            if (IsCompilePackageMode())
            {
                // Falls back to the enclosing object's name when this object has none or could not
                // be loaded.
                var contextName = jObject?["Name"]?.Value<string>()
                    ?? jObject?["n"]?.Value<string>()
                    ?? InfoObjectJsonConverterContext.CurrentParentName;
                var contextNameSuffix = !string.IsNullOrEmpty(contextName)
                    ? $" (Name: '{contextName}')"
                    : string.Empty;

                var pathToReport = !string.IsNullOrEmpty(objectPath) ? objectPath : readerPath;

                var jsonExceptionMessage = string.IsNullOrEmpty(propertyValue)
                    ? $"Could not deserialize '{typeof(T).Name}'{contextNameSuffix}. Missing or invalid '{PropertyName}' at JSON path '{pathToReport}'."
                    : $"Could not deserialize '{typeof(T).Name}'{contextNameSuffix}. Failed to resolve '{PropertyName}' value '{propertyValue}' at JSON path '{pathToReport}'.";

                var innerException = ex;
                while (innerException != null)
                {
                    jsonExceptionMessage += $"\n  -> {innerException.GetType().Name}: {innerException.Message}";
                    innerException = innerException.InnerException;
                }

                throw new JsonException(jsonExceptionMessage, ex);
            }
                
            // Outside compile mode, failures are reduced to a short message that names only the
            // type.
            if (string.IsNullOrEmpty(typeName))
            {
                throw new JsonException(ResourcesHelper.GetValue("InfoObjectJsonConverter_TheValueOf_0_IsUnknown", PropertyName), ex);
            }

            // Strips the namespace and the "ElementInfo" suffix to get a readable name, for
            // example "Obdenix.Designer.DataModels.ChartElementInfo" becomes "Chart".
            var type = typeName.Replace("Obdenix.Designer.DataModels.", string.Empty).Replace("ElementInfo", string.Empty);

            throw new DataElementNotSupportedException(ResourcesHelper.GetValue("InfoObjectJsonConverter_0_IsNotAValidDataElementTryRemoving", type));
        }
    }

    /// <summary>
    /// Checked on every failure rather than cached; the comparison ignores case.
    /// </summary>
    private static bool IsCompilePackageMode()
    {
        var commandLineArgs = Environment.GetCommandLineArgs();

        return commandLineArgs?.Any(a => string.Equals(a, CompilePackageFlag, StringComparison.OrdinalIgnoreCase)) == true;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
