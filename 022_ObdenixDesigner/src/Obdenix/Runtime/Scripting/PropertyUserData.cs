/*
 * Exposes Name and Value properties to Lua scripts through a user-data wrapper built with null
 * passed to its base; both properties always read as empty strings.
 */
using Obdenix.Designer.Scripting;

namespace Obdenix.Runtime.Scripting
{
    internal class PropertyUserData : ComplexElementUserData<object>
    {
        public PropertyUserData() : base(null)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisibleAttribute(true)]
        public string Name => string.Empty;

        [MoonSharp.Interpreter.Interop.MoonSharpVisibleAttribute(true)]
        public string Value => string.Empty;
    }
}
