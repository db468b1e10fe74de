/*
 * Exposes a timer context's name and run count to scripts. When no context is wrapped, the name
 * falls back to an empty string and the run count to -1.
 */
namespace Obdenix.Runtime.Scripting
{
    internal class TimerContextUserData : ComplexElementUserData<TimerContext>
    {
        public TimerContextUserData(TimerContext value)
            : base(value)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public string Name => Value?.Name ?? string.Empty;

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public int CurrentRunCount => Value?.CurrentRunCount ?? -1;

    }
}
