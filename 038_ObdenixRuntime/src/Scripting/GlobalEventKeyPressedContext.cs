/*
 * Holds the modifier and key of a key press, fixed at construction, plus a Handled flag that stays
 * writable and starts false.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
   
    internal class GlobalEventKeyPressedContext
    {
        public VKeyModifiers Modifier { get; }

        public VKeys Key { get; }

        public bool Handled { get; set; } = false;

        public GlobalEventKeyPressedContext(VKeyModifiers modifier, VKeys key)
        {
            Modifier = modifier;
            Key = key;
        }

    }
}
