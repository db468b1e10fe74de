/*
 * Converts a collection of custom list object elements into a Lua table for MoonSharp scripts.
 * Each element is converted by its own ToTable call.
 */
using MoonSharp.Interpreter;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Web.Core;

namespace Obdenix.Runtime.Scripting
{
    internal static partial class CustomListExtensions
    {
        public static DynValue ToTable(this CustomListObjectElementCollection collectionElement, Script script)
        {
            var dynTable = DynValue.NewTable(script);

            // A null collection still yields an empty table, never nil.
            if (collectionElement != null)
            {
                // Lua arrays start at 1, so the first element goes to key 1, the second to key 2,
                // and so on.
                var index = 1;
                foreach (var element in collectionElement)
                {
                    var elementDynTable = element.ToTable(script);
                    dynTable.Table.Set(index++, elementDynTable);
                }
            }

            return dynTable;
        }
    }
}
