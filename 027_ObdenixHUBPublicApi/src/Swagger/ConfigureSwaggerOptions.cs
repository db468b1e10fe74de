/*
 * Builds one Swagger document per API version group when SwaggerGenOptions are created. Each
 * document is named by its group name so it matches the docs.json URLs listed in Startup. A
 * deprecated version gets a note appended, giving "The API documentation for Obdenix Hub. This API
 * version has been deprecated."
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Obdenix.HUB.Public.Api.Swagger;

public class ConfigureSwaggerOptions
	: IConfigureOptions<SwaggerGenOptions>
{
	private readonly IApiVersionDescriptionProvider _provider;

	public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider)
	{
		_provider = provider;
	}

	public void Configure(SwaggerGenOptions options)
	{
		foreach (var description in _provider.ApiVersionDescriptions)
		{
			options.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
			// Enables the registered example providers for the generated documents.
			options.ExampleFilters();
		}
	}

	static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
	{
		var info = new OpenApiInfo()
		{
			Title = "Obdenix Hub public API.",
			Version = description.ApiVersion.ToString(),
			Description = "The API documentation for Obdenix Hub."
		};

		if (description.IsDeprecated)
		{
			info.Description += " This API version has been deprecated.";
		}

		return info;
	}
}
