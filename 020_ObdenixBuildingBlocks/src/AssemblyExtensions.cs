/*
 * Enumerates an assembly's types while tolerating types that fail to load, and can narrow the
 * result to types assignable to one or two base types, optionally dropping abstract ones. Both
 * filtering overloads build on the unfiltered method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obdenix.BuildingBlocks
{
    public static class AssemblyExtensions
    {
        public static IEnumerable<Type> GetLoadableTypes(this Assembly value)
        {
            try
            {
                return value.GetOrThrowIfNull(nameof(value)).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, their slots in the exception's Types array are
                // null, so only the non-null entries, the types that did load, are returned.
                return e.Types.Where(t => t != null);
            }
        }

        public static IEnumerable<Type> GetLoadableTypes<T>(this Assembly value, bool ignoreAbstract = false)
            where T : class
        {
            var baseType = typeof(T);
            // A type is kept when it is assignable to T, which includes T itself. With
            // ignoreAbstract true, abstract types and interfaces are dropped.
            return GetLoadableTypes(value).Where(t => baseType.IsAssignableFrom(t) && (!ignoreAbstract || (ignoreAbstract && !t.IsAbstract)));
        }

        public static IEnumerable<Type> GetLoadableTypes<T1, T2>(this Assembly value, bool ignoreAbstract = false)
            where T1 : class
            where T2 : class
        {
            var baseType1 = typeof(T1);
            var baseType2 = typeof(T2);
            // A type passes if it is assignable to either T1 or T2, so it needs to match only one
            // of them.
            return GetLoadableTypes(value).Where(t => (baseType1.IsAssignableFrom(t) || baseType2.IsAssignableFrom(t)) && (!ignoreAbstract || (ignoreAbstract && !t.IsAbstract)));
        }
    }
}
