using Microsoft.Extensions.Configuration;
using Serilog;

namespace Obdenix.HUB.Web.Common.Hosting;

/// <summary>
/// The settings a host starts with, read once before the database is reached: appsettings.json,
/// appsettings.{environment}.json, environment variables and the command line, the sources the
/// web host reads too. A settings file that cannot be read is kept as <see cref="LoadError"/>, and
/// the configuration then holds the other sources only.
/// </summary>
public sealed class StartupConfiguration
{
    public const string DatabaseConnectionStringName = "ObdenixConnection";

    private StartupConfiguration(IConfiguration configuration, Exception loadError)
    {
        Configuration = configuration;
        LoadError = loadError;
    }

    public IConfiguration Configuration { get; }

    public Exception LoadError { get; }

    public string DatabaseConnectionString => Configuration.GetConnectionString(DatabaseConnectionStringName);

    public static StartupConfiguration Load(string[] args)
    {
        var environment = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
                          ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                          ?? "Production";
        try
        {
            var configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false)
                .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: false)
                .AddEnvironmentVariables()
                .AddCommandLine(args ?? Array.Empty<string>())
                .Build();
            return new StartupConfiguration(configuration, null);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "The settings files could not be read; starting with environment variables and arguments only.");
            var configuration = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .AddCommandLine(args ?? Array.Empty<string>())
                .Build();
            return new StartupConfiguration(configuration, ex);
        }
    }
}
