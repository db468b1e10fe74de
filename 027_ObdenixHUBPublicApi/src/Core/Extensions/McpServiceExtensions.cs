/*
 * Registers the MCP services with dependency injection: the OAuth service as a singleton and the
 * tool provider as transient. It also registers as transient every ControllerBase subclass in the
 * loaded assemblies that has at least one public instance method marked with McpEndpointAttribute.
 * Only assemblies already loaded into the AppDomain when AddMcpServices runs are searched.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Public.Api.MCP.OAuth;

namespace Obdenix.HUB.Public.Api.Core.Extensions;

public static class McpServiceExtensions
{
    /// <summary>
    /// Registers the MCP (Model Context Protocol) services: the OAuth service, the tool
    /// provider and every controller exposing at least one
    /// <see cref="McpEndpointAttribute"/>-marked action.
    /// </summary>
    public static IServiceCollection AddMcpServices(this IServiceCollection services)
    {
        services.AddSingleton<IOAuthService, OAuthService>();
        services.AddTransient<IMcpServerToolProvider, AutoEndpointToolProvider>();
        RegisterMcpControllers(services);

        return services;
    }

    private static void RegisterMcpControllers(IServiceCollection services)
    {
        // An assembly that has not been loaded yet is not searched, even if it is referenced.
        var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();

        foreach (var assembly in currentAssemblies)
        {
            var controllerTypes = GetLoadableTypes(assembly)
                .Where(t => t.IsSubclassOf(typeof(ControllerBase)) && HasMcpEndpoints(t));

            foreach (var controllerType in controllerTypes)
            {
                // Registered under its own concrete type, so it resolves only by that type.
                services.AddTransient(controllerType);
            }
        }
    }

    private static IEnumerable<Type> GetLoadableTypes(System.Reflection.Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Types that fail to load come back as null entries and are dropped, so the assembly's
            // loadable controllers are still found.
            return ex.Types.Where(t => t != null)!;
        }
    }

    private static bool HasMcpEndpoints(Type controllerType)
    {
        return controllerType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            .Any(m => m.GetCustomAttribute<McpEndpointAttribute>() != null);
    }
}
