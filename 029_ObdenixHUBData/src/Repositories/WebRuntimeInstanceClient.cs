/*
 * Plain data holders with no logic: one records a device's connection state and optional user, the
 * other pairs a device id with instance and project names.
 */
using System;
using Obdenix.HUB.Data.Common;

namespace Obdenix.HUB.Data.Repositories;
public class WebRuntimeInstanceClient
{
    public int DeviceId
    {
        get;
        set;
    }
    public bool IsConnected { get; set; }
    /// <summary>
    /// Nothing ties this flag to IsConnected, so callers must keep the two consistent.
    /// </summary>
    public bool WasDenied { get; set; }
    public DateTime? LastSeen { get; set; }
    public int? UserId { get; set; }
    public string? UserName { get; set; }
}

public class WebRuntimeDeviceBoard
{
    public int DeviceId { get; set; }
    public string InstanceName { get; set; }
    public string ProjectName { get; set; }
}
