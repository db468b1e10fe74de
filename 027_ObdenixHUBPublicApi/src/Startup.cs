/*
 * Configures the services and HTTP pipeline of the public API host. ConfigureServices registers
 * data access, box connection, business logic, Swagger, authentication and MVC with two global
 * filters. Configure runs routing, authentication, authorization and controllers at the root. It
 * then repeats that chain under a /public-api branch, which also serves the versioned Swagger
 * documents and UI.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection.Extensions;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Public.Api.Core.Extensions;
using Obdenix.HUB.Public.Api.Core.Filters;
using Obdenix.HUB.Public.Api.Providers;
using Swashbuckle.AspNetCore.Filters;


namespace Obdenix.HUB.Public.Api;

public class Startup
{
	public Startup(IConfiguration configuration, IWebHostEnvironment env)
	{
		Configuration = configuration;
	}

	private IConfiguration Configuration { get; }


	// This method gets called by the runtime. Use this method to add services to the container.
	public void ConfigureServices(IServiceCollection services)
	{
		// Versioned API support is required for the dynamic Swagger UI (the version
		// dropdown and per-version docs.json).
		services.AddAndConfigApiVersioning();

		// Register data access layer
		services.RegisterDataAccess(Configuration, "ObdenixHubApi");
		services.RegisterObdenixBoxConnection(Configuration);
		// Registered as scoped, so each request gets its own provider. It reads the request's
		// claims through the IHttpContextAccessor registered further down, and registration order
		// does not matter because services are resolved only when a request needs them.
		services.AddScoped<ISessionProvider, SessionProvider>();

		services.AddAndConfigureSwagger();
		services.AddSwaggerExamplesFromAssemblyOf<Startup>();
		services.RegisterFakeServices();
		services.RegisterBusinessLogic(Configuration);
		services.AddAuthorizationServices();
		services.AddAutoMapper();
		services.AddMcpServices();
		services.AddAuthentication(Configuration);

		services.AddControllers(options =>
		{
			// Both filters are added globally, so they apply to every controller action in either
			// pipeline.
			options.Filters.Add(new ResponseFormattingFilter());
			options.Filters.Add(new JsonCustomResolverFilter());
		});

		services.AddCors();
		services.AddHttpContextAccessor();
		services.AddSingleton<BoxUpdateProcessor>();
	}

	// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
	public void Configure(IApplicationBuilder mainApp, IWebHostEnvironment env)
	{
		// Hands the root service provider to ServiceLocator before any middleware is added.
		ServiceLocator.Init(mainApp.ApplicationServices);

		mainApp.UseRouting();
		// Authentication sits between routing and authorization so the matched endpoint's metadata
		// is known when authorization runs.
		mainApp.UseAuthentication();
		mainApp.UseAuthorization();
		mainApp.UseEndpoints(endpoints =>
		{
			endpoints.MapControllers();
		});

		// Map moves /public-api into PathBase, so routes inside this branch are relative:
		// /public-api/docs/v1/docs.json matches docs/{documentName}/docs.json with a group named
		// v1.
		mainApp.Map("/public-api", app =>
		{
			app.UseRouting();
			app.UseAuthentication();
			app.UseAuthorization();
			app.UseEndpoints(endpoints =>
			{
				app.UseSwagger(options =>
				{
					options.RouteTemplate = "docs/{documentName}/docs.json";
				});

				app.UseSwaggerUI(options =>
				{
					// An empty prefix serves the UI at the branch root, /public-api. Each document
					// URL below keeps the full prefix because the browser requests it from outside
					// the branch.
					options.RoutePrefix = "";

					foreach (var description in endpoints.DescribeApiVersions())
					{
						options.SwaggerEndpoint($"/public-api/docs/{description.GroupName}/docs.json",
							description.GroupName.ToUpperInvariant());
					}
				});

				endpoints.MapControllers();
			});
		});
	}
}
