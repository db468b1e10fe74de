/*
 * Makes CLR wrapper objects indexable from MoonSharp scripts. Members are found by reflection on
 * the wrapper's own type, not on the wrapped Value: public methods and properties marked
 * MoonSharpVisible(true), plus methods carrying metamethod attributes, go into a name map and a
 * metamethod map, which a static cache keyed by GetCacheKey can share across instances. Index and
 * SetIndex first handle bracket access with numbers on list and object elements, then resolve
 * string keys through a chain of spellings ending in overridable hooks. Child wrappers record
 * their Parent, so a successful write walks up to the owning list element to rerun conditional
 * formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Allows to access a member of a <see cref="DynamicUserData"/> object.
    /// </summary>
    /// <typeparam name="T">Type of the member.</typeparam>
    public abstract class DynamicUserData<T> : DynamicUserData
        where T : class
    {
        /// <summary>
        /// Casts the untyped base Value; the typed constructors and SetValue store only a T there.
        /// </summary>
        public T Value => (T)base.Value;

        public DynamicUserData(T value) : this(value, null)
        {
        }

        public DynamicUserData(T value, string cacheKey)
            : base(value, cacheKey)
        {
        }

        /// <summary>
        /// Members stay bound after the swap because they were reflected from the wrapper type, not
        /// from the wrapped value.
        /// </summary>
        public void SetValue(T value)
        {
            base.Value = value;
        }
    }

    public abstract class DynamicUserData : IUserDataType
    {
        /// <summary>
        /// Guards _memberCache, which is static and therefore shared by every instance and thread.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Maps a cache key to the pair (member map, metamethod map); entries hold the dictionaries
        /// themselves, so every instance that reuses an entry works on the same dictionaries.
        /// </summary>
        private static readonly Dictionary<string, Tuple<Dictionary<string, IMemberDescriptor>, Dictionary<string, IMemberDescriptor>>> _memberCache = new Dictionary<string, Tuple<Dictionary<string, IMemberDescriptor>, Dictionary<string, IMemberDescriptor>>>();

        public object Value { get; protected set; }

        public string CacheKey { get; set; }

        /// <summary>
        /// True when the constructor took both maps from the cache; the maps are then shared, so
        /// adding or removing members also changes every other instance built with that key.
        /// </summary>
        public bool CachedMembersUsed { get; set; }

        /// <summary>
        /// Set on child wrappers that Index creates for list items; this chain is what
        /// RaisePropertyChangedEventOnMainUserData and RunConditionalFormattingOnMainUserData walk.
        /// </summary>
        public DynamicUserData Parent { get; set; }

        /// <summary>
        /// Script-visible members keyed by their exact reflected name; other spellings reach them
        /// only through the fallback chains in Index and SetIndex.
        /// </summary>
        private Dictionary<string, IMemberDescriptor> _members;
        /// <summary>
        /// Metamethods such as __concat, keyed by metamethod name and read by MetaIndex.
        /// </summary>
        private Dictionary<string, IMemberDescriptor> _metaMembers;

        public DynamicUserData(object value) : this(value, null)
        {

        }

        public DynamicUserData(object value, string cacheKey)
        {
            Value = value.GetOrThrowIfNull(nameof(value));

            // Whitespace-only keys are stored as null. CacheKey is assigned before member binding,
            // so an overridden GetCacheKey may already read it.
            CacheKey = cacheKey.IsNullOrWhiteSpace() ? null : cacheKey;

            // Runs from the base constructor, so overrides of GetCacheKey or AddMember execute
            // before any derived constructor body has run.
            AddAttributedMembersOnly();
        }

        public virtual DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            return DispatcherHelper.Run(() =>
            {
                // Only bracket indexing with a number reaches the element branches.
                // Convert.ToInt32 rounds to the nearest integer with halves to even (2.5 gives 2,
                // 3.5 gives 4), and the result is used unshifted, without Lua's 1-based
                // adjustment; numbers outside Int32 range or NaN throw OverflowException and yield
                // nil.
                if (!isDirectIndexing && index.Type == DataType.Number && Value is IListElement list)
                {
                    try
                    {
                        // Each item is wrapped in a new ObjectElementUserData that receives this
                        // wrapper's GetCacheKey() as its cacheKey and points back here through
                        // Parent, so writes through it can reach the owning list.
                        return list.Items.TryGetOrDefault(Convert.ToInt32(index.Number)).RunIfNotNull(item =>
                            UserData.Create(new ObjectElementUserData(item, GetCacheKey())
                            {
                                Parent = this
                            })
                        ) ?? DynValue.Nil;
                    }
                    catch (OverflowException)
                    {
                        // Do nothing.
                    }

                    return DynValue.Nil;
                }

                if (!isDirectIndexing && index.Type == DataType.Number && Value is ObjectElement objectElement)
                {
                    try
                    {
                        // Object elements yield the property at that position converted by
                        // ToDynValue; a missing property yields nil.
                        return objectElement.Properties.TryGetOrDefault(Convert.ToInt32(index.Number)).RunIfNotNull(property => property.ToDynValue()) ?? DynValue.Nil;
                    }
                    catch (OverflowException)
                    {
                        // Do nothing.
                    }

                    return DynValue.Nil;
                }

                // Numbers on any other wrapper go to the numeric hook first; when it returns null
                // the key falls through to string resolution, where a number ends in null.
                if (!isDirectIndexing && index.Type == DataType.Number)
                {
                    var result = TryIndexUnknown(script, index.Number);
                    if (result != null)
                        return result;
                }

                // ToScalar reduces a tuple key to its first value; any key still not a string
                // returns null rather than nil, meaning no member matched.
                index = index.ToScalar();

                if (index.Type != DataType.String)
                    return null;

                // exact match
                var value = TryIndex(script, this, index.String);
                // Spellings are tried in a fixed order and the first hit wins; a member found with
                // a nil value still stops the chain, since only a C# null means not found. For
                // example, item_count fails the exact, lowercase and Item_count lookups, then
                // Camelify gives itemCount and the last step ItemCount.
                if (value == null)
                {
                    // exact match with lowercased key
                    value = TryIndexLowercase(script, this, index.String);
                    if (value == null)
                    {
                        // first letter uppercase match
                        value = TryIndex(script, this, DescriptorHelpers.UpperFirstLetter(index.String));
                        if (value == null)
                        {
                            // camel match
                            value = TryIndex(script, this, DescriptorHelpers.Camelify(index.String));
                            if (value == null)
                            {
                                // camel match + first letter uppercase
                                value = TryIndex(script, this, DescriptorHelpers.UpperFirstLetter(DescriptorHelpers.Camelify(index.String)));
                                if (value == null)
                                {
                                    // let custom user data to return something
                                    value = TryIndexUnknown(script, this, index.String);
                                }
                            }
                        }
                    }
                }

                return value;
            });
        }

        /// <summary>
        /// Returns null, not nil, when the name is absent, so Index can tell a missing member from
        /// one whose value is nil; members are read against obj, which Index passes as this
        /// wrapper.
        /// </summary>
        protected virtual DynValue TryIndex(Script script, object obj, string indexName)
        {
            return _members.TryGetValue(indexName, out var member)
                ? member.GetValue(script, obj)
                : null;
        }

        /// <summary>
        /// Returns null when no member matches, which keeps the fallback chain in Index going.
        /// </summary>
        protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
        {
            var member = _members.GetOrDefaultIfLowercasedKey(indexName);

            return member?.GetValue(script, obj);
        }

        /// <summary>
        /// Last hook of the string chain; overrides may return a value for names no reflected
        /// member covers, and null leaves Index returning null.
        /// </summary>
        protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return null;
        }

        /// <summary>
        /// Hook for numeric bracket keys on wrappers that are neither list nor object elements;
        /// null lets Index continue to string resolution.
        /// </summary>
        protected virtual DynValue TryIndexUnknown(Script script, double index)
        {
            return null;
        }

        /// <summary>
        /// Returns whether the assignment was handled; after any handled assignment, conditional
        /// formatting for the owning list is rerun.
        /// </summary>
        public virtual bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            var succeeded = false;

            // Replaces a list item with the element held by an ObjectElementUserData; any other
            // value type skips this branch and moves on to the object-element and name checks.
            if (!isDirectIndexing && Value is IListElement list && index.Type == DataType.Number && value.Type == DataType.UserData && value.UserData.Object is ObjectElementUserData objElemUData)
            {
                try
                {
                    // Same rounding as Index; an out-of-range number throws here before any
                    // dispatch and the exception is swallowed below.
                    var indexNumber = Convert.ToInt32(index.Number);
                    DispatcherHelper.Run(new Action(() =>
                    {
                        // Indexes rejected by ValidateIndex leave the list unchanged.
                        if (list.Items.ValidateIndex(indexNumber))
                        {
                            var objElem = value.UserData.Object as ObjectElementUserData;
                            if (objElem != null && objElem.Value != null)
                            {
                                list.Items[indexNumber] = objElem.Value;
                            }
                        }
                    }));
                }
                catch (OverflowException)
                {
                    // Do nothing.
                }

                // Set whatever happened above, so an overflowed or rejected index still counts as
                // handled and the name lookup below is skipped.
                succeeded = true;
            }

            // Writes a string, number or boolean into the positional property only when the
            // property's element type matches the value's type; a number assigned to a
            // StringElement, for example, changes nothing yet still counts as handled.
            if (!succeeded
                && !isDirectIndexing
                && Value is ObjectElement objElement
                && index.Type == DataType.Number
                && (value.Type == DataType.String || value.Type == DataType.Number || value.Type == DataType.Boolean))
            {
                try
                {
                    var indexNumber = Convert.ToInt32(index.Number);
                    DispatcherHelper.Run(new Action(() =>
                    {
                        if (objElement.Properties.ValidateIndex(indexNumber))
                        {
                            var prop = objElement.Properties[indexNumber];
                            if (value.Type == DataType.String && prop is StringElement)
                            {
                                objElement.Properties[indexNumber].Value = value.CastToString();
                            }
                            else if (value.Type == DataType.Number && prop is NumberElement)
                            {
                                objElement.Properties[indexNumber].Value = value.CastToNumber();
                            }
                            else if (value.Type == DataType.Boolean && prop is BooleanElement)
                            {
                                objElement.Properties[indexNumber].Value = value.CastToBool();
                            }
                        }
                    }));
                }
                catch (OverflowException)
                {
                    // Do nothing.
                }

                succeeded = true;
            }

            if (!succeeded)
            {
                // String keys go through the same spelling order as Index; any other key leaves
                // succeeded false.
                index = index.ToScalar();

                if (index.Type == DataType.String)
                {
                    // exact match
                    succeeded = TrySetIndex(script, this, index.String, value);
                    // TrySetIndex reports success as soon as a member with that name exists, so
                    // later spellings are tried only for names that are absent.
                    if (!succeeded)
                    {
                        // exact match with lowercased key
                        succeeded = TrySetIndexLowercase(script, this, index.String, value);
                        if (!succeeded)
                        {
                            // first letter uppercase match
                            succeeded = TrySetIndex(script, this, DescriptorHelpers.UpperFirstLetter(index.String), value);
                            if (!succeeded)
                            {
                                // camel match
                                succeeded = TrySetIndex(script, this, DescriptorHelpers.Camelify(index.String), value);
                                if (!succeeded)
                                {
                                    // camel match + first letter uppercase
                                    succeeded = TrySetIndex(script, this, DescriptorHelpers.UpperFirstLetter(DescriptorHelpers.Camelify(index.String)),
                                        value);
                                    if (!succeeded)
                                    {
                                        // let custom user data to set something
                                        succeeded = TrySetIndexUnknown(script, this, index.String, value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Formatting is rerun only for handled assignments, including the element-branch cases
            // that wrote nothing.
            DispatcherHelper.Run(() =>
            {
                if (succeeded)
                    RunConditionalFormattingOnMainUserData();
            });

            return succeeded;
        }

        /// <summary>
        /// Uses exact-name lookup and returns false only when no member has that name; the write
        /// itself runs through the dispatcher.
        /// </summary>
        protected virtual bool TrySetIndex(Script script, object obj, string indexName, DynValue value)
        {
            var descriptor = _members.GetOrDefault(indexName);
            if (descriptor == null)
                return false;

            DispatcherHelper.Run(new Action(() =>
            {
                // Each listed descriptor type is called through its concrete type, so a SetValue
                // declared on that type is the one used; any other descriptor goes through the
                // IMemberDescriptor call.
                switch (descriptor)
                {
                    case ObdenixStringElementDescriptor stringElementDescriptor:
                        stringElementDescriptor.SetValue(script, obj, value);
                        break;
                    case ObdenixNumberElementDescriptor numberElementDescriptor:
                        numberElementDescriptor.SetValue(script, obj, value);
                        break;
                    case ObdenixBooleanElementDescriptor booleanElementDescriptor:
                        booleanElementDescriptor.SetValue(script, obj, value);
                        break;
                    case ObdenixListElementDescriptor listElementDescriptor:
                        listElementDescriptor.SetValue(script, obj, value);
                        break;
                    case QueryListElementDescriptor queryListElementDescriptor:
                        queryListElementDescriptor.SetValue(script, obj, value);
                        break;
                    default:
                        descriptor.SetValue(script, obj, value);
                        break;
                }
            }));

            return true;
        }

        /// <summary>
        /// Same as TrySetIndex but with the case-tolerant lookup and without the descriptor type
        /// switch.
        /// </summary>
        protected virtual bool TrySetIndexLowercase(Script script, object obj, string indexName, DynValue value)
        {
            var member = _members.GetOrDefaultIfLowercasedKey(indexName);

            if (member != null)
            {
                DispatcherHelper.Run(() =>
                {
                    member.SetValue(script, obj, value);
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Final hook of the set chain; returning false makes SetIndex report the assignment as
        /// unhandled.
        /// </summary>
        protected virtual bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            return false;
        }

        /// <summary>
        /// Metamethods are resolved against this wrapper, not against Value; an unknown metamethod
        /// name yields null.
        /// </summary>
        public virtual DynValue MetaIndex(Script script, string metaname)
        {
            var member = _metaMembers.GetOrDefault(metaname);

            return member?.GetValue(script, this);
        }

        //----------------------------
        // Binding Methods

        protected void AddAttributedMembersOnly()
        {
            // On a cache hit the shared maps are adopted as they are and no reflection runs.
            var members = GetMembersFromCache();

            if (members != null)
            {
                CachedMembersUsed = true;

                _members = members.Item1;
                _metaMembers = members.Item2;

                return;
            }

            CachedMembersUsed = false;

            _members = new Dictionary<string, IMemberDescriptor>();
            _metaMembers = new Dictionary<string, IMemberDescriptor>();

            var type = GetType();

            // A class-level MoonSharpVisibleMember attribute is rejected outright with
            // NotSupportedException.
            if (type.GetTypeInfo().GetCustomAttributes<MoonSharpVisibleMemberAttribute>().Any())
            {
                throw new NotSupportedException("Attribute MoonSharpVisibleMemberAttribute currently not supported");
            }

            var methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            foreach (var methodInfo in methodInfos)
            {
                // A method qualifies if it is marked MoonSharpVisible(true) or names at least one
                // metamethod; metamethod-only methods go solely into the metamethod map.
                var isVisible = methodInfo.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible == true;
                var metaNames = DescriptorHelpers.GetMetaNamesFromAttributes(methodInfo);

                if (!(isVisible || metaNames.Count > 0))
                {
                    continue;
                }

                // Methods for which no descriptor can be created, or which MoonSharp deems
                // incompatible, are skipped without error.
                var descr = MethodMemberDescriptor.TryCreateIfVisible(methodInfo,
                    InteropAccessMode.Default);
                if (descr == null)
                    continue;

                if (!MethodMemberDescriptor.CheckMethodIsCompatible(methodInfo, false))
                    continue;

                if (isVisible)
                {
                    AddMember(methodInfo.Name, descr);
                }

                // A method with several metamethod attributes, such as Pairs with __pairs and
                // __ipairs, is registered once per name with the same descriptor.
                foreach (var metaName in metaNames)
                {
                    AddMetaMember(metaName, descr);
                }
            }

            // Only properties explicitly marked MoonSharpVisible(true) are exposed; a null
            // descriptor from TryCreateIfVisible is dropped by AddMember.
            var propertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(pi => pi.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible == true);
            foreach (var propertyInfo in propertyInfos)
            {
                AddMember(propertyInfo.Name, PropertyMemberDescriptor.TryCreateIfVisible(propertyInfo, InteropAccessMode.Default));
            }
        }

        /// <summary>
        /// Binds the public methods and properties whose names are listed, without requiring
        /// MoonSharpVisible; AddMember("Read"), for example, merges every Read overload into one
        /// entry. When the maps came from the cache, the addition is shared.
        /// </summary>
        protected virtual void AddMember(params string[] names)
        {
            if (names == null || names.Length == 0)
                return;

            var type = GetType();

            var methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            foreach (var methodInfo in methodInfos)
            {
                if (!names.Contains(methodInfo.Name))
                    continue;

                var descr = MethodMemberDescriptor.TryCreateIfVisible(methodInfo,
                    InteropAccessMode.Default);
                if (descr == null)
                    continue;

                if (!MethodMemberDescriptor.CheckMethodIsCompatible(methodInfo, false))
                    continue;

                AddMember(methodInfo.Name, descr);
            }

            var propertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            foreach (var propertyInfo in propertyInfos)
            {
                if (!names.Contains(propertyInfo.Name))
                    continue;

                AddMember(propertyInfo.Name,
                    PropertyMemberDescriptor.TryCreateIfVisible(propertyInfo, InteropAccessMode.Default));
            }
        }

        protected virtual void AddMember(string name, IMemberDescriptor descriptor)
        {
            if (descriptor == null)
                return;

            AddMemberTo(_members, name, descriptor);
        }

        /// <summary>
        /// RemoveMember matches ignoring case, so replacing "value" also drops an existing "Value"
        /// before the new entry is added under the given spelling.
        /// </summary>
        protected void AddOrReplaceMember(string name, IMemberDescriptor descriptor)
        {
            if (descriptor == null)
                return;

            RemoveMember(name);
            AddMember(name, descriptor);
        }

        protected virtual void AddMetaMember(string name, IMemberDescriptor descriptor)
        {
            if (descriptor == null)
                return;

            AddMemberTo(_metaMembers, name, descriptor);
        }

        /// <summary>
        /// Overloadable descriptors are merged under one OverloadedMethodMemberDescriptor per name,
        /// while any other name clash throws ArgumentException. For example, Read(int) and
        /// Read(string) share one Read entry, but a Read property plus a Read method throws in
        /// either order.
        /// </summary>
        protected virtual void AddMemberTo(Dictionary<string, IMemberDescriptor> members, string name, IMemberDescriptor descriptor)
        {
            if (descriptor is IOverloadableMemberDescriptor overloadable)
            {
                if (members.ContainsKey(name))
                {
                    if (members[name] is OverloadedMethodMemberDescriptor existing)
                    {
                        existing.AddOverload(overloadable);
                    }
                    else
                    {
                        throw new ArgumentException($"Multiple members named {name} are being added to type {GetType().FullName} and one or more of these members do not support overloads.");
                    }
                }
                else
                {
                    members.Add(name, new OverloadedMethodMemberDescriptor(name, GetType(), overloadable));
                }
            }
            else
            {
                if (members.ContainsKey(name))
                {
                    throw new ArgumentException($"Multiple members named {name} are being added to type {GetType().FullName} and one or more of these members do not support overloads.");
                }
                else
                {
                    members.Add(name, descriptor);
                }
            }
        }

        protected virtual void RemoveMember(string name)
        {
            RemoveMemberFrom(_members, name);
        }

        /// <summary>
        /// Removes only the first key that matches name ignoring case; with no match FirstOrDefault
        /// yields a default pair whose key is null, which the empty check returns on.
        /// </summary>
        protected virtual void RemoveMemberFrom(Dictionary<string, IMemberDescriptor> members, string name)
        {
            var member = members.FirstOrDefault(m => m.Key.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (member.Key.IsNullOrEmpty())
                return;

            members.Remove(member.Key);
        }

        //----------------------------
        // Cache methods

        public static void ClearCache()
        {
            // Instances already built keep the maps they hold; only constructions after this miss
            // the cache.
            lock (_lock)
            {
                _memberCache.Clear();
            }
        }

        /// <summary>
        /// Generates a cache key to use when caching the members of this instance.
        /// Returns null, if caching of members should not be used.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetCacheKey()
        {
            // In order to use the cache must this method be overwritten and the cache data in the related member descriptors must be initialized when creating the user data.
            return null;
        }

        /// <summary>
        /// Returns the stored pair itself, not a copy; a null or empty key skips the cache.
        /// </summary>
        protected virtual Tuple<Dictionary<string, IMemberDescriptor>, Dictionary<string, IMemberDescriptor>> GetMembersFromCache()
        {
            string cacheKey = GetCacheKey();

            if (!cacheKey.IsNullOrEmpty() && _memberCache != null)
            {
                lock (_lock)
                {
                    if (_memberCache.ContainsKey(cacheKey))
                    {
                        return _memberCache[cacheKey];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stores references to this instance's current maps under GetCacheKey(), replacing any
        /// earlier entry; a null or empty key stores nothing. Later instances with that key then
        /// share these maps.
        /// </summary>
        protected virtual void UpdateMemberCache()
        {
            string cacheKey = GetCacheKey();

            if (!cacheKey.IsNullOrEmpty() && _memberCache != null)
            {
                var members = new Tuple<Dictionary<string, IMemberDescriptor>, Dictionary<string, IMemberDescriptor>>(_members, _metaMembers);

                lock (_lock)
                {
                    if (_memberCache.ContainsKey(cacheKey))
                        _memberCache[cacheKey] = members;
                    else
                        _memberCache.Add(cacheKey, members);
                }
            }
        }

        //----------------------------
        // Metamethods

        [MoonSharpUserDataMetamethod("__concat")]
        public string Concat(object o1, object o2)
            => (o1?.ToString() ?? String.Empty) + (o2?.ToString() ?? String.Empty);

        #region UpdateListowner

        /// <summary>
        /// Walks up from Parent, not from this wrapper, to the nearest IListElementUserData; if its
        /// Value is a ListElement it calls Update(e: null), otherwise the walk stops with no
        /// update. A wrapper without a Parent does nothing.
        /// </summary>
        public void RaisePropertyChangedEventOnMainUserData()
        {
            var current = Parent;
            while (current != null)
            {
                if (current is IListElementUserData)
                {
                    if (!(current.Value is ListElement listElement))
                        break;

                    listElement.Update(e: null);
                    return;
                }

                current = current.Parent;
            }
        }

        /// <summary>
        /// Same walk as RaisePropertyChangedEventOnMainUserData, but on a match it runs the access
        /// check and then passes the list element's Name to the conditional formatting callback, if
        /// one is set.
        /// </summary>
        public void RunConditionalFormattingOnMainUserData()
        {
            var current = Parent;
            while (current != null)
            {
                if (current is IListElementUserData)
                {
                    if (!(current.Value is ListElement listElement))
                        break;

                    RuntimeApplication.Current.CheckAccess(false, new[] { RA.ConditionalFormatting });
                    RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction?.Invoke(listElement.Name);
                    return;
                }

                current = current.Parent;
            }
        }

        #endregion

    }
}
