/*
 * Copies an existing MoonSharp dispatching descriptor and widens its member lookup to lower-cased
 * names. A read or write first tries the base lookup. When that fails and the key is a string, it
 * tries the lower-cased member match, then the overridable unknown-member hook. For reads on a
 * FrameworkElementMock owner with direct indexing, the owner's own direct index is the last step.
 * Subclasses override the Try hooks to answer names that are not in the member table.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting
{
    internal class LowercaseDispatchingUserDataDescriptor : DispatchingUserDataDescriptor
    {
        public LowercaseDispatchingUserDataDescriptor(DispatchingUserDataDescriptor descriptor)
            : base(descriptor.Type, descriptor.FriendlyName)
        {
            // All members and meta-members come from the source descriptor, so this instance
            // answers everything the original did before its own fallbacks run.
            descriptor.Members.ForEach(m => AddMember(m.Key, m.Value));
            descriptor.MetaMembers.ForEach(m => AddMetaMember(m.Key, m.Value));
        }

        public override DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            var result = base.Index(script, obj, index, isDirectIndexing);
            if (result == null)
            {
                // ToScalar takes the first value of a tuple key; any non-string key ends the
                // search with null.
                index = index.ToScalar();
                if (index.Type != DataType.String)
                {
                    return null;
                }

                result = TryIndexLowercase(script, obj, index.String);

                if (result == null)
                {
                    // The descriptor itself, not obj, is passed as the object, so overrides
                    // receive this instance.
                    result = TryIndexUnknown(script, this, index.String);
                }

                // Only a direct index on a FrameworkElementMock reaches the owner's own lookup,
                // and only after all other fallbacks return null.
                if (result == null && obj is FrameworkElementMock owner && isDirectIndexing)
                {
                    result = owner.GetDirectIndex(script, index.String);
                }
            }

            return result;
        }

        protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
        {
            // A key not found by GetOrDefaultIfLowercasedKey gives null, which Index treats as not
            // found.
            return Members.GetOrDefaultIfLowercasedKey(indexName)?.GetValue(script, obj);
        }

        protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return null;
        }

        public override bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            var result = base.SetIndex(script, obj, index, value, isDirectIndexing);
            if (!result)
            {
                index = index.ToScalar();
                if (index.Type != DataType.String)
                {
                    return false;
                }

                result = TrySetIndexLowercase(script, obj, index.String, value);
                if (!result)
                {
                    // Writes keep the same order as reads: base, lower-cased member, then the
                    // unknown hook, which refuses by default.
                    result = TrySetIndexUnknown(script, this, index.String, value);
                }
            }

            return result;
        }

        protected virtual bool TrySetIndexLowercase(Script script, object obj, string indexName, DynValue value)
        {
            var member = Members.GetOrDefaultIfLowercasedKey(indexName);
            if (member != null)
            {
                member.SetValue(script, obj, value);
                return true;
            }

            return false;
        }

        protected virtual bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            return false;
        }
    }
}
