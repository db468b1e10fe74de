/*
 * Runs a named pipe server whose name ends in a GUID stored in the settings table, so the name
 * stays the same across restarts. ExecuteAsync reads or creates that GUID, publishes the full name
 * in the static PipeName and runs the server until the stopping token fires. Each client request
 * goes to a scoped pipe communication service, and its result is copied into a new response, while
 * an exception becomes an error response instead of reaching the server.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Serilog;

namespace Obdenix.HUB.BLL.HostedServices;

public class NamedPipeServerHostedService : BackgroundService
{
    private readonly IServiceProvider _serviceProvider;
    private const string _pipeServerGuidSettingName = "HubPipeServerGuid";

    /// <summary>
    /// Static and assigned only inside ExecuteAsync, so it reads null until the GUID has been
    /// loaded.
    /// </summary>
    public static string PipeName { get; private set; }

    public NamedPipeServerHostedService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var pipeGuid = await GetOrCreatePipeGuidAsync();
        // The "N" format gives 32 hex digits without hyphens, appended directly after the fixed
        // prefix.
        PipeName = $"OnPremHubServerPipeName_hubpipe_{pipeGuid}";

        var pipeServerFriendlyName = @"OnPrem Hub Pipe Server";

        var pipeServer = new NamedPipeServer(PipeName, pipeServerFriendlyName);
        pipeServer.HandleClientRequestCallbackAsync = HandleClientRequestAsync;

        Log.Information("Starting named pipe server '{PipeFriendlyName}' with pipe name: {PipeName}", pipeServerFriendlyName, PipeName);
        await pipeServer.RunAsync(stoppingToken);
    }

    /// <summary>
    /// Returns a stored non-empty value as is. Otherwise it fills the existing empty row or adds a
    /// new PlainText setting, then saves, so every later start reuses the same GUID.
    /// </summary>
    private async Task<string> GetOrCreatePipeGuidAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();

        var setting = await db.Settings.FirstOrDefaultAsync(x => x.SettingName == _pipeServerGuidSettingName);
        if (setting != null && !string.IsNullOrEmpty(setting.SettingValue))
        {
            return setting.SettingValue;
        }

        // Generate new GUID
        var pipeGuid = Guid.NewGuid().ToString("N");
        if (setting != null)
        {
            setting.SettingValue = pipeGuid;
        }
        else
        {
            db.Settings.Add(new Setting
            {
                SettingName = _pipeServerGuidSettingName,
                SettingValue = pipeGuid,
                SettingType = "PlainText"
            });
        }
        await db.SaveChangesAsync();

        Log.Information("Created new pipe server GUID: {PipeGuid}", pipeGuid);
        return pipeGuid;
    }

    /// <summary>
    /// A scope per request keeps scoped services from outliving the call. On an exception, HasError
    /// is set with the exception message, while IsSuccessful and StatusCode keep their defaults.
    /// </summary>
    public async Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest)
    {
        var response = new PipeServerResponse();

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var pipeHandlerService = scope.ServiceProvider.GetRequiredService<INamedPipeCommunicationService>();

            var pipeResponse = await pipeHandlerService.HandleClientRequestAsync(pipeServerRequest);

            response.IsSuccessful = pipeResponse.IsSuccessful;
            response.Content = pipeResponse.Content;
            response.HasError = pipeResponse.HasError;
            response.ErrorMessage = pipeResponse.ErrorMessage;
            response.StatusCode = pipeResponse.StatusCode;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed client request");
            response.HasError = true;
            response.ErrorMessage = ex.Message;
        }

        return response;
    }
}
