/*
 * Exposes a timer to scripts, wrapping a fresh ScriptTimerContext in ComplexElementUserData.
 * Scripts can read Interval and IsStarted, but only this class or a subclass can set them. The
 * constructor records the interval, and SetCallback, Start and Stop are the script-visible
 * controls.
 */
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    internal class ScriptTimerUserData : ComplexElementUserData<ScriptTimerContext>
    {
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public double Interval { get; protected set; }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool IsStarted { get; protected set; }

        public ScriptTimerUserData(double interval, Closure callback) : base (new ScriptTimerContext())
        {
            this.Interval = interval;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SetCallback(Closure callback)
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Start()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Stop()
        {
        }
    }
}
