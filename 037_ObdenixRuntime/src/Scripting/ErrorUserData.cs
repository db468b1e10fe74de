/*
 * Exposes an Error's Type and Message to scripts as read-only properties; Code and StackTrace stay
 * hidden.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class ErrorUserData : ComplexElementUserData<Error>
    {
        [MoonSharpVisible(true)]
        public string Type => Value.Type;

        [MoonSharpVisible(true)]
        public string Message => Value.Message;

        public ErrorUserData(Error value) : base(value)
        {
        }
    }
}
