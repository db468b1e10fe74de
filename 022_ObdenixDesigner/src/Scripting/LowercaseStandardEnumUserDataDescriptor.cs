/*
 * Wraps a MoonSharp enum descriptor so scripts can reach enum values by a lower-cased name too.
 * Only the type and friendly name are taken from the given descriptor; members are not copied.
 * Indexing tries the base lookup first. For string keys it then tries the lower-cased match, then
 * an overridable hook that returns null here.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

namespace Obdenix.Designer.Scripting
{
    internal class LowercaseStandardEnumUserDataDescriptor : StandardEnumUserDataDescriptor
    {
        public LowercaseStandardEnumUserDataDescriptor(StandardEnumUserDataDescriptor descriptor)
            : base(descriptor.Type, descriptor.FriendlyName)
        {
        }

        public override DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            DynValue result = base.Index(script, obj, index, isDirectIndexing);
            if (result == null)
            {
                index = index.ToScalar();
                if (index.Type != DataType.String)
                {
                    return null;
                }

                result = TryIndexLowercase(script, obj, index.String);

                if (result == null)
                {
                    // As in the dispatching variant, the hook gets the descriptor itself as its
                    // object.
                    result = TryIndexUnknown(script, this, index.String);
                }
            }

            return result;
        }

        protected virtual DynValue TryIndexLowercase(Script script, object obj, string indexName)
        {
            return Members.GetOrDefaultIfLowercasedKey(indexName)?.GetValue(script, obj);
        }

        protected virtual DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return null;
        }
    }
}
