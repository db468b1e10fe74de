namespace Obdenix.Runtime
{
    internal enum TimerModes
    {
        /// <summary>
        /// Once runs a single time and Endless repeats.
        /// </summary>
        Once,
        Endless,
        OnSchedule,
        Manual,
    }
}
