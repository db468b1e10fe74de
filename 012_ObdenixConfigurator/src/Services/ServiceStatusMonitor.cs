using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace Obdenix.Configurator.Services;

/// <summary>The state of one Windows service at one moment.</summary>
public sealed class ServiceStatusSnapshot
{
    public string ServiceName { get; init; }
    public bool Exists { get; init; }
    public bool IsRunning { get; init; }
    public bool IsDisabled { get; init; }
    /// <summary>"Running", "Stopped", "Starting", ... or "Not found".</summary>
    public string StateText { get; init; }
    /// <summary>"Automatic", "Automatic (Delayed Start)", "Manual", "Disabled"; empty when unknown.</summary>
    public string StartupTypeText { get; init; }
}

/// <summary>
/// Polls the watched services every few seconds and reports their states through
/// <see cref="Updated"/> (on a pool thread). Suspended while an apply has the services in flux.
/// </summary>
public sealed class ServiceStatusMonitor : IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(3);
    private readonly Timer _timer;
    private readonly object _gate = new();
    private string[] _names = Array.Empty<string>();
    private bool _suspended;

    public ServiceStatusMonitor() => _timer = new Timer(_ => Poll(), null, Timeout.Infinite, Timeout.Infinite);

    public event Action<List<ServiceStatusSnapshot>> Updated;

    /// <summary>Watches the given services (null names are skipped) and polls at once.</summary>
    public void Watch(params string[] serviceNames)
    {
        lock (_gate) _names = Array.FindAll(serviceNames ?? Array.Empty<string>(), n => !string.IsNullOrEmpty(n));
        _timer.Change(TimeSpan.Zero, Interval);
    }

    public void Suspend()
    {
        lock (_gate) _suspended = true;
    }

    public void Resume()
    {
        lock (_gate) _suspended = false;
    }

    public void Dispose() => _timer.Dispose();

    private void Poll()
    {
        string[] names;
        lock (_gate)
        {
            if (_suspended || _names.Length == 0) return;
            names = _names;
        }
        var snapshots = new List<ServiceStatusSnapshot>();
        foreach (var name in names) snapshots.Add(Query(name));
        Updated?.Invoke(snapshots);
    }

    /// <summary>Reads one service's state; a missing service (or no service manager) reads as not found.</summary>
    public static ServiceStatusSnapshot Query(string serviceName)
    {
        try
        {
            using var controller = new ServiceController(serviceName);
            var status = controller.Status;
            var startType = controller.StartType;
            return new ServiceStatusSnapshot
            {
                ServiceName = serviceName,
                Exists = true,
                IsRunning = status == ServiceControllerStatus.Running,
                IsDisabled = startType == ServiceStartMode.Disabled,
                StateText = status switch
                {
                    ServiceControllerStatus.Running => "Running",
                    ServiceControllerStatus.Stopped => "Stopped",
                    ServiceControllerStatus.StartPending => "Starting",
                    ServiceControllerStatus.StopPending => "Stopping",
                    ServiceControllerStatus.Paused => "Paused",
                    _ => status.ToString(),
                },
                StartupTypeText = startType switch
                {
                    ServiceStartMode.Automatic => IsDelayedStart(serviceName) ? "Automatic (Delayed Start)" : "Automatic",
                    ServiceStartMode.Manual => "Manual",
                    ServiceStartMode.Disabled => "Disabled",
                    _ => startType.ToString(),
                },
            };
        }
        catch (Exception)
        {
            return new ServiceStatusSnapshot { ServiceName = serviceName, StateText = "Not found", StartupTypeText = string.Empty };
        }
    }

    private static bool IsDelayedStart(string serviceName)
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
            return key?.GetValue("DelayedAutostart") is int delayed && delayed == 1;
        }
        catch
        {
            return false;
        }
    }
}
