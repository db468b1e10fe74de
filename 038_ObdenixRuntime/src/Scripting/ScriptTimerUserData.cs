using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [Obsolete]
    internal class ScriptTimerContext
    {
    }

    [Obsolete]
    internal class ScriptTimerUserData : ComplexElementUserData<ScriptTimerContext>
    {
        protected Closure Callback { get; set; }
        protected DispatcherTimer Timer { get; set; }

        [MoonSharpVisible(true)]
        public double Interval { get; protected set; }

        [MoonSharpVisible(true)]
        public bool IsStarted { get; protected set; }

        /// <summary>
        /// <see cref="ScriptTimerUserData"/> initializer.
        /// </summary>
        /// <param name="interval">The time in milliseconds between two callback executions.</param>
        /// <param name="callback">The function to execute every tick.</param>
        public ScriptTimerUserData(double interval, Closure callback) : base(new ScriptTimerContext())
        {
            // Intervals under 500 ms are raised to 500, e.g. 100 becomes 500.
            Interval = interval < 500 ? 500 : interval;
            Callback = callback.GetOrThrowIfNull(nameof(callback));
        }

        /// <summary>
        /// Sets the function for the timer to execute.
        /// </summary>
        /// <param name="callback">The function to set.</param>
        [MoonSharpVisible(true)]
        public void SetCallback(Closure callback)
        {
            if (callback != null)
                Callback = callback;
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Start()
        {
            // The timer is built once. Changing Interval after the first Start has no effect on
            // it.
            if (Timer == null)
            {
                Timer = new DispatcherTimer();
                Timer.Tick += OnTimerTick;
                Timer.Interval = TimeSpan.FromMilliseconds(Interval);
            }

            Timer.Start();

            IsStarted = true;
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Stop()
        {
            if (Timer != null)
                Timer.Stop();

            IsStarted = false;
        }

        /// <summary>
        /// async void: exceptions from the callback are not observed by the caller.
        /// </summary>
        protected virtual async void OnTimerTick(object sender, object e)
        {
            if (Callback != null)
                await ScriptHelper.EvalFuncAsync(Callback).ConfigureAwait(false);
        }
    }
}
