/*
 * Maps runtime data elements to the MoonSharp user-data objects and member descriptors that expose
 * them to scripts. Each method tests the element's concrete type and throws if the element is
 * null. When no type matches it returns null, so callers must treat null as meaning the element is
 * not supported.
 */
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
	internal static class DataDescriptorHelper
	{
		/// <summary>
		/// listElementUserData is not read here; only a RuntimeElement yields a value.
		/// </summary>
		public static DynValue ToDynValue(DataElement element, IListElementUserData listElementUserData)
		{
			element.ThrowIfNull(nameof(element));

			if (element is RuntimeElement runtimeElement)
			{
				return UserData.Create(new RuntimeElementUserData(runtimeElement));
			}

			// No match
			return null;
		}

		/// <summary>
		/// The name is passed on to the descriptor, while isReadOnly is not used.
		/// </summary>
		public static IMemberDescriptor ToMemberDescriptor(DataElement element, string name, bool isReadOnly)
		{
			element.ThrowIfNull(nameof(element));

			if (element is RuntimeElement)
			{
				return new RuntimeElementDescriptor(name);
			}

			// No match
			return null;
		}

		public static object ToListUserData(DataElement element)
		{
			element.ThrowIfNull(nameof(element));

			if (element is CustomListElement)
			{
				return new CustomListElementUserData((CustomListElement)element);
			}

			// No match
			return null;
		}

		public static IMemberDescriptor ToListMemberDescriptor(DataElement element, string name)
		{
			element.ThrowIfNull(nameof(element));

			// ObdenixHUBDsListElement is tested first, so it takes this branch even if it is also
			// a CustomListElement.
			if (element is ObdenixHUBDsListElement)
			{
				return new ObdenixHUBDsListElementDescriptor(name);
			}

			if (element is CustomListElement)
			{
				return new CustomListElementDescriptor(name);
			}

			// No match
			return null;
		}

		/// <summary>
		/// Returns null whatever connection is passed.
		/// </summary>
		public static DynValue GetConnectionUserDataFromID(Connection connection)
		{
			// No match
			return null;
		}
	}
}
