/*
 * Wraps a Timer for scripts with a read-only IsEnabled, plus Start and Stop methods that hand the
 * timer to the current RuntimePage's ViewerEngine as a global timer instead of acting on it
 * directly.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    
    internal class TimerUserData : DynamicUserData<Timer>
    {
        [MoonSharpVisible(true)]
        public bool IsEnabled
        {
            get
            {
                return Value.IsEnabled;
            }
        }

        public TimerUserData(Timer timer)
            : base(timer)
        {
        }

        [MoonSharpVisible(true)]
        public void Start()
        {
            RuntimePage.Current.ViewerEngine.StartGlobalTimer(Value);
        }

        [MoonSharpVisible(true)]
        public void Stop()
        {
            RuntimePage.Current.ViewerEngine.StopGlobalTimer(Value);
        }

    }

}
