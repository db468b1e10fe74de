namespace Obdenix.Runtime
{
    internal static class Constants
    {
        /// <summary>
        /// Timeout in seconds used where a quick answer is expected; 4 means a call gives up after
        /// four seconds.
        /// </summary>
        public const int TimeoutInSecondsShortPeriod = 4;

        /// <summary>
        /// TCP/IP port for the edge management interface.
        /// </summary>
        public const int EdgeManagementPort = 40404;

        /// <summary>
        /// TCP/IP port for the edge data exchange interface.
        /// </summary>
        public const int EdgeDataPort = 40406;
    }
}
