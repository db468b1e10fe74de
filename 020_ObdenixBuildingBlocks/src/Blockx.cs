/*
 * Holds the library-wide type registries and services as static singletons, and provides
 * localisation helpers. The block and field registries start empty and are filled by
 * RegisterAllInExecutingAssembly through reflection over assemblies. Every Loc overload funnels
 * into Loc(string, Func). That method tries the supplied lookup, then a plain resource lookup,
 * then falls back to the key text itself.
 */
using Obdenix.Localization;
using System;
using System.Linq;
using System.Reflection;

namespace Obdenix.BuildingBlocks
{
    public static class Blockx
    {
        public static TypeRegistry<Block> BlockTypes { get; } = new TypeRegistry<Block>();
        public static TypeRegistry<Field> FieldTypes { get; } = new TypeRegistry<Field>();
        public static EventsInfo Events { get; } = new EventsInfo();
        public static TrashcanInfo Trashcan { get; } = new TrashcanInfo();
        public static CodeGenerator Lua { get; } = new CodeGenerator();

        /// <summary>
        /// Scans the executing assembly and any extra assemblies, then registers each Field and
        /// Block subclass that can be created (no abstract class, such as the open generic
        /// Field&lt;T&gt;) under its TypeNameAttribute name. A null name is passed when the
        /// attribute is absent.
        /// </summary>
        public static void RegisterAllInExecutingAssembly(params Assembly[] additionalAssemblies)
        {
            // GetExecutingAssembly is the assembly holding this code, that is this library, not
            // the application's entry assembly. Blocks defined elsewhere arrive only through
            // additionalAssemblies.
            var mainAssembly = Assembly.GetExecutingAssembly();

            var allTypes = mainAssembly.GetLoadableTypes<Field, Block>(ignoreAbstract: true);

            if (additionalAssemblies != null && additionalAssemblies.Length != 0)
            {
                foreach (var additionalAssembly in additionalAssemblies)
                {
                    // The main assembly was already scanned, and Union would drop repeated types
                    // anyway.
                    if (additionalAssembly == mainAssembly)
                    {
                        continue;
                    }

                    allTypes = allTypes.Union(additionalAssembly.GetLoadableTypes<Field, Block>(ignoreAbstract: true));
                }
            }

            foreach (var type in allTypes)
            {
                var att = type.GetCustomAttribute<TypeNameAttribute>();

                // Field is tested first, so a type deriving from Field is registered only as a
                // field.
                if (type.InheritsFromBaseType(typeof(Field)))
                {
                    FieldTypes.Register(type, att?.TypeName);
                }
                else if (type.InheritsFromBaseType(typeof(Block)))
                {
                    BlockTypes.Register(type, att?.TypeName);

                    // Alternative names are registered in a second call alongside the primary
                    // name. This happens only when the attribute lists at least one.
                    if (att != null && att.AlternativeTypeNames != null && att.AlternativeTypeNames.Length > 0)
                    {
                        BlockTypes.Register(type, att?.TypeName, att.AlternativeTypeNames);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty keys give an empty string. Otherwise the lookup order is: the caller's
        /// lookup, then ResourcesHelper.GetValue without arguments, then the key unchanged. For
        /// example, Loc("KEY", 5) first asks GetValue("KEY", 5). If that is null it asks
        /// GetValue("KEY"), and if that is also null it returns "KEY".
        /// </summary>
        public static string Loc(string resourceKey, Func<string, string> getLocalizedTextFunc)
        {
            if (resourceKey.IsNotNullOrEmpty())
            {
                var text = getLocalizedTextFunc?.Invoke(resourceKey);

                if (text == null)
                {
                    text = ResourcesHelper.GetValue(resourceKey);
                }

                if (text == null)
                {
                    text = resourceKey;
                }

                resourceKey = text;
            }

            return resourceKey ?? string.Empty;
        }

        public static string Loc(string text)
        {
            // The cast picks this overload; a bare null would be ambiguous between the Func,
            // object and object[] parameters.
            return Loc(text, (Func<string, string>)null);
        }

        /// <summary>
        /// Localises element by element into a new array of the same length; texts must not be
        /// null.
        /// </summary>
        public static string[] Loc(string[] texts)
        {
            var results = new string[texts.Length];

            for (var i = 0; i < texts.Length; i++)
            {
                results[i] = Loc(texts[i]);
            }

            return results;
        }

        public static string Loc(string text, object arg)
        {
            return Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg));
        }

        public static string Loc(string text, object arg1, object arg2)
        {
            return Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2));
        }

        public static string Loc(string text, object arg1, object arg2, object arg3)
        {
            return Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2, arg3));
        }

        public static string Loc(string text, object arg1, object arg2, object arg3, object arg4)
        {
            return Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2, arg3, arg4));
        }

        public static string Loc(string text, object[] formatArgs)
        {
            return Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, formatArgs));
        }
    }
}
