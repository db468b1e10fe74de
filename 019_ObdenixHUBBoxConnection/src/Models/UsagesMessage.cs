/*
 * One hardware sample from a box, holding CPU, RAM and per-interface byte counters. The runtime
 * subtracts the previous sample from it to get network throughput.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.HUB.BoxConnection.Models;

public class UsagesMessage : UsagesBaseMessage
{
    public override UsagesMessageType MessageType => UsagesMessageType.Usage;
    public float UsedCpuInPercent { get; set; }
    public List<EthernetUsage> EthernetUsages { get; set; } = new();
    public float UsedRamMemoryInMb { get; set; }
    public DateTime UsageRetrievedTime { get; set; }
    public float TotalRamMemoryInMb { get; set; }
}
