/*
 * Registers the data layer from the "ConnectionStrings:ObdenixConnection" setting, tagged with the
 * caller's application name. The context and the IObdenixHUBDatabase facade are scoped, so each
 * scope gets one context. StoredProcedureExecutor is a singleton built from the same tagged
 * string.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.Data.Common.Helpers;
using System.Data.Common;

namespace Obdenix.HUB.Data.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static void RegisterDataAccess(this IServiceCollection services, IConfiguration configuration, string applicationName)
        {
            var connectionString = ApplyApplicationName(configuration["ConnectionStrings:ObdenixConnection"], applicationName);

            services.AddDbContext<ObdenixHubDataBaseContext>(options => options
                .UseSqlServer(connectionString, SqlServerRetryPolicy.Configure), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            services.AddScoped<IObdenixHUBDatabase, ObdenixHUBDatabase>();

            services.AddSingleton(s => new StoredProcedureExecutor(connectionString));
        }

        private static string ApplyApplicationName(string? connectionString, string applicationName)
        {
            // If either the connection string or the application name is null or empty, the input
            // is returned untouched, so a missing setting reaches UseSqlServer as null.
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(applicationName))
            {
                return connectionString;
            }

            // Setting ApplicationName overwrites any value already in the string; for example
            // "Server=db;Database=hub" with "HubApi" gains "Application Name=HubApi".
            var builder = new SqlConnectionStringBuilder(connectionString)
            {
                ApplicationName = applicationName
            };

            return builder.ConnectionString;
        }
    }
}
