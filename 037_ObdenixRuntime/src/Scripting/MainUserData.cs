/*
 * Exposes a Data object to scripts as a dynamic object whose members are its named elements. The
 * constructor registers a member descriptor for each existing element. Assigning to an unknown
 * name creates a new member, and AddOrUpdate, AddOrIgnore and Remove keep the members in step with
 * the element collection. Type checks, refresh-event controls, query creation and pairs iteration
 * are also visible to scripts.
 */
using System.Collections;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix;
using Obdenix.Common.Helpers;

namespace Obdenix.Runtime.Scripting
{
	public class MainUserData : DynamicUserData<Data>, IDataElementProvider
	{
		public MainUserData(Data data)
			: base(data)
		{
			foreach (DataElement item in base.Value.Elements)
			{
				AddMember(item.Name, item.ToMemberDescriptor(item.Name));
			}
		}

		protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
		{
			// A value that cannot become a member descriptor raises a script error, so the member
			// is added only for convertible values.
			IMemberDescriptor newMemberDescriptor = value.ToMemberDescriptor(indexName).GetOrThrowIfNull<IMemberDescriptor, ScriptRuntimeException>("Unable to assign value to new data element.");
			AddMember(indexName, newMemberDescriptor);
			// Non-userdata values are assigned as they are, while userdata values are first
			// converted to an object element's script value.
			if (value.Type != DataType.UserData)
			{
				return TrySetIndex(script, obj, indexName, value);
			}
			DynValue elementValue = value.ToObjectElement().ToDynValue();
			return TrySetIndex(script, obj, indexName, elementValue);
		}

		public DataElement GetElement(string name)
		{
			// Yields null when Value or its element collection is null.
			return base.Value?.Elements?[name];
		}

		public void AddOrIgnoreElement(DataElement element)
		{
			// Null elements are ignored, and nothing happens while Value is null.
			if (element != null)
			{
				base.Value?.AddOrIgnore(element);
			}
		}

		public void AddOrUpdateElement(DataElement element)
		{
			if (element != null)
			{
				base.Value?.AddOrUpdate(element);
			}
		}

		[MoonSharpVisible(true)]
		public void SuppressRefreshedEventFor(string name)
		{
			base.Value?.SuppressRefreshedEventFor(name);
		}

		[MoonSharpVisible(true)]
		public void ActivateRefreshedEventFor(string name)
		{
			base.Value?.ActivateRefreshedEventFor(name);
		}

		[MoonSharpVisible(true)]
		public void ReportChangesFor(string name)
		{
			ReportChangesFor(name, raiseRefreshedEvent: false);
		}

		[MoonSharpVisible(true)]
		public void ReportChangesFor(string name, bool raiseRefreshedEvent)
		{
			base.Value?.ReportChangesFor(name, raiseRefreshedEvent);
		}

		[MoonSharpVisible(true)]
		public bool IsString(string name)
		{
			// If the indexer yields null for the name, this check and the other type checks return
			// false.
			return base.Value[name] is StringElement;
		}

		[MoonSharpVisible(true)]
		public bool IsNumber(string name)
		{
			return base.Value[name] is NumberElement;
		}

		[MoonSharpVisible(true)]
		public bool IsBoolean(string name)
		{
			return base.Value[name] is BooleanElement;
		}

		[MoonSharpVisible(true)]
		public bool IsList(string name)
		{
			return base.Value[name] is ListElement;
		}

		[MoonSharpVisible(true)]
		public bool IsReloadableList(string name)
		{
			return base.Value[name] is ReloadableListElement;
		}

		[MoonSharpVisible(true)]
		public bool IsUriBasedReloadableList(string name)
		{
			return base.Value[name] is UriBasedReloadableListElement;
		}

		[MoonSharpVisible(true)]
		public bool Exists(string name)
		{
			return base.Value[name] != null;
		}

		[MoonSharpVisible(true)]
		public bool AddOrUpdate(string name, object value)
		{
			DataElement dataElement = DataElement.Create(name, value);
			// The member is registered only when the collection reports a change, so the
			// script-visible members follow the data.
			if (base.Value.AddOrUpdate(dataElement))
			{
				AddMember(dataElement.Name, dataElement.ToMemberDescriptor(dataElement.Name));
				return true;
			}
			return false;
		}

		[MoonSharpVisible(true)]
		public bool AddOrIgnore(string name, object value)
		{
			DataElement dataElement = DataElement.Create(name, value);
			if (base.Value.AddOrIgnore(dataElement))
			{
				AddMember(dataElement.Name, dataElement.ToMemberDescriptor(dataElement.Name));
				return true;
			}
			return false;
		}

		[MoonSharpVisible(true)]
		public bool Remove(string name)
		{
			// The member is removed only if an element was actually removed.
			if (base.Value.Remove(name) != null)
			{
				RemoveMember(name);
				return true;
			}
			return false;
		}

		[MoonSharpVisible(true)]
		public QueryListElementUserData CreateQuery()
		{
			return CreateQuery("Query1");
		}

		[MoonSharpVisible(true)]
		public QueryListElementUserData CreateQuery(string name)
		{
			// Blank or whitespace names fall back to Query1. The name is then made unique against
			// the names of existing elements, ignoring unnamed ones.
			name = (name.IsNotNullOrWhiteSpace() ? name : "Query1");
			name = Obdenix.Common.Helpers.NameHelper.CreateUniqueName(name, (from e in base.Value.Elements.Where((DataElement e) => e.Name.IsNotNullOrEmpty())
				select e.Name).ToArray());
			return new QueryListElementUserData(QueryListElement.Create(name));
		}

		/// <summary>
		/// Both pairs and ipairs walk the elements in collection order and yield name and value
		/// pairs, so ipairs also receives string keys.
		/// </summary>
		[MoonSharpUserDataMetamethod("__pairs")]
		[MoonSharpUserDataMetamethod("__ipairs")]
		public IEnumerator Pairs()
		{
			foreach (DataElement element in base.Value.Elements)
			{
				yield return DynValue.NewTuple(DynValue.NewString(element.Name), element.ToDynValue());
			}
		}
	}
}
