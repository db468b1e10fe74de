using System.Runtime.InteropServices;
using Serilog;

namespace Obdenix.HUB.Web.Common.Hosting;

/// <summary>
/// Turns a stop signal (Ctrl+C, SIGTERM, SIGQUIT) that arrives while a host is starting, waiting for
/// its database or serving a startup failure into <see cref="StopRequested"/>, so that work ends
/// instead of the process being killed in the middle of it. While a web host runs, its own
/// lifetime stops it too. Under the Windows service control manager the web host's service
/// lifetime does the reporting.
/// </summary>
public sealed class StartupServiceCoordinator : IStartupServiceCoordinator
{
    private readonly string _applicationName;
    private readonly CancellationTokenSource _stopRequested = new CancellationTokenSource();
    private readonly List<PosixSignalRegistration> _signalRegistrations = new List<PosixSignalRegistration>();
    private bool _isRunning;

    private StartupServiceCoordinator(string applicationName)
    {
        _applicationName = applicationName;
    }

    public static IStartupServiceCoordinator Create(string applicationName) => new StartupServiceCoordinator(applicationName);

    public CancellationToken StopRequested => _stopRequested.Token;

    public Task BeginAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.Register(RequestStop);
        foreach (var signal in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGQUIT })
        {
            _signalRegistrations.Add(PosixSignalRegistration.Create(signal, context =>
            {
                // Ending the process is left to the host loop, which sees StopRequested.
                context.Cancel = true;
                RequestStop();
            }));
        }

        Log.Information("{ApplicationName} is starting.", _applicationName);
        return Task.CompletedTask;
    }

    public void ReportRunning()
    {
        if (!_isRunning)
        {
            _isRunning = true;
            Log.Information("{ApplicationName} is running.", _applicationName);
        }
    }

    private void RequestStop()
    {
        if (!_stopRequested.IsCancellationRequested)
        {
            Log.Information("{ApplicationName} was asked to stop.", _applicationName);
            _stopRequested.Cancel();
        }
    }

    public void Dispose()
    {
        foreach (var registration in _signalRegistrations)
        {
            registration.Dispose();
        }

        _signalRegistrations.Clear();
        _stopRequested.Dispose();
    }
}
