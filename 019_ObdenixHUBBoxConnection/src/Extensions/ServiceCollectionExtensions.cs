/*
 * Registers the box connection services. Connections and the permissions-and-tokens factory are
 * transient, while the box credential token cache is a singleton, so every connection shares its
 * entries.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BoxConnection.Factories;

namespace Obdenix.HUB.BoxConnection.Extensions;

public static class ServiceCollectionExtensions
{
       
    public static void RegisterObdenixBoxConnection(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient(s => new ObdenixBoxConnection(s.CreateScope().ServiceProvider.GetService<Data.IObdenixHUBDatabase>(), s.CreateScope().ServiceProvider.GetService<IBoxesPermissionsAndTokensFactory>(), s.CreateScope().ServiceProvider.GetService<IBoxesTokenAuthFactory>()));
        // Passes the resolving provider itself, from which the factory pulls configuration, the
        // HTTP context accessor, JWT options and the memory cache.
        services.AddTransient<IBoxesPermissionsAndTokensFactory>(s => new BoxesPermissionsAndTokensFactory(s));
        services.AddSingleton<IBoxesTokenAuthFactory, BoxesTokenAuthFactory>();
    }
}
