/*
 * Exposes a wrapped .NET object to MoonSharp Lua scripts through IUserDataType. Reads and writes
 * resolve through a table of member descriptors that is built by reflection from the
 * MoonSharpVisible and metamethod attributes of the concrete subclass. Bracket-style numeric keys
 * are handled first, against list and object element values. Any other key is resolved by name
 * through a fixed chain of spellings that ends in overridable hooks. Metamethods live in a
 * separate table. Registration runs in the constructor, so both tables are filled before any
 * script touches the object. Subclasses can then adjust them with AddMember and RemoveMember.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    #region DynamicUserData
    public abstract class DynamicUserData : IUserDataType
    {
        // Setting this to true will allow using dynamic/static fields for compile time.
        public static bool CompileMode { get; set; } = false;

        /// <summary>
        /// Keyed by the exact, case-sensitive member name. A value is either a single property
        /// descriptor or an OverloadedMethodMemberDescriptor that gathers every same-named method.
        /// </summary>
        private readonly Dictionary<string, IMemberDescriptor> _members = new Dictionary<string, IMemberDescriptor>();
        /// <summary>
        /// Keyed by metamethod name, for example "__concat", and read only by MetaIndex.
        /// </summary>
        private readonly Dictionary<string, IMemberDescriptor> _metaMembers = new Dictionary<string, IMemberDescriptor>();

        /// <summary>
        /// Decides which numeric-index branch applies in Index and SetIndex. Member descriptors are
        /// invoked on this userdata instance, not on Value, so visible properties must read Value
        /// themselves.
        /// </summary>
        public object Value { get; protected set; }

        public DynamicUserData(object value)
        {
            Value = value;
            // This runs inside the base constructor, so any subclass override of AddMember
            // executes before that subclass's constructor body.
            AddAttributedMembersOnly();
        }

        public virtual DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            // The numeric branch applies only to non-direct access with a number key. Direct
            // access, or a numeric key that no branch here claims, falls through to the name
            // lookup below.
            if (!isDirectIndexing && index.Type == DataType.Number)
            {
                if (Value is IListElement listElement)
                {
                    try
                    {
                        // Convert.ToInt32 rounds half to even, so 1.5 gives 2 and 2.5 gives 2. A
                        // number outside the int range throws OverflowException, which the catch
                        // below turns into nil.
                        int indexInt = Convert.ToInt32(index.Number);

                        var element = listElement.Items.TryGetOrDefault(indexInt);
                        if (element != null)
                        {
                            return UserData.Create(new ObjectElementUserData(element));
                        }

                        // The catch handles only OverflowException, so this exception reaches the
                        // script. For a three-row list and index -1, the message says the index
                        // must be between 0 and 2.
                        if (indexInt < 0)
                        {
                            throw new QueryListElementInvalidIndexException(BuildInvalidIndexMessage(listElement, indexInt));
                        }

                        // Only at compile time does a non-negative index with no row yield a
                        // placeholder element, built with one property per column. Outside compile
                        // mode, or for a list with no columns, the result is nil.
                        if (CompileMode && listElement.Columns != null && listElement.Columns.Count > 0)
                        {
                            // This is a compile-time data mockup.
                            var mockElement = new ObjectElementInfo();
                            foreach (var column in listElement.Columns)
                            {
                                mockElement.Properties.Add(column.CreateProperty());
                            }

                            return UserData.Create(new ObjectElementUserData(mockElement));
                        }
                    }
                    catch (OverflowException)
                    {
                    }

                    return DynValue.Nil;
                }

                if (Value is ObjectElementInfo obj)
                {
                    try
                    {
                        // Looks up the property by its position and converts it with ToDynValue.
                        // When no property comes back, the null-conditional operator makes the
                        // result null.
                        return obj.Properties.TryGetOrDefault(Convert.ToInt32(index.Number))?.ToDynValue();
                    }
                    catch (OverflowException)
                    {
                    }
                    return DynValue.Nil;
                }

                // Check and try getting an unknown index of this element.
                var tryIndexValueForNumber = TryIndexUnknown(script, index.Number);

                if (tryIndexValueForNumber != null)
                {
                    return tryIndexValueForNumber;
                }
            }

            // ToScalar reduces a tuple key to its first value before the type check.
            index = index.ToScalar();

            if (index.Type != DataType.String)
            {
                return null;
            }

            // The attempts run in a fixed order and the first non-null result wins. Exact name,
            // then a lowercased-key match, then the first letter upper-cased, then Camelify, then
            // Camelify with the first letter upper-cased, then the subclass hook. An exact match
            // therefore shadows every looser spelling.
            var tryIndexValue = TryIndex(script, this, index.String);
            if (tryIndexValue == null)
            {
                tryIndexValue = TryIndexLowercase(script, this, index.String);
            }
            if (tryIndexValue == null)
            {
                tryIndexValue = TryIndex(script, this, DescriptorHelpers.UpperFirstLetter(index.String));
            }
            if (tryIndexValue == null)
            {
                tryIndexValue = TryIndex(script, this, DescriptorHelpers.Camelify(index.String));
            }
            if (tryIndexValue == null)
            {
                tryIndexValue = TryIndex(script, this, DescriptorHelpers.UpperFirstLetter(DescriptorHelpers.Camelify(index.String)));
            }
            if (tryIndexValue == null)
            {
                tryIndexValue = TryIndexUnknown(script, this, index.String);
            }
            return tryIndexValue;
        }

        /// <summary>
        /// The list name is used only when the element is a DataElementInfo with a non-empty Name.
        /// A null Items collection counts as zero rows and produces the "empty" wording.
        /// </summary>
        private static string BuildInvalidIndexMessage(IListElement listElement, int index)
        {
            var listName = (listElement as DataElementInfo)?.Name;
            var listDescriptor = listName.IsNullOrEmpty() ? "the referenced list" : $"'{listName}'";
            var itemCount = listElement.Items?.Count ?? 0;

            if (itemCount <= 0)
            {
                return $"Invalid index '{index}' provided for {listDescriptor}. The list is empty.";
            }

            return $"Invalid index '{index}' provided for {listDescriptor}. The list contains {itemCount} rows, so the index must be between 0 and {itemCount - 1}.";
        }

        protected virtual DynValue TryIndex(Script script, object obj, string indexName)
        {
            return _members.TryGetValue(indexName, out var member) ? member.GetValue(script, obj) : null;
        }

        protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
        {
            // The lookup is delegated to GetOrDefaultIfLowercasedKey on the members table, and the
            // result is null when that returns nothing.
            return _members.GetOrDefaultIfLowercasedKey(indexName)?.GetValue(script, obj);
        }

        /// <summary>
        /// This hook returns null here. A subclass overrides it to serve names that are not
        /// registered members.
        /// </summary>
        protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return null;
        }

        /// <summary>
        /// This hook returns null here, which sends an unclaimed numeric key on to the scalar check
        /// in Index. There a non-string key yields null.
        /// </summary>
        protected virtual DynValue TryIndexUnknown(Script script, double index)
        {
            return null;
        }

        public virtual bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            if (!isDirectIndexing)
            {
                // Row replacement applies only when the assigned value wraps an
                // ObjectElementUserData.
                if (Value is IListElement listElement && index.Type == DataType.Number && 
                    value.Type == DataType.UserData && value.UserData.Object is ObjectElementUserData)
                {
                    try
                    {
                        int indexInt = Convert.ToInt32(index.Number);
                        // A row is written only at an index that ValidateIndex accepts and only
                        // from a non-null wrapped value. Either way, and also on overflow, the
                        // method returns true.
                        if (listElement.Items.ValidateIndex(indexInt))
                        {
                            var objectElementUserData = value.UserData.Object as ObjectElementUserData;
                            if (objectElementUserData?.Value != null)
                            {
                                listElement.Items[indexInt] = objectElementUserData.Value;
                            }
                        }
                    }
                    catch (OverflowException)
                    {
                    }

                    return true;
                }

                if (Value is ObjectElementInfo obj && index.Type == DataType.Number)
                {
                    if (value.Type == DataType.String || value.Type == DataType.Number || value.Type == DataType.Boolean)
                    {
                        try
                        {
                            int indexInt = Convert.ToInt32(index.Number);
                            // A position outside Properties raises a script error. A number beyond
                            // the int range is absorbed by the catch, and true is still returned.
                            if (!obj.Properties.ValidateIndex(indexInt))
                            {
                                throw new ScriptRuntimeException("Property index is not valid.");
                            }
                        }
                        catch (OverflowException)
                        {
                        }

                        return true;
                    }
                }
            }

            index = index.ToScalar();

            if (index.Type != DataType.String)
            {
                return false;
            }

            // Uses the same spelling order as Index. False comes back only when no attempt
            // accepted the value.
            bool trySetIndexValue = TrySetIndex(script, this, index.String, value);
            if (!trySetIndexValue)
            {
                trySetIndexValue = TrySetIndexLowercase(script, this, index.String, value);
            }
            if (!trySetIndexValue)
            {
                trySetIndexValue = TrySetIndex(script, this, DescriptorHelpers.UpperFirstLetter(index.String), value);
            }
            if (!trySetIndexValue)
            {
                trySetIndexValue = TrySetIndex(script, this, DescriptorHelpers.Camelify(index.String), value);
            }
            if (!trySetIndexValue)
            {
                trySetIndexValue = TrySetIndex(script, this, DescriptorHelpers.UpperFirstLetter(DescriptorHelpers.Camelify(index.String)), value);
            }
            if (!trySetIndexValue)
            {
                trySetIndexValue = TrySetIndexUnknown(script, this, index.String, value);
            }
            return trySetIndexValue;
        }

        protected virtual bool TrySetIndex(Script script, object obj, string indexName, DynValue value)
        {
            // An exact-name lookup through GetOrDefault. A null result means the next spelling is
            // tried.
            IMemberDescriptor descr = _members.GetOrDefault(indexName);
            if (descr != null)
            {
                descr.SetValue(script, obj, value);
                return true;
            }

            return false;
        }

        protected virtual bool TrySetIndexLowercase(Script script, object obj, string indexName, DynValue value)
        {
            IMemberDescriptor descr = _members.GetOrDefaultIfLowercasedKey(indexName);
            if (descr != null)
            {
                descr.SetValue(script, obj, value);
                return true;
            }

            return false;
        }

        protected virtual bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            return false;
        }

        /// <summary>
        /// Returns the registered descriptor's value for this instance, or null when no metamethod
        /// of that name was registered.
        /// </summary>
        public virtual DynValue MetaIndex(Script script, string metaname)
        {
            var indexer = _metaMembers.GetOrDefault(metaname);
            return indexer?.GetValue(script, this);
        }

        protected void AddAttributedMembersOnly()
        {
            Type type = GetType();

            // A class-level MoonSharpVisibleMember attribute is rejected outright, so members can
            // be opted in only one by one.
            if (type.GetTypeInfo().GetCustomAttributes<MoonSharpVisibleMemberAttribute>().Any())
            {
                throw new NotSupportedException("Attribute MoonSharpVisibleMemberAttribute currently not supported");
            }

            // GetMethods with these flags also returns inherited public methods. Concat below is
            // therefore registered as the "__concat" metamethod for every subclass.
            foreach (var mi in type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var visAttr = mi.GetCustomAttribute<MoonSharpVisibleAttribute>();
                var visible = visAttr?.Visible ?? false;
                var metaNames = DescriptorHelpers.GetMetaNamesFromAttributes(mi);

                // A method can land in both tables. It goes in the member table only when visible,
                // and in the meta table once per metamethod name, sharing one descriptor.
                if (visible || metaNames.Count > 0)
                {
                    var desc = MethodMemberDescriptor.TryCreateIfVisible(mi, InteropAccessMode.Default);

                    if (desc != null && MethodMemberDescriptor.CheckMethodIsCompatible(mi, false))
                    {
                        if (visible)
                        {
                            AddMember(mi.Name, desc);
                        }

                        foreach (var metaName in metaNames)
                        {
                            AddMetaMember(metaName, desc);
                        }
                    }
                }
            }

            // Only properties marked MoonSharpVisible(true) are registered. AddMember ignores the
            // descriptor when TryCreateIfVisible returns null.
            foreach (var pi in type.GetProperties(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Where(pi => pi.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false))
            {
                AddMember(pi.Name, PropertyMemberDescriptor.TryCreateIfVisible(pi, InteropAccessMode.Default));
            }
        }

        protected virtual void AddMember(string name, IMemberDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            AddMemberTo(_members, name, descriptor);
        }

        protected virtual void AddMetaMember(string name, IMemberDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            AddMemberTo(_metaMembers, name, descriptor);
        }

        protected virtual void AddMemberTo(Dictionary<string, IMemberDescriptor> members, string name, IMemberDescriptor descriptor)
        {
            // Methods are always wrapped in an OverloadedMethodMemberDescriptor, so later methods
            // with the same name become overloads. A name already held by a non-method, such as a
            // property, throws instead.
            if (descriptor is IOverloadableMemberDescriptor methodDescriptor)
            {
                if (members.ContainsKey(name))
                {
                    if (members[name] is OverloadedMethodMemberDescriptor overloadDescriptor)
                    {
                        overloadDescriptor.AddOverload(methodDescriptor);
                    }
                    else
                    {
                        throw new ArgumentException($"Multiple members named {name} are being added to type {GetType().FullName} and " +
                                                    $"one or more of these members do not support overloads.");
                    }
                }
                else
                {
                    members.Add(name, new OverloadedMethodMemberDescriptor(name, GetType(), methodDescriptor));
                }

                return;
            }

            // Property descriptors cannot share a name. A second one under an existing key throws
            // ArgumentException.
            if (members.ContainsKey(name))
            {
                throw new ArgumentException($"Multiple members named {name} are being added to type {GetType().FullName} and " +
                                            "one or more of these members do not support overloads.");
            }

            members.Add(name, descriptor);
        }

        protected virtual void RemoveMember(string name)
        {
            RemoveMemberFrom(_members, name);
        }

        protected virtual void RemoveMemberFrom(Dictionary<string, IMemberDescriptor> members, string name)
        {
            // The match ignores case and only the first hit is removed. With no match,
            // FirstOrDefault returns a pair with a null key, so nothing is removed.
            var key = members.FirstOrDefault(m => m.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (!key.Key.IsNullOrEmpty())
            {
                members.Remove(key.Key);
            }
        }

        [MoonSharpUserDataMetamethod("__concat")]
        public string Concat(object o1, object o2)
        {
            // Either operand may be null and is then treated as an empty string, so a null left
            // side simply yields the right side's text.
            var val1 = o1?.ToString() ?? string.Empty;
            var val2 = o2?.ToString() ?? string.Empty;
            return val1 + val2;
        }
    }
    #endregion
}
