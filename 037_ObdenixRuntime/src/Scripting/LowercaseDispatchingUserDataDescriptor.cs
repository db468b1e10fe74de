/*
 * Copies the members and meta members of an existing dispatching descriptor and retries failed
 * lookups and assignments through GetOrDefaultIfLowercasedKey. Reads, writes and string conversion
 * run inside DispatcherHelper.Run. Index and SetIndex try the base first, then the lowercase path,
 * then the Unknown hooks. Subclasses can override the special-case hooks to substitute a member
 * descriptor or a value.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
	public class LowercaseDispatchingUserDataDescriptor : DispatchingUserDataDescriptor
	{
		public LowercaseDispatchingUserDataDescriptor(DispatchingUserDataDescriptor descriptor)
			: base(descriptor.Type, descriptor.FriendlyName)
		{
			// Copying keeps every member of the source descriptor reachable under its original key
			// before any fallback is tried.
			descriptor.Members.ForEach(delegate(KeyValuePair<string, IMemberDescriptor> m)
			{
				AddMember(m.Key, m.Value);
			});
			descriptor.MetaMembers.ForEach(delegate(KeyValuePair<string, IMemberDescriptor> m)
			{
				AddMetaMember(m.Key, m.Value);
			});
		}

		public override string AsString(object obj)
		{
			return DispatcherHelper.Run(() => base.AsString(obj));
		}

		public override DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
		{
			// A null result means the base found no member, and only then are the fallbacks tried.
			DynValue dynValue = DispatcherHelper.Run(() => base.Index(script, obj, index, isDirectIndexing));
			if (dynValue == null)
			{
				// A tuple index is reduced to its first value, and non-string keys get no
				// fallback.
				index = index.ToScalar();
				if (index.Type != DataType.String)
				{
					return null;
				}
				dynValue = TryIndexLowercase(script, obj, index.String);
				if (dynValue == null)
				{
					// Last resort, which returns null here, so an unmatched name stays unresolved
					// unless a subclass overrides it.
					dynValue = TryIndexUnknown(script, this, index.String);
				}
			}
			return dynValue;
		}

		protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
		{
			IMemberDescriptor memberDescriptor = base.Members.GetOrDefaultIfLowercasedKey(indexName);
			// The hook may swap in another descriptor, for example for a name with no member,
			// before the value is read.
			if (TryHandleIndexSpecialCase(script, obj, indexName, memberDescriptor, out var newDescriptor))
			{
				memberDescriptor = newDescriptor;
			}
			if (memberDescriptor != null)
			{
				DynValue value = DispatcherHelper.Run(() => memberDescriptor.GetValue(script, obj));
				// The hook may replace the value that was read.
				if (TryHandleIndexValueSpecialCase(script, obj, indexName, memberDescriptor, value, out var newValue))
				{
					value = newValue;
				}
				return value;
			}
			return null;
		}

		protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
		{
			return null;
		}

		public override bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
		{
			bool isSet;
			// The base may throw for an unmatched name instead of returning false, so the retry
			// also happens in the catch block.
			try
			{
				isSet = DispatcherHelper.Run(() => base.SetIndex(script, obj, index, value, isDirectIndexing));
			}
			catch (ScriptRuntimeException)
			{
				DynValue dynValue = index.ToScalar();
				// In this path the name is lowercased before the retry, and if that also fails the
				// original exception is rethrown.
				if (dynValue.Type == DataType.String && TrySetIndexLowercase(script, obj, dynValue.String.ToLowerInvariant(), value))
				{
					return true;
				}
				throw;
			}
			// A false return takes the same fallback chain as the getter, but without lowercasing
			// the name first.
			if (!isSet)
			{
				index = index.ToScalar();
				if (index.Type != DataType.String)
				{
					return false;
				}
				isSet = TrySetIndexLowercase(script, obj, index.String, value);
				if (!isSet)
				{
					isSet = TrySetIndexUnknown(script, this, index.String, value);
				}
			}
			return isSet;
		}

		protected virtual bool TrySetIndexLowercase(Script script, object obj, string indexName, DynValue value)
		{
			IMemberDescriptor memberDescriptor = base.Members.GetOrDefaultIfLowercasedKey(indexName);
			// The hook can change both the descriptor and the value to assign.
			if (TryHandleSetIndexSpecialCase(script, obj, indexName, value, memberDescriptor, out var newDescriptor, out var newValue))
			{
				memberDescriptor = newDescriptor;
				value = newValue;
			}
			if (memberDescriptor != null)
			{
				return DispatcherHelper.Run(delegate
				{
					memberDescriptor.SetValue(script, obj, value);
					return true;
				});
			}
			return false;
		}

		protected virtual bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
		{
			return false;
		}

		/// <summary>
		/// The default hooks change nothing; returning false keeps the looked-up descriptor or
		/// value.
		/// </summary>
		protected virtual bool TryHandleIndexSpecialCase(Script script, object obj, string indexName, IMemberDescriptor descriptor, out IMemberDescriptor newDescriptor)
		{
			newDescriptor = null;
			return false;
		}

		protected virtual bool TryHandleIndexValueSpecialCase(Script script, object obj, string indexName, IMemberDescriptor descriptor, DynValue value, out DynValue newValue)
		{
			newValue = null;
			return false;
		}

		protected virtual bool TryHandleSetIndexSpecialCase(Script script, object obj, string indexName, DynValue value, IMemberDescriptor descriptor, out IMemberDescriptor newDescriptor, out DynValue newValue)
		{
			newDescriptor = null;
			newValue = null;
			return false;
		}
	}
}
