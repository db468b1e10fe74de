using System;
using System.Collections.Concurrent;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>Run-time figures of one script function.</summary>
    public class FunctionLoadStats
    {
        public int ExecutionCount { get; internal set; }

        public TimeSpan AverageLoadingTime { get; internal set; }

        public TimeSpan LastReloadLoadingTime { get; internal set; }

        public DateTime LastReload { get; internal set; }
    }

    /// <summary>Collects how long each script function took, for the data debugger.</summary>
    public static class FunctionStatsManager
    {
        private static readonly ConcurrentDictionary<string, FunctionLoadStats> _stats = new(StringComparer.Ordinal);

        public static void LogExecution(string funcName, TimeSpan duration)
        {
            if (string.IsNullOrEmpty(funcName))
            {
                return;
            }

            var stats = _stats.GetOrAdd(funcName, _ => new FunctionLoadStats());
            lock (stats)
            {
                stats.ExecutionCount++;
                stats.AverageLoadingTime += (duration - stats.AverageLoadingTime) / stats.ExecutionCount;
                stats.LastReloadLoadingTime = duration;
                stats.LastReload = DateTime.Now;
            }
        }

        /// <summary>The figures of the function, or null when it never ran.</summary>
        public static FunctionLoadStats GetStatsByFunctionName(string funcName)
            => funcName != null && _stats.TryGetValue(funcName, out var stats) ? stats : null;
    }
}
