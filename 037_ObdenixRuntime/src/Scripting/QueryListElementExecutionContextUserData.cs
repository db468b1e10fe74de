/*
 * Shows scripts the ID and parameter dictionary of a query list execution context, read directly
 * from the wrapped context.
 */
using MoonSharp.Interpreter.Interop;
using System.Collections.Generic;

namespace Obdenix.Runtime.Scripting
{
    public class QueryListElementExecutionContextUserData : DynamicUserData<QueryListElementExecutionContext>
    {
        [MoonSharpVisible(true)]
        public string ID => Value.ID;
        [MoonSharpVisible(true)]
        public Dictionary<string, object> Parameters => Value.Parameters;

        public QueryListElementExecutionContextUserData(QueryListElementExecutionContext context): base(context)
        { }
    }
}
