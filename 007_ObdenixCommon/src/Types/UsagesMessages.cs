/*
 * Defines the messages that derive from UsagesBaseMessage, each overriding MessageType so a
 * receiver can tell usage samples, log batches and authentication replies apart.
 */
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;

namespace Obdenix.Common.Types
{
    public class UsagesMessage : UsagesBaseMessage
    {
        public override UsagesMessageType MessageType => UsagesMessageType.Usage;
        public float UsedCpuInPercent { get; set; }
        public float UsedRamMemoryInMb { get; set; }
        public DateTime UsageRetrievedTime { get; set; }
        public float TotalRamMemoryInMb { get; set; }
        /// <summary>
        /// Starts as an empty list so per-interface byte counts can be added without a null check;
        /// Logs below has no default.
        /// </summary>
        public List<EthernetUsage> EthernetUsages { get; set; } = new List<EthernetUsage>();
    }

    public class LogMessage : UsagesBaseMessage
    {
        public override UsagesMessageType MessageType => UsagesMessageType.Log;

        public List<LogEntry> Logs { get; set; }
    }

    public class AuthenticationResponseMessage : UsagesBaseMessage
    {
        public override UsagesMessageType MessageType => UsagesMessageType.Authentication;

        public bool IsAuthenticated { get; set; }
    }

    public class EthernetUsage
    {
        public string Description { get; set; }
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
    }
}
