/*
 * Two extension methods configure the host. One sets up Swagger generation with a single "v1"
 * document and the XML comment files it finds. The other sets up API versioning and its API
 * explorer. XML files are looked up in the application base directory, named after the assembly,
 * for the assembly containing Program and for direct references whose full name starts with
 * "Obdenix.HUB", except the two communication assemblies. A missing file is skipped instead of
 * stopping startup.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Obdenix.HUB.Public.Api.Core.Extensions;

public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// Configures Swagger/OpenAPI documentation generation.
    /// Includes XML comments from the main project and its referenced assemblies.
    /// </summary>
    public static IServiceCollection AddSwaggerSpecification(this IServiceCollection services)
    {
        services.AddEndpointsApiExplorer();
        
        services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Title = $"Public Api",
                Version = "v1",
            });
            
            // For example, an assembly named Foo is documented from Foo.xml in
            // AppContext.BaseDirectory.
            var xmlFile = $"{typeof(Program).Assembly.GetName().Name}.xml";
            var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);

            if (File.Exists(xmlPath))
            {
                options.IncludeXmlComments(xmlPath);
            }

            // This covers only the references recorded in the entry assembly's metadata, not their
            // own references; each match is loaded by its simple name below.
            var referencedAssemblies = typeof(Program).Assembly.GetReferencedAssemblies();
            
            // Only referenced assemblies whose names start with Obdenix.HUB are scanned, minus
            // the two communication assemblies excluded by name.
            foreach (var referencedAssembly in referencedAssemblies
                .Where(assembly => assembly.FullName!.StartsWith("Obdenix.HUB"))
                .Where(assembly => assembly.Name != "Obdenix.HUB.Communication" && 
                                   assembly.Name != "Obdenix.HUB.Common.Communication")
                .Select(assembly => Assembly.Load(assembly.Name!)))
            {
                var xmlFileAssembly = $"{referencedAssembly.GetName().Name}.xml";
                var xmlPathAssembly = Path.Combine(AppContext.BaseDirectory, xmlFileAssembly);

                if (File.Exists(xmlPathAssembly))
                {
                    options.IncludeXmlComments(xmlPathAssembly);
                }
            }
        });

        return services;
    }

    /// <summary>
    /// Registers API versioning with URL segment and header-based versioning.
    /// </summary>
    public static IServiceCollection AddApiVersioningConfiguration(this IServiceCollection services)
    {
        services.AddApiVersioning(options =>
        {
            // This version is used when a request carries none, because
            // AssumeDefaultVersionWhenUnspecified is set.
            options.DefaultApiVersion = new Asp.Versioning.ApiVersion(1.0);
            options.AssumeDefaultVersionWhenUnspecified = true;
            options.ReportApiVersions = true;
            // A version can come from the URL segment, the X-Version header or the media type
            // parameter.
            options.ApiVersionReader = Asp.Versioning.ApiVersionReader.Combine(
                new Asp.Versioning.UrlSegmentApiVersionReader(),
                new Asp.Versioning.HeaderApiVersionReader("X-Version"),
                new Asp.Versioning.MediaTypeApiVersionReader()
            );
        })
        .AddApiExplorer(options =>
        {
            // VVV gives the major version with an optional minor version and status, so version
            // 1.0 becomes group "v1", which matches the Swagger document name.
            options.GroupNameFormat = "'v'VVV";
            // The version route parameter in explored routes is replaced with the actual version
            // value.
            options.SubstituteApiVersionInUrl = true;
        });

        return services;
    }
}
