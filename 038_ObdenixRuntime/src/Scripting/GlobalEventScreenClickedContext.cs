/*
 * Holds the X and Y integer coordinates of a screen click, both fixed at construction.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    
    internal class GlobalEventScreenClickedContext
    {
        public int X { get; }

        public int Y { get; }

        public GlobalEventScreenClickedContext(int x, int y)
        {
            X = x;
            Y = y;
        }

    }
}
