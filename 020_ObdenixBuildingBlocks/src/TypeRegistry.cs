using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Manages the register of basic data types.
    /// </summary>
    /// <typeparam name="TBase">The base type of the types to manage.</typeparam>
    public class TypeRegistry<TBase>
        where TBase : class
    {
        /// <summary>
        /// Keys are always lower-case names, because GetTypeName lower-cases them, so lookups
        /// through the indexer are case-insensitive.
        /// </summary>
        private Dictionary<string, Type> _typeMap = new Dictionary<string, Type>();
        /// <summary>
        /// Maps a lower-case alternative name to a primary type name, not to a Type. Re-registering
        /// the primary name therefore also changes what the alias resolves to.
        /// </summary>
        private Dictionary<string, string> _alternativeTypeNameMap = new Dictionary<string, string>();

        /// <summary>
        /// Returns the <see cref="System.Type"/> that is associated with the passed in name.
        /// Type names are case-insensitive.
        /// If no type is associated with the passed in name then null is returned.
        /// </summary>
        /// <param name="typeName">The name of the block type to return.</param>
        /// <returns>A type or null.</returns>
        public Type this[string typeName]
        {
            get
            {
                // A null name is looked up as "-" so that the dictionary gets a key and does not
                // throw on null.
                if (!_typeMap.TryGetValue(typeName?.ToLowerInvariant() ?? "-", out var dataType))
                {
                    return null;
                }

                return dataType;
            }
        }

        /// <summary>
        /// Gets the number of types in this type registry.
        /// </summary>
        public int Count => _typeMap.Count;

        /// <summary>
        /// Registers the passed in <see cref="Type"/> with the associated type name.
        /// </summary>
        /// <typeparam name="T">The type to register.</typeparam>
        /// <param name="typeName">The type name to associate with the type.</param>
        public void Register<T>(string typeName = null)
            where T : TBase
        {
            Register(typeof(T), typeName);
        }

        /// <summary>
        /// Registers the passed in <see cref="Type"/> with the associated type name.
        /// </summary>
        /// <param name="dataType">The type to register.</param>
        /// <param name="typeName">The type name to associate with the type.</param>
        /// <param name="alternativeTypeNames">An optional list of alternative type names.</param>
        public void Register(Type dataType, string typeName = null, params string[] alternativeTypeNames)
        {
            // The base-type check runs before anything is stored. A type that does not derive from
            // TBase leaves both maps untouched.
            if (!typeof(TBase).IsAssignableFrom(dataType.GetOrThrowIfNull(nameof(dataType))))
            {
                throw new BlockException($"Data type does not inherit from type '{typeof(TBase).Name}'.");
            }

            typeName = GetTypeName(dataType, typeName);

            // When several registrations use the same alternative name, the last one wins. Null or
            // empty entries in the list are skipped.
            if (alternativeTypeNames?.Length > 0)
            {
                foreach (string alternativeTypeName in alternativeTypeNames)
                {
                    if (alternativeTypeName.IsNotNullOrEmpty())
                    {
                        string newAlternativeTypeName = GetAlternativeTypeName(alternativeTypeName);
                        if (newAlternativeTypeName.IsNotNullOrEmpty())
                        {
                            if (_alternativeTypeNameMap.ContainsKey(newAlternativeTypeName))
                            {
                                _alternativeTypeNameMap[newAlternativeTypeName] = typeName;
                            }
                            else
                            {
                                _alternativeTypeNameMap.Add(newAlternativeTypeName, typeName);
                            }
                        }
                    }
                }
            }

            // Registering a name that already exists replaces its type without an error.
            if (_typeMap.ContainsKey(typeName))
            {
                _typeMap[typeName] = dataType;
            }
            else
            {
                _typeMap.Add(typeName, dataType);
            }
        }

        /// <summary>
        /// Unregisters the passed in type identified by its default type name, as derived on registration.
        /// </summary>
        /// <typeparam name="T">The type whose name will be unregistered.</typeparam>
        public void Unregister<T>()
            where T : TBase
        {
            Unregister(GetTypeName(typeof(T), null));
        }

        /// <summary>
        /// Unregisters the passed in type name. Type names are case-insensitive.
        /// </summary>
        /// <param name="typeName">The type name to unregister.</param>
        public void Unregister(string typeName)
        {
            // Lower-cased to match the stored keys. Only the primary entry is removed; aliases
            // that point to this name stay in the alias map and then resolve to null.
            typeName = typeName?.ToLowerInvariant() ?? "-";

            _typeMap.Remove(typeName);
        }

        /// <summary>
        /// Creates a new instance of a type with the associated type name.
        /// </summary>
        /// <param name="typeName">The name of the type to create a new instance for.</param>
        /// <param name="workspace">The workspace the new instance gets attached to after it has been created.</param>
        /// <param name="id">The ID of the block.</param>
        /// <param name="data">The data associated with the newly created instance.</param>
        /// <param name="state">The state of the newly created instance.</param>
        /// <returns>A new instance of the type associated with <paramref name="typeName"/> or null.</returns>
        public TBase CreateInstance(string typeName, Workspace workspace, string id, string data, string state)
        {
            // A null or empty name throws here, before any lookup.
            typeName.ThrowIfNullOrEmpty(nameof(typeName));

            // typeName is passed by ref. When it is an alias, it is replaced by the primary name,
            // which then goes to the constructor and into the error messages.
            Type dataType = GetDataType(ref typeName);
            if (dataType == null)
            {
                throw new BlockException($"Block type '{typeName}' is not registered.");
            }

            // Picks the public constructor with the most parameters. On a tie, the first one
            // returned by GetConstructors is kept.
            ConstructorInfo bestCTOR = null;
            int bestCTORParameters = 0;
            var ctors = dataType.GetConstructors();
            foreach (var ctor in ctors)
            {
                var parameters = ctor.GetParameters();
                if (parameters.Length > bestCTORParameters)
                {
                    bestCTOR = ctor;
                    bestCTORParameters = parameters.Length;
                }
            }

            // Only the widest constructor counts. It must take 3 to 5 parameters: (workspace,
            // typeName, id), then data, then state. A type whose widest constructor has 2 or 6
            // parameters is rejected even if it has a 3-parameter one.
            if (bestCTOR == null || bestCTORParameters < 3 || bestCTORParameters > 5)
            {
                throw new BlockException($"No valid CTOR found for block type '{typeName}'.");
            }

            // Arguments are passed by position, so the constructor parameters must come in the
            // order workspace, type name, id, data, state.
            switch (bestCTORParameters)
            {
                case 3:
                    return Activator.CreateInstance(dataType, workspace, typeName, id) as TBase;

                case 4:
                    return Activator.CreateInstance(dataType, workspace, typeName, id, data) as TBase;

                default:
                    return Activator.CreateInstance(dataType, workspace, typeName, id, data, state) as TBase;
            }
        }

        /// <summary>
        /// An empty name is derived from the class name. For Block registries it is snake case, so
        /// "MathNumber" becomes "math_number". The result is always lower-case.
        /// </summary>
        private string GetTypeName(Type dataType, string typeName, bool isAlternativeTypeName = false)
        {
            if (typeName.IsNullOrEmpty())
            {
                if (isAlternativeTypeName)
                {
                    return null;
                }

                if (typeof(TBase) == typeof(Block))
                {
                    typeName = ToLowerWithUnderscoreAsSpace(dataType.GetOrThrowIfNull(nameof(dataType)).Name);
                }
                else
                {
                    typeName = dataType.GetOrThrowIfNull(nameof(dataType)).Name;
                }
            }

            if (!typeName.IsValidTypeName())
            {
                throw new BlockException("Type name is not valid.");
            }

            // Lower-casing here is what makes registered names case-insensitive.
            return typeName?.ToLowerInvariant();
        }

        private string GetAlternativeTypeName(string alternativeTypeName)
        {
            if (alternativeTypeName.IsNullOrEmpty())
            {
                return null;
            }

            if (!alternativeTypeName.IsValidTypeName())
            {
                throw new BlockException("Alternative type name is not valid.");
            }

            return alternativeTypeName?.ToLowerInvariant();
        }

        /// <summary>
        /// Alias keys are stored lower-case and matched against the lower-cased name. After
        /// that, the primary lookup through the indexer lower-cases the name.
        /// </summary>
        private Type GetDataType(ref string typeName)
        {
            if (typeName.IsNotNullOrEmpty())
            {
                if (_alternativeTypeNameMap.ContainsKey(typeName.ToLowerInvariant()))
                {
                    var newName = _alternativeTypeNameMap[typeName.ToLowerInvariant()];
                    if (newName.IsNotNullOrEmpty())
                    {
                        typeName = newName;
                    }
                }
                // An alias that maps to an empty name keeps the original name for the lookup.
                return this[typeName.GetOrThrowIfNullOrEmpty(nameof(typeName))];
            }

            return null;
        }

        /// <summary>
        /// Converts Camel Case to lower_name where each captial letter gets new prefix name space.
        /// </summary>
        /// <param name="text">The string to convert.</param>
        /// <param name="appendix">An appendix to remove.</param>
        /// <returns>The lower case string.</returns>
        private static string ToLowerWithUnderscoreAsSpace(string text, string appendix = null)
        {
            // A null input gives an empty string.
            if (text == null)
            {
                return string.Empty;
            }

            if (appendix.IsNotNullOrEmpty() && text.EndsWith(appendix))
            {
                text = text.TrimEnd(appendix, StringComparison.Ordinal);
            }

            // Worked examples: "MathNumber" gives "math_number", and "Text2Upper" gives
            // "text_2_upper". A run of capitals is not split, so "HTTPGet" gives "httpget".
            var builder = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // transform cAmel to c_Amel
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(text[i - 1]))
                {
                    builder.Append('_').Append(char.ToLower(c));
                }
                // transform 1ALetter to 1_ALetter
                else if (i > 0 && char.IsLetter(c) && !char.IsLetter(text[i - 1]))
                {
                    builder.Append('_').Append(char.ToLower(c));
                }
                // transform A1 to A_1
                else if (i > 0 && char.IsDigit(c) && !char.IsDigit(text[i - 1]))
                {
                    builder.Append('_').Append(char.ToLower(c));
                }
                else
                {
                    builder.Append(char.ToLower(c));
                }
            }

            return builder.ToString();
        }
    }
}
