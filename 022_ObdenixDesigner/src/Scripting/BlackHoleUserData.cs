/*
 * Acts as a sink object for scripts: every unknown name or numeric index yields the same shared
 * instance, so chains of lookups never fail, while a "count" lookup in any letter case yields 0.
 */
using System;
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    internal class BlackHoleUserData : ComplexElementUserData<object>
    {
        public BlackHoleUserData()
            : base(1017)
        {
        }

        protected static DynValue Instance { get; } = UserData.Create(new BlackHoleUserData());

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            if (indexName.Equals("count", StringComparison.OrdinalIgnoreCase))
            {
                return DynValue.NewNumber(0);
            }

            return Instance;
        }

        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            return Instance;
        }
    }
}
