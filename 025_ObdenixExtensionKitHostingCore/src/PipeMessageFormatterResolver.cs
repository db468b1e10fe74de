/*
 * Resolves MessagePack formatters from a fixed map of custom formatters and falls back to the
 * standard resolver for any other type. The static Options chain this resolver before the dynamic
 * object and contractless resolvers. Lookups are memoized twice: a per-type static cache field is
 * filled once from the helper, and the helper's locked dictionary keeps every answer it computes.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Reflection;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;

public class PipeMessageFormatterResolver : IFormatterResolver
{
    /// <summary>
    /// Static field initializers run before the static constructor body, so Instance is already set
    /// when the constructor uses it.
    /// </summary>
    public static readonly IFormatterResolver Instance = new PipeMessageFormatterResolver();

    public static readonly MessagePackSerializerOptions Options;

    static PipeMessageFormatterResolver()
    {
        // Composite resolver, GetFormatter<T> will return the first resolved value
        var final = CompositeResolver.Create(Instance, DynamicObjectResolver.Instance, ContractlessStandardResolver.Instance);
        Options = MessagePackSerializerOptions.Standard.WithResolver(final);
    }

    private PipeMessageFormatterResolver()
    {
    }

    public IDictionary<string, object> Context { get; }

    public IMessagePackFormatter<T> GetFormatter<T>()
    {
        // The static generic class gives each T its own field, so only the first call for a type
        // reaches the locked helper.
        return FormatterCache<T>.Formatter;
    }

    private static class FormatterCache<T>
    {
        public static readonly IMessagePackFormatter<T> Formatter;

        static FormatterCache()
        {
            Formatter = (IMessagePackFormatter<T>) FormatterCacheHelper.GetFormatter(typeof(T));
        }
    }

    private static class FormatterCacheHelper
    {
        /// <summary>
        /// The open generic GetFormatter&lt;T&gt; is closed per type at run time, so a type known
        /// only as a Type value can still be resolved.
        /// </summary>
        private static readonly MethodInfo _getFormatterMethod = typeof(IFormatterResolver).GetRuntimeMethod(nameof(IFormatterResolver.GetFormatter), Type.EmptyTypes) ?? throw new Exception("Unable to find the GetFormatter method.");

        /// <summary>
        /// Keys are exact types: a subclass not listed here does not match its base class's entry
        /// and goes to the standard resolver.
        /// </summary>
        private static readonly Dictionary<Type, object> _formatterMap = new()
        {
            { typeof(PipeMessage), new PipeMessageFormatter() },
            { typeof(CustomListColumnCollection), new ItemCollectionFormatter<CustomListColumn, CustomListColumnCollection>() },

            { typeof(CustomListObjectElement), new CustomListObjectElementFormatter() },
            { typeof(CustomListObjectElementCollection), new CustomListObjectElementCollectionFormatter() },

            { typeof(ErrorCollection), new ItemCollectionFormatter<Message, ErrorCollection>() },
            { typeof(WarningCollection), new ItemCollectionFormatter<Message, WarningCollection>() },

            { typeof(KeyValueItemCollection), new ItemCollectionFormatter<KeyValueItem, KeyValueItemCollection>() },

            // LiveData
            { typeof(CustomListDefinitionCollection), new ItemCollectionFormatter<CustomListDefinition, CustomListDefinitionCollection>() },
            { typeof(CustomListPropertyDefinitionCollection), new ItemCollectionFormatter<CustomListPropertyDefinition, CustomListPropertyDefinitionCollection>() },
            { typeof(CustomListExecuteFunctionValueCollection), new ItemCollectionFormatter<CustomListExecuteFunctionValue, CustomListExecuteFunctionValueCollection>() },

            // Function
            { typeof(CustomListFunctionDefinitionCollection), new ItemCollectionFormatter<CustomListFunctionDefinition, CustomListFunctionDefinitionCollection>() },
            { typeof(CustomListFunctionInputParameterDefinitionCollection), new ItemCollectionFormatter<CustomListFunctionInputParameterDefinition, CustomListFunctionInputParameterDefinitionCollection>() },
            { typeof(CustomListFunctionReturnParameterDefinitionCollection), new ItemCollectionFormatter<CustomListFunctionReturnParameterDefinition, CustomListFunctionReturnParameterDefinitionCollection>() },

            // PropertyType
            { typeof(CustomListPropertyTypeDefinition), new CustomListPropertyTypeDefinitionFormatter<CustomListPropertyTypeDefinition>() },
            { typeof(CustomListPropertyStringTypeDefinition), new CustomListPropertyTypeDefinitionFormatter<CustomListPropertyStringTypeDefinition>() },
            { typeof(CustomListPropertyNumberTypeDefinition), new CustomListPropertyTypeDefinitionFormatter<CustomListPropertyNumberTypeDefinition>() },
            { typeof(CustomListPropertyBooleanTypeDefinition), new CustomListPropertyTypeDefinitionFormatter<CustomListPropertyBooleanTypeDefinition>() },
        };

        internal static IMessagePackFormatter<T> GetFormatter<T>()
        {
            return (IMessagePackFormatter<T>) GetFormatter(typeof(T));
        }

        internal static object GetFormatter(Type type)
        {
            // The dictionary is shared by all types' first lookups, so both reading and adding
            // happen under this lock.
            lock (_formatterMap)
            {
                return GetFormatterLocked(type);
            }
        }

        private static object GetFormatterLocked(Type type)
        {
            if (_formatterMap.TryGetValue(type, out var formatter))
                return formatter;

            var method = _getFormatterMethod.MakeGenericMethod(type);
            if (method != null)
            {
                // The answer, which may be null when the standard resolver has no formatter, is
                // stored so the reflection call happens once per type.
                var result = method.Invoke(StandardResolver.Instance, Array.Empty<object>());
                // GetFormatter holds the lock from the lookup above to this Add, so concurrent
                // first uses never add the same type twice.
                _formatterMap.Add(type, result);

                return result;
            }

            return default;
        }
    }
}
