/*
 * Presents a DataInfo's elements to scripts as members of one dynamic object, so data.someName
 * reads or writes that element. The constructor registers a member for each existing element.
 * Later script assignments to unknown names, and AddOrUpdate, AddOrIgnore and Remove, change the
 * DataInfo element list and the member table together. Script-visible helpers test an element's
 * kind by name, and __pairs and __ipairs iterate name-value pairs.
 */
using System;
using System.Collections;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MainUserData : DynamicUserData<DataInfo>, IDataElementProvider
    {
        public MainUserData(DataInfo data)
            : base(data)
        {
            foreach (var element in Value.Elements)
            {
                AddMember(element.Name, element.ToMemberDescriptor(element.Name));
            }
        }

        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            // The member descriptor is built from the assigned value; a value that yields none
            // raises a script error.
            var descriptor = value.ToMemberDescriptor(indexName).GetOrThrowIfNull<IMemberDescriptor, ScriptRuntimeException>("Unable to assign value to new data element.");
            AddMember(indexName, descriptor);
            // The member is registered before the set so that TrySetIndex can find it. A table is
            // first converted to an object element, so data.x = {a = 1} stores that element's
            // value and not the raw table.
            return value.Type != DataType.Table
                ? TrySetIndex(script, obj, indexName, value)
                : TrySetIndex(script, obj, indexName, value.ToObjectElement().ToDynValue());
        }

        public DataElementInfo GetElement(string name)
        {
            // Null-conditional access gives null when there is no data or no element list.
            return Value?.Elements?[name];
        }

        public void AddOrIgnoreElement(DataElementInfo element)
        {
            if (element == null)
            {
                return;
            }

            Value?.AddOrIgnore(element);
        }

        public void AddOrUpdateElement(DataElementInfo element)
        {
            if (element == null)
            {
                return;
            }

            Value?.AddOrUpdate(element);
        }

        [MoonSharpVisible(true)]
        public void SuppressRefreshedEventFor(string name)
        {
        }
        [MoonSharpVisible(true)]
        public void ActivateRefreshedEventFor(string name)
        {
        }

        [MoonSharpVisible(true)]
        public void ReportChangesFor(string name)
        {
        }

        [MoonSharpVisible(true)]
        public void ReportChangesFor(string name, bool raiseRefreshedEvent)
        {
        }

        [MoonSharpVisible(true)]
        public bool IsString(string name)
        {
            // Type test on the element looked up by name; a null lookup result gives false.
            return Value.Elements[name] is ObdenixStringElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool IsNumber(string name)
        {
            return Value.Elements[name] is ObdenixNumberElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool IsBoolean(string name)
        {
            return Value.Elements[name] is ObdenixBooleanElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool IsList(string name)
        {
            return Value.Elements[name] is ListElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool IsReloadableList(string name)
        {
            return Value.Elements[name] is ReloadableListElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool IsUriBasedReloadableList(string name)
        {
            return Value.Elements[name] is UriBasedReloadableListElementInfo;
        }

        [MoonSharpVisible(true)]
        public bool Exists(string name)
        {
            return Value.Elements[name] != null;
        }

        [MoonSharpVisible(true)]
        public bool AddOrUpdate(string name, object value)
        {
            var element = DataElementInfo.Create(name, value);
            // The member is added only when the DataInfo reports a change, so the element list and
            // the member table stay in step.
            if (Value.AddOrUpdate(element))
            {
                AddMember(element.Name, element.ToMemberDescriptor(element.Name));
                return true;
            }

            return false;
        }

        [MoonSharpVisible(true)]
        public bool AddOrIgnore(string name, object value)
        {
            var element = DataElementInfo.Create(name, value);
            if (Value.AddOrIgnore(element))
            {
                AddMember(element.Name, element.ToMemberDescriptor(element.Name));
                return true;
            }

            return false;
        }

        [MoonSharpVisible(true)]
        public bool Remove(string name)
        {
            // Remove gives the removed element or null; the member is dropped only when an element
            // was actually removed.
            if (Value.Remove(name) != null)
            {
                RemoveMember(name);
                return true;
            }

            return false;
        }

        [MoonSharpVisible(true)]
        public QueryListElementUserData CreateQuery()
        {
            return CreateQuery("Dataflow1");
        }

        [MoonSharpVisible(true)]
        public QueryListElementUserData CreateQuery(string name)
        {
            // A blank name falls back to Dataflow1. CreateUniqueName then avoids the names of all
            // named elements, so a new name is produced when Dataflow1 is taken.
            name = name.IsNullOrWhiteSpace() ? "Dataflow1" : name;
            name = NameHelper.CreateUniqueName(name, Value.Elements.Where(e => !e.Name.IsNullOrEmpty()).Select(e => e.Name).ToArray());
            // The new query element is wrapped but not added to the DataInfo here.
            return new QueryListElementUserData(QueryListElementInfo.Create(name));
        }

        [MoonSharpUserDataMetamethod("__pairs")]
        [MoonSharpUserDataMetamethod("__ipairs")]
        public IEnumerator Pairs()
        {
            // Each step yields a (name, value) tuple, the pair a Lua pairs loop receives; __ipairs
            // gets the same name-keyed pairs.
            foreach (var element in Value.Elements)
            {
                yield return DynValue.NewTuple(DynValue.NewString(element.Name), element.ToDynValue());
            }
        }
    }
}
