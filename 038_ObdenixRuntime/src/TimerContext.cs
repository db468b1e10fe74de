namespace Obdenix.Runtime
{
	/// <summary>
	/// Context of a timer. (Passed to timer scripts.)
	/// </summary>
	internal class TimerContext
	{
		public string Name { get; }
		public int CurrentRunCount { get; }

		/// <summary>
		/// A null name becomes empty, so timer scripts always receive a string.
		/// </summary>
		public TimerContext(string name, int currentRunCount)
		{
			Name = name ?? string.Empty;
			CurrentRunCount = currentRunCount;
		}
	}
}
