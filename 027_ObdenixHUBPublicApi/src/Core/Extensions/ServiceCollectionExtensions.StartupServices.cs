/*
 * Startup registration helpers for the public API host. AddAuthentication opens its own database
 * context during registration. It copies a token-lifetime setting into the JWT options and loads
 * box-key encryption values into CryptoHelper's static properties. It then sets up JWT bearer
 * validation that also demands a positive UserGroupId claim. Authorization policies each require
 * one exact scope value, and controllers reference them by name. The other helpers wire
 * URL-segment versioning, Swagger, AutoMapper profiles and singleton Fake* service types.
 */
using System.Reflection;
using AutoMapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Services.FakeServices;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Public.Api.MappingProfiles;
using Obdenix.HUB.Public.Api.Swagger;
using Serilog;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Obdenix.HUB.Public.Api.Core.Extensions;

/// <summary>
///   Class with extension methods for services container.
/// </summary>
public static partial class ServiceCollectionExtensions
{
    /// <summary>
    ///   The key under which the symmetric centralised box key encryption key is stored in the database.
    /// </summary>
    private const string KeyTypeBoxKeysEncryptionKey = "BoxKeysEncryptionKey";

    /// <summary>
    ///   The key under which the symmetric centralised box key encryption IV is stored in the database.
    /// </summary>
    private const string KeyTypeBoxKeysEncryptionIv = "BoxKeysEncryptionIv";

    /// <summary>
    ///   Adds authentication to the service container.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <param name="configuration">Configuration</param>
    public static void AddAuthentication(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Bound from the JwtOptions section. The database value read below is written onto this
        // same instance before it is copied into the options registration.
        var jwtOptions = configuration.GetSection(nameof(JwtOptions)).Get<JwtOptions>();

        // The context is built by hand because the dependency injection container does not exist
        // yet. It uses the ObdenixConnection string and the shared SQL Server retry policy.
        var optionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
        optionsBuilder.UseSqlServer(configuration["ConnectionStrings:ObdenixConnection"],
            SqlServerRetryPolicy.Configure);

        // The context is disposed when this method returns, so every query it serves runs
        // synchronously inside the try below.
        using var db = new ObdenixHubDataBaseContext(optionsBuilder.Options);
        try
        {
            // A missing BoxAccessTokenExpirationMinutes row yields "0", giving 0 minutes. A
            // non-numeric value makes Convert.ToInt32 throw, which the catch reports as a settings
            // failure.
            var accessTokenExpirationMinutes = Convert.ToInt32(
                db.Settings
                    .FirstOrDefault(x => x.SettingName == "BoxAccessTokenExpirationMinutes")
                    ?.SettingValue
                ?? "0");

            jwtOptions.BoxAccessTokenExpirationMinutes = accessTokenExpirationMinutes;

            // These static values are visible process-wide to any code reading CryptoHelper. Each
            // is null when no row has the matching KeyType, and without ordering FirstOrDefault
            // picks any one row when several match.
            CryptoHelper.BoxKeysEncryptionKey = db.EncryptionKeys
                .FirstOrDefault(j => j.KeyType == KeyTypeBoxKeysEncryptionKey)?.Key;
            CryptoHelper.BoxKeysEncryptionIv = db.EncryptionKeys
                .FirstOrDefault(j => j.KeyType == KeyTypeBoxKeysEncryptionIv)?.Key;
        }
        catch (Exception ex)
        {
            // Any failure in the block, such as an unreachable server or a bad setting value,
            // stops startup with this message and keeps the original exception as the inner
            // exception.
            throw new InvalidOperationException(
                "The Hub API could not read its authentication settings from the database. " +
                "Check that the database is reachable and that the connection string in " +
                "appsettings.json is correct.",
                ex);
        }

        // The key bytes come from JwtSecretKey as ASCII, and the validation key list below is
        // built from the same string, so signing and validation agree.
        var issuerSigningKey = new SymmetricSecurityKey(System.Text.Encoding.ASCII.GetBytes(jwtOptions.JwtSecretKey));

        var securityKeys = new List<string> { jwtOptions.JwtSecretKey }
            .Select(key => new SymmetricSecurityKey(System.Text.Encoding.ASCII.GetBytes(key)))
            .ToList();

        // Consumers of IOptions<JwtOptions> receive these copied values. Their credentials sign
        // with HMAC-SHA256 over the key the validator trusts, so tokens signed with them pass
        // validation.
        services.Configure<JwtOptions>(options =>
        {
            options.Issuer = jwtOptions.Issuer;
            options.Audience = jwtOptions.Audience;
            options.BoxAccessTokenExpirationMinutes = jwtOptions.BoxAccessTokenExpirationMinutes;
            options.AccessTokenExpirationDays = jwtOptions.AccessTokenExpirationDays;
            options.SigningCredentials = new SigningCredentials(issuerSigningKey, SecurityAlgorithms.HmacSha256);
        });

        // Issuer, audience, signature and lifetime are all checked, and a token without an expiry
        // is rejected. A ClockSkew of zero removes the default five-minute tolerance, so a token
        // fails the moment its exp time passes.
        var tokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = jwtOptions.Issuer,
            ValidateAudience = true,
            ValidAudience = jwtOptions.Audience,
            ValidateIssuerSigningKey = true,
            IssuerSigningKeys = securityKeys,
            RequireExpirationTime = true,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero
        };

        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(configureOptions =>
            {
                configureOptions.ClaimsIssuer = jwtOptions.Issuer;
                configureOptions.TokenValidationParameters = tokenValidationParameters;
                configureOptions.SaveToken = true;
                configureOptions.Events = new JwtBearerEvents
                {
                    OnTokenValidated = static context =>
                    {
                        // A signature-valid token still fails unless UserGroupId parses to an
                        // integer of at least 1. For example, "7" passes, but a missing claim,
                        // "0", "-3" or "abc" fail, giving 401 on endpoints that require
                        // authentication.
                        var userGroupId = context.Principal?.Claims.FirstOrDefault(x => x.Type == "UserGroupId")?.Value;
                        if (string.IsNullOrWhiteSpace(userGroupId) ||
                            !int.TryParse(userGroupId, out var userGroupIdInt) || userGroupIdInt < 1)
                        {
                            context.Fail("Forbidden!");
                        }

                        return Task.CompletedTask;
                    },

                    OnForbidden = static context =>
                    {
                        // Runs when an authenticated caller is refused by authorization, for
                        // example when a scope claim is missing. Only the request path is logged.
                        Log.Warning(
                            $"Forbidden attempt to access {context.Request.Path}");
                        return Task.CompletedTask;
                    }
                };
            });
    }

    /// <summary>
    ///   Adds authorization policy services to the service container.
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void AddAuthorizationServices(this IServiceCollection services)
    {
        // Each policy needs a claim named scope whose whole value equals the given string. A token
        // may carry several scope claims, but a single space-separated value like "read:lists
        // write:lists" matches neither policy.
        services.AddAuthorization(options =>
        {
            options.AddPolicy(AuthorizationPolicies.ReadLists,
                policy =>
                {
                    policy.RequireClaim("scope", "read:lists");
                });

            options.AddPolicy(AuthorizationPolicies.WriteLists,
                policy =>
                {
                    policy.RequireClaim("scope", "write:lists");
                });

            options.AddPolicy(AuthorizationPolicies.ReadAlerts,
                policy =>
                {
                    policy.RequireClaim("scope", "read:alerts");
                });

            options.AddPolicy(AuthorizationPolicies.WriteAlerts,
                policy =>
                {
                    policy.RequireClaim("scope", "write:alerts");
                });

            options.AddPolicy(AuthorizationPolicies.ReadBox,
                policy =>
                {
                    policy.RequireClaim("scope", "read:box");
                });

            options.AddPolicy(AuthorizationPolicies.WriteBox,
                policy =>
                {
                    policy.RequireClaim("scope", "write:box");
                });

            options.AddPolicy(AuthorizationPolicies.ReadHubflows,
                policy =>
                {
                    policy.RequireClaim("scope", "read:hubflows");
                });

            options.AddPolicy(AuthorizationPolicies.WriteHubflows,
                policy =>
                {
                    policy.RequireClaim("scope", "write:hubflows");
                });

            options.AddPolicy(AuthorizationPolicies.ReadFiles,
                policy =>
                {
                    policy.RequireClaim("scope", "read:files");
                });

            options.AddPolicy(AuthorizationPolicies.WriteFiles,
                policy =>
                {
                    policy.RequireClaim("scope", "write:files");
                });
        });
    }

    /// <summary>
    ///   Adds API versioning to the service container.
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void AddAndConfigApiVersioning(this IServiceCollection services)
    {
        // Lower-case URLs affect only generated links. Incoming route matching does not change.
        services.Configure<RouteOptions>(options => { options.LowercaseUrls = true; });
        services.AddApiVersioning(options => { options.ReportApiVersions = true; })
            .AddApiExplorer(options =>
            {
                // Swagger groups are named from the version, so 1.0 becomes "v1".
                // SubstituteApiVersionInUrl fills {version:apiVersion}, so paths are documented as
                // /v1/alerts rather than as templates.
                options.GroupNameFormat = "'v'VVV";
                options.SubstituteApiVersionInUrl = true;
            })
            .AddMvc();
    }

    /// <summary>
    ///   Add swagger to services.
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void AddAndConfigureSwagger(this IServiceCollection services)
    {
        services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
        services.AddSwaggerGen(options =>
        {
            // add a custom operation filter which sets default values
            options.OperationFilter<SwaggerDefaultValues>();

            // Add Authentication to swagger
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Description = "JWT Authorization header using the Bearer scheme.\r\n" + "                      " +
                          "Enter 'Bearer' [space] and then your token in the text input below.\r\n" +
                          "                      " +
                          "Example: 'Bearer 12345abcdef'",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Scheme = "Bearer"
            });
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        // The Id must equal the name given to AddSecurityDefinition, which ties
                        // every documented operation to that Bearer scheme. The empty list means
                        // no scopes are listed.
                        Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" },
                        Scheme = "Bearer",
                        Name = "Bearer",
                        In = ParameterLocation.Header
                    },
                    new List<string>()
                }
            });

            // The file is expected beside the app as <assembly name>.xml, so the project must
            // generate XML documentation for these summaries to reach Swagger.
            var currentAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var xmlFile = $"{currentAssemblyName}.xml";
            var xmlAbsolutePath = Path.Combine(AppContext.BaseDirectory, xmlFile);
            options.IncludeXmlComments(xmlAbsolutePath);
        });
    }

    /// <summary>
    /// Registers AutoMapper as mapping framework and registers mapping profiles
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void AddAutoMapper(this IServiceCollection services) =>
        services.AddAutoMapper(cfg =>
        {
            // These three profiles are added explicitly, and the executing assembly is also
            // scanned for AutoMapper types.
            cfg.AddProfile<BoxProfile>();
            cfg.AddProfile<AlertProfile>();
            cfg.AddProfile<HubFlowProfile>();
        },
            Assembly.GetExecutingAssembly());

    /// <summary>
    ///   Registers stand-in implementations of services that are not available in this host.
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void RegisterFakeServices(this IServiceCollection services)
    {
        // Each interface gets one shared Fake* instance for the host's lifetime, so any state
        // these types keep is shared by all requests.
        services.AddSingleton<IMqttHubServer, FakeMqttHubServer>();
        services.AddSingleton<ISignalrListNotificationService, FakeSignalrListNotificationService>();
        services.AddSingleton<ISignalrVariableNotificationService, FakeSignalrVariableNotificationService>();
        services.AddSingleton<ISignalrBoxOverviewNotificationService, FakeSignalrBoxOverviewNotificationService>();
        services.AddSingleton<ISignalrBoxNotificationService, FakeSignalrBoxNotificationService>();
        services.AddSingleton<IThumbnailService, FakeThumbnailService>();
        services.AddSingleton<ISyncTestDataService, FakeSyncTestDataService>();
        services.AddSingleton<IFileManagementStorageService, FakeFileManagementStorageService>();
        services.AddSingleton<IMqttDataExchangeService, FakeMqttDataExchangeService>();
        services.AddSingleton<ISignalrFlowProjectsNotificationService, FakeSignalrFlowProjectsNotificationService>();
    }
}
