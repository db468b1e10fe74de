/*
 * Registers the business-layer and SignalR services in the dependency-injection container and maps
 * the live-update hub endpoint. RegisterBusinessLogic always adds a common set of services. It
 * then branches on ApplicationContext.CurrentProject: the HUB build gets the named-pipe server,
 * MQTT and the hosted background workers, and any other project gets a memory cache, a box state
 * factory and a named-pipe client. RegisterSignalR swaps in a custom hub lifetime manager and a
 * global authentication filter. MapSignalRHubs calls UseEndpoints, so routing must already be
 * enabled in the pipeline.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.BackgroundOperations;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.BLL.Services.NamedPipe;
using System;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BLL.SignalR;
using Obdenix.HUB.BLL.SignalR.Filters;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.BLL.SignalR.Services;
using Obdenix.HUB.BLL.SignalR.Services.Box;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BLL.SignalR.Services.BackgroundOperations;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.BLL.SignalR.Services.WebRuntimes;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Common.SignalR.Abstraction;

namespace Obdenix.HUB.BLL.Extensions
{
    /// <summary>
    /// Extension methods for IServiceCollection.
    /// </summary>
    public static class ServiceCollectionExtensions
    {

        /// <summary>
        /// Register business logic services.
        /// </summary>
        /// <param name="services">Service collection.</param>
        /// <param name="configuration">Configuration.</param>
        public static void RegisterBusinessLogic(this IServiceCollection services, IConfiguration configuration)
        {
            // Gives hosted services up to 60 seconds to stop on shutdown. The Ignore setting keeps
            // the host running when a BackgroundService throws, rather than stopping the whole
            // application.
            services.Configure<HostOptions>(options =>
            {
                options.ShutdownTimeout = TimeSpan.FromSeconds(60);
                options.BackgroundServiceExceptionBehavior = BackgroundServiceExceptionBehavior.Ignore;
            });

            // Scoped services get one instance per DI scope, which in ASP.NET Core means one per
            // HTTP request.
            services.AddScoped<IAuthService, AuthService>();
            services.AddScoped<IAuthSessionService, AuthSessionService>();
            services.AddScoped<IBoxService, BoxService>();
            services.AddScoped<ILoggingService, LoggingService>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<ISecurityService, SecurityService>();
            services.AddScoped<ISharedConnectionService, SharedConnectionService>();
            services.AddScoped<ISharedVariableListService, SharedVariableListService>();
            services.AddScoped<IUserManagementService, UserManagementService>();
            // The connection string is read when the singleton is first resolved. If the key is
            // missing, null is passed to the constructor.
            services.AddSingleton<INotificationMessageService>(s => new NotificationMessageService(configuration["ConnectionStrings:ObdenixConnection"]));
            services.AddSingleton<IPushNotificationService>(s => new PushNotificationService(configuration["ConnectionStrings:ObdenixConnection"]));
            services.AddScoped<IJwtService, JwtService>();
            services.AddScoped<IUserGroupService, UserGroupService>();
            services.AddScoped<IBoxStatesService, BoxStatesService>();
            services.AddScoped<IApiKeyService, ApiKeyService>();
            services.AddScoped<IBoxAuthService, BoxAuthService>();
            services.AddScoped<IAccessRightService, AccessRightService>();
            services.AddScoped<IBoxGroupUpdateService, BoxGroupUpdateService>();
            services.AddScoped<IBoxPermissionsService, BoxPermissionsService>();
            services.AddScoped<IFileManagementService, FileManagementService>();
            services.AddScoped<IFileManagementAccessService, FileManagementAccessService>();
            services.AddScoped<IFileManagementStorageService, FileManagementStorageService>();

            // Scans this assembly, the one running this registration code, for MediatR handlers.
            services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(System.Reflection.Assembly.GetExecutingAssembly()));

            services.AddScoped<IFlowManagementService, FlowManagementService>();
            services.AddScoped<IWebRuntimeService, WebRuntimeService>();

            // Registered as a singleton so that all requests and scopes share one tracking state.
            services.AddSingleton<IWebRuntimeClientTrackingService, WebRuntimeClientTrackingService>();

            // Everything below is registered only when the process runs as the HUB project.
            if (ApplicationContext.CurrentProject == ProjectType.HUB)
            {
                services.AddScoped<INamedPipeCommunicationService, NamedPipeCommunicationService>();
                services.AddScoped<IMqttVariablesService, MqttVariablesService>();
                services.AddSingleton<IBackgroundOperationService, BackgroundOperationService>();
                // Hosted services are started in the order they are registered and stopped in
                // reverse order.
                services.AddHostedService<BoxGroupUpdateSchedulerHostedService>();
                // Transient means a new instance on every resolve.
                services.AddTransient<ISyncTestDataService, SyncTestDataService>();
                services.AddSingleton<IThumbnailService, ThumbnailService>();

                services.AddHostedService<UpdateBoxStatusHostedService>();
                services.AddHostedService<NamedPipeServerHostedService>();
                services.AddHostedService<BoxEventProcessingService>();
                services.AddHostedService<BoxGroupApplicationHostedService>();
                services.AddHostedService<SyncTestDataHostedService>();
                services.AddHostedService<BackgroundOperationHostedService>();
                services.AddScoped<IMqttDataExchangeService, MqttDataExchangeService>();
                // The singleton is registered first, and the hosted-service registration resolves
                // that same instance. Code that injects FlowManagementHostedService therefore
                // reaches the running worker. A plain AddHostedService would create a separate
                // instance that is reachable only as IHostedService.
                services.AddSingleton<FlowManagementHostedService>();
                services.AddHostedService<FlowManagementHostedService>(provider => provider.GetRequiredService<FlowManagementHostedService>());
                // Uses the same single-instance pattern as FlowManagementHostedService.
                services.AddSingleton<WebRuntimeManagementHostedService>();
                services.AddHostedService<WebRuntimeManagementHostedService>(provider => provider.GetRequiredService<WebRuntimeManagementHostedService>());

                services.AddSingleton<ILicenseKeyService, LicenseKeyService>();
                services.AddScoped<ILicenseService, LicenseService>();

                services.AddScoped<ISettingsService, SettingsService>();

                services.AddHostedService<WolSchedulerHostedService>();
                services.AddScoped<IBoxGroupUptimeScheduleService, BoxGroupUptimeScheduleService>();
            }
            else
            {
                // Non-HUB projects get a memory cache, a box state factory and a named-pipe
                // client, registered as the concrete HubNamedPipeClient type.
                services.AddMemoryCache();
                services.AddSingleton<IBoxStateFactory, BoxStateFactory>();
                services.AddSingleton<HubNamedPipeClient>();
            }
        }

        /// <summary>
        /// Register SignalR services.
        /// </summary>
        /// <param name="services">Service collection.</param>
        public static void RegisterSignalR(this IServiceCollection services)
        {
            // An open-generic registration, so every hub type uses CustomHubLifetimeManager. It is
            // placed before AddSignalR, which adds its default lifetime manager only when none is
            // registered yet.
            services.AddSingleton(typeof(HubLifetimeManager<>), typeof(CustomHubLifetimeManager<>));

            // Validation services are transient, while notification services are singletons that
            // can be shared across connections.
            services.AddTransient<ISignalrValidationService, SignalrValidationService>();
            services.AddSingleton<ISignalrListNotificationService, SignalrListNotificationService>();
            services.AddTransient<ISignalrListValidationService, SignalrListValidationService>();
            services.AddSingleton<ISignalrVariableNotificationService, SignalrVariableNotificationService>();
            services.AddTransient<ISignalrVariableValidationService, SignalrVariableValidationService>();
            services.AddSingleton<ISignalrBoxNotificationService, SignalrBoxNotificationService>();
            services.AddTransient<ISignalrBoxValidationService, SignalrBoxValidationService>();
            services.AddSingleton<ISignalrBoxOverviewNotificationService, SignalrBoxOverviewNotificationService>();
            services.AddTransient<ISignalrBoxOverviewValidationService, SignalrBoxOverviewValidationService>();
            services.AddSingleton<ISignalrOperationNotificationService, SignalrOperationNotificationService>();
            services.AddSingleton<ISignalrFlowProjectsNotificationService, SignalrFlowProjectsNotificationService>();
            services.AddTransient<ISignalrFlowProjectsValidationService, SignalrFlowProjectsValidationService>();
            services.AddSingleton<ISignalrWebRuntimeNotificationService, SignalrWebRuntimeNotificationService>();
            services.AddTransient<ISignalrWebRuntimeValidationService, SignalrWebRuntimeValidationService>();

            // The filter is added at hub-options level, so it runs for every hub method invocation
            // on every hub.
            services.AddSignalR(options => { options.AddFilter<AuthenticationFilter>(); });
        }

        /// <summary>
        /// Maps the SignalR hubs.
        /// </summary>
        /// <param name="app">Application builder.</param>
        public static void MapSignalRHubs(this IApplicationBuilder app)
        {
            app.UseEndpoints(endpoints =>
            {
                // This is the only hub mapped, and clients must connect on the /LiveUpdatesHub
                // path.
                endpoints.MapHub<LiveUpdatesHub>("/LiveUpdatesHub");
            });
        }
    }
}
