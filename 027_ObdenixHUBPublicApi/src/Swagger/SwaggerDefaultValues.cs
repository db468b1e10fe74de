/*
 * Adjusts each generated Swagger operation to match the ASP.NET API description. It carries over
 * deprecation and drops response media types the action does not declare. It also fills in
 * parameter descriptions, defaults and required flags that Swashbuckle left empty.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Text.Json;

namespace Obdenix.HUB.Public.Api.Swagger;

/// <summary>
/// Represents the Swagger/Swashbuckle operation filter used to document the implicit API version parameter.
/// </summary>
public class SwaggerDefaultValues : IOperationFilter
{
    /// <summary>
    /// Applies the filter to the specified operation using the given context.
    /// </summary>
    /// <param name="operation">The operation to apply the filter to.</param>
    /// <param name="context">The current operation filter context.</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        // The OR keeps a deprecation already set on the operation.
        operation.Deprecated |= apiDescription.IsDeprecated;

        // REF: https://github.com/domaindrivendev/Swashbuckle.AspNetCore/issues/1752#issue-663991077
        foreach (var responseType in context.ApiDescription.SupportedResponseTypes)
        {
            // REF: https://github.com/domaindrivendev/Swashbuckle.AspNetCore/blob/b7cf75e7905050305b115dd96640ddd6e74c7ac9/src/Swashbuckle.AspNetCore.SwaggerGen/SwaggerGenerator/SwaggerGenerator.cs#L383-L387
            var responseKey = responseType.IsDefaultResponse ? "default" : responseType.StatusCode.ToString();
            // The key follows Swashbuckle's scheme: "default" for the default response, otherwise
            // the status code as text, such as "200".
            var response = operation.Responses[responseKey];

            foreach (var contentType in response.Content.Keys)
            {
                // A media type stays only if the action lists it for this status. For example,
                // when only application/json is declared, text/plain is removed.
                if (responseType.ApiResponseFormats.All(x => x.MediaType != contentType))
                {
                    response.Content.Remove(contentType);
                }
            }
        }

        if (operation.Parameters == null)
        {
            return;
        }

        // REF: https://github.com/domaindrivendev/Swashbuckle.AspNetCore/issues/1752#issue-663991077
        foreach (var parameter in operation.Parameters)
        {
            var description = apiDescription.ParameterDescriptions.First(p => p.Name == parameter.Name);

            // Fills a description only when none is set, so it never overwrites one Swashbuckle
            // already wrote.
            parameter.Description ??= description.ModelMetadata?.Description;

            // DBNull, like null, counts as no declared default, so those parameters are skipped.
            if (parameter.Schema.Default == null &&
                description.DefaultValue != null &&
                description.DefaultValue is not DBNull &&
                description.ModelMetadata is { } modelMetadata)
            {
                // REF: https://github.com/Microsoft/aspnet-api-versioning/issues/429#issuecomment-605402330
                var json = JsonSerializer.Serialize(description.DefaultValue, modelMetadata.ModelType);
                // Serializing with the declared model type and parsing the JSON yields a typed
                // OpenAPI value: an int default of 1 becomes the number 1, and a string "1.0"
                // stays a string.
                parameter.Schema.Default = OpenApiAnyFactory.CreateFromJson(json);
            }

            // The OR means a parameter already marked required stays required.
            parameter.Required |= description.IsRequired;
        }
    }
}
