/*
 * Exposes a Clear method on a wrapped drawing area to MoonSharp scripts, running it through
 * DispatcherHelper.Run and doing nothing when no control is wrapped.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting.Descriptors
{
    internal class DrawingAreaUserData : ComplexControlUserData<ObdenixDrawingArea>
    {
        public DrawingAreaUserData(ObdenixDrawingArea value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void Clear()
        {
            DispatcherHelper.Run(() =>
            {
                Value?.Clear();
            });
        }
    }
}
