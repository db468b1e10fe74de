/*
 * Holds one sample of a box's CPU, RAM and network throughput with the time it was taken.
 */
using System;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxHardwareUsage
    {
        public float UsedCpuInPercent { get; set; }
        public DateTime UsageRetrievedTime { get; set; }
        public double SendKbpsInternet { get; set; }
        public double ReceivedKbpsInternet { get; set; }
        public double SendKbpsWiFi { get; set; }
        public double ReceivedKbpsWiFi { get; set; }
        /// <summary>
        /// Both RAM values are in megabytes, so used over total gives the fraction, e.g. 512 / 2048
        /// = 0.25.
        /// </summary>
        public float UsedRamMemoryInMb { get; set; }
        public float TotalRamMemoryInMb { get; set; }
    }
}
