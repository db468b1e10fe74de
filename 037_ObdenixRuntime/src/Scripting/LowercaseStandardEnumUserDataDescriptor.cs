/*
 * Rebuilds an enum descriptor for the same type and friendly name and adds a fallback lookup. When
 * the base finds no member for a string key, the name is retried through
 * GetOrDefaultIfLowercasedKey and then TryIndexUnknown, which returns null here.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class LowercaseStandardEnumUserDataDescriptor : StandardEnumUserDataDescriptor
	{
		public LowercaseStandardEnumUserDataDescriptor(StandardEnumUserDataDescriptor descriptor)
			: base(descriptor.Type, descriptor.FriendlyName, null, null, null)
		{
		}

		public override DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
		{
			DynValue dynValue = base.Index(script, obj, index, isDirectIndexing);
			if (dynValue == null)
			{
				index = index.ToScalar();
				if (index.Type != DataType.String)
				{
					return null;
				}
				dynValue = TryIndexLowercase(script, obj, index.String);
				if (dynValue == null)
				{
					dynValue = TryIndexUnknown(script, this, index.String);
				}
			}
			return dynValue;
		}

		protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
		{
			// With no match the null-conditional yields null, which leaves the index unresolved.
			return base.Members.GetOrDefaultIfLowercasedKey(indexName)?.GetValue(script, obj);
		}

		protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
		{
			return null;
		}
	}
}
