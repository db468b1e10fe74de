/*
 * Declares a disposable contract that exposes a stop token, an async start that accepts
 * cancellation, and a way to report running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Web.Common.Hosting;

public interface IStartupServiceCoordinator : IDisposable
{
    CancellationToken StopRequested { get; }

    Task BeginAsync(CancellationToken cancellationToken = default);

    void ReportRunning();
}
