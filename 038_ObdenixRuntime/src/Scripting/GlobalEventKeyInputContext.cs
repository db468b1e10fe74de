/*
 * Holds the text of one key input event, set once in the constructor.
 */
using MoonSharp.Interpreter.Interop;


namespace Obdenix.Runtime.Scripting
{

    internal class GlobalEventKeyInputContext
    {
        public string Text { get; }

        public GlobalEventKeyInputContext(string text)
        {
            Text = text;
        }

    }
}
