using System;
using System.Collections.Generic;
using System.Linq;
using Wellano.Common;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// These overloads return null for null input. The list and collection overloads copy each
	/// element but always return a plain List, except for the NamedList overload, which returns a
	/// NamedList.
	/// </summary>
	internal static class Extensions
	{
		/// <summary>
		/// Returns a deep copy of the string by copying refering to string.Copy()
		/// </summary>
		public static string CopyDeep(this string str) => str == null ? null : string.Copy(str);

		/// <summary>
		/// Returns a deep copy of the given instance by calling <see cref="IDeepCopyable.ObjectCopyDeep"/>
		/// </summary>
		public static T CopyDeep<T>(this T deepCopyable) where T : IDeepCopyable => (T)deepCopyable.ObjectCopyDeep();

		/// <summary>
		/// Returns a deep copy of the list by copying each element into a new list
		/// </summary>
		public static IList<T> CopyDeep<T>(this IList<T> list) where T : IDeepCopyable
		{
			// The overloads are chosen at compile time, so a NamedList typed as IList yields a
			// List rather than a NamedList.
			if (list == null) return null;
			var length = list.Count;
			var result = new List<T>(length);
			for (var i = 0; i < length; i++)
				result.Add(list[i].CopyDeep());
			return result;
		}

		/// <summary>
		/// Returns a deep copy of the list by copying each element into a new list
		/// </summary>
		public static NamedList<T> CopyDeep<T>(this NamedList<T> list) where T : IDeepCopyable, IHasName
		{
			if (list == null) return null;
			var length = list.Count;
			var result = new NamedList<T>(length);
			for (var i = 0; i < length; i++)
				result.Add(list[i].CopyDeep());
			return result;
		}

		/// <summary>
		/// Returns a deep copy of the collection by copying each element into a new list
		/// </summary>
		public static ICollection<T> CopyDeep<T>(this ICollection<T> collection) where T : IDeepCopyable
		{
			if (collection == null) return null;
			var result = new List<T>(collection.Count);
			// The copy keeps the collection's enumeration order.
			foreach (var element in collection)
				result.Add(element.CopyDeep());
			return result;
		}
	}
}
