namespace Obdenix.Designer.Scripting.Mocks
{
    internal class TimerContext
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; } = string.Empty;

        /// <summary>
        /// Gets the current run count.
        /// </summary>
        public int CurrentRunCount { get; } = 1;
    }
}
