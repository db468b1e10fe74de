/*
 * Turns custom list objects and collections into MoonSharp values: a non-null value becomes a Lua
 * table through ToTable with the optional script, and otherwise the value is wrapped as user data.
 */
using MoonSharp.Interpreter;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Scripting;
using Obdenix.Runtime.Web.Core;

namespace Obdenix.Runtime.Scripting
{
    internal static class ObjectExtensions
    {
        public static DynValue ToDynValue(this CustomListObjectElement value, Script script = null)
        {
            if (value is not null)
            {
                return value.ToTable(script);
            }
            return UserData.Create(value);
        }

        public static DynValue ToDynValue(this CustomListObjectElementCollection value, Script script = null)
        {
            if (value is not null)
            {
                return value.ToTable(script);
            }
            return UserData.Create(value);
        }
    }
}
