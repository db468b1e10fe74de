/*
 * Lua user data that tolerates any use without holding values. It wraps null and reports Count as
 * Int32.MaxValue. It answers every unknown name or numeric index with an empty string, reports
 * every assignment as successful while storing nothing, and iterates as one Name/Value pair.
 */
using System;
using System.Collections;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpUserData]
    internal class TablePassThroughUserData : ComplexElementUserData<Object>
    {
        [MoonSharpVisible(true)]
        public int Count => Int32.MaxValue;
        
        public TablePassThroughUserData() : base(null)
        {
        }

        protected override DynValue TryIndexUnknown(Script script, Object obj, string indexName)
        {
            return DynValue.NewString(String.Empty);
        }

        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            return DynValue.NewString(String.Empty);
        }

        protected override bool TrySetIndex(Script script, Object obj, string indexName, DynValue value)
        {
            return true;
        }

        protected override bool TrySetIndexUnknown(Script script, Object obj, string indexName, DynValue value)
        {
            return true;
        }
        
        public override IEnumerator Pairs()
        {
            // Pairs yields a single tuple, key "Name" and value "Value", however the object was
            // read or written before.
            yield return DynValue.NewTuple(DynValue.NewString("Name"), DynValue.NewString("Value"));
        }
    }
}
