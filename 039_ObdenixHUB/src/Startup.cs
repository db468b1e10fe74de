/*
 * Sets up the ASP.NET Core host for the hub. ConfigureServices registers data access, box
 * connection, SignalR, Swagger, forwarding, MVC, business logic, authentication and an MQTT
 * broker. Before it finishes it uses its own short-lived DbContext to update the schema, fill in
 * settings, run one-time repairs chosen by the version the update step returns, and shrink list
 * columns. The broker is built once, checked by the two MQTT handlers here, wrapped in a singleton
 * MQTTHubServer and started by Configure. Configure then builds the request pipeline and starts
 * the MQTT data exchange and box update work in the background without awaiting them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BoxConnection.Extensions;
using Obdenix.HUB.Common;
using Obdenix.HUB.Core;
using Obdenix.HUB.Core.Extensions;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Serilog;
using Obdenix.HUB.DataBase;
using Yarp.ReverseProxy.Forwarder;
using Obdenix.HUB.Web.Common;
using Obdenix.HUB.Web.Common.Extensions;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.MQTT;
using MQTTnet.Server;
using MQTTnet;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.Common.Helpers;
using Microsoft.Extensions.FileProviders;
using System.Collections.Generic;
using NSwag.AspNetCore;
using Obdenix.HUB.Middleware;

namespace Obdenix.HUB
{
    /// <summary>
    /// Startup Class
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Set once in the constructor and read both during ConfigureServices and by the MQTT
        /// handlers, which run long after startup.
        /// </summary>
        private IConfiguration Configuration { get; }

        /// <summary>
        /// API Startup
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="env"></param>
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Configure Services
        /// </summary>
        /// <param name="services"></param>
        public void ConfigureServices(IServiceCollection services)
        {
            // Copied into a static value before any service is registered; it is null when the key
            // is missing from configuration.
            BLL.Constants.ApplicationConstants.ApplicationSettingsParams.CertificateSerialNumber = Configuration["ApplicationSettings:CertificateSerialNumber"];
            services.RegisterDataAccess(Configuration, "ObdenixHub");
            services.RegisterObdenixBoxConnection(Configuration);
            services.RegisterSignalR();
            services.AddSwagger();
            services.AddHttpForwarder();

            // Options are built by hand, outside dependency injection, so startup can query the
            // database before the service provider exists.
            DbContextOptionsBuilder<ObdenixHubDataBaseContext> options = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
            options.UseSqlServer(Configuration["ConnectionStrings:ObdenixConnection"], SqlServerRetryPolicy.Configure);

            // The context is disposed when this block ends, so it is good only for work done while
            // ConfigureServices runs.
            using (ObdenixHubDataBaseContext dbContext = new ObdenixHubDataBaseContext(options.Options))
            {
                // Negotiate authentication is added only when the Windows SSO setting is on; JWT
                // authentication is added further down in every case.
                if (WindowsSsoSettings.IsEnabled(Configuration))
                {
                    services.AddAuthentication().AddNegotiate();
                }

                services.AddMvc().AddMvcOptions(o =>
                {
                    // Endpoint routing must be off for UseMvcWithDefaultRoute in Configure to be
                    // accepted.
                    o.EnableEndpointRouting = false;
                });

                // -- Add services to the container 
                services.AddCors();
                services.AddControllers();
                services.RegisterBusinessLogic(Configuration);

                services.AddControllersWithViews(opts =>
                {
                    // Added as global filters, so they run for every controller action and page.
                    opts.Filters.Add<SerilogLoggingPageFilter>();
                    opts.Filters.Add<SerilogLoggingActionFilter>();
                });

                services.AddHealthChecks();
                // Runs before any setting is read below. The returned version decides which
                // one-time repairs run, and a null result skips all of them.
                DataBaseVersion oldVersion = DataBaseUpdateProcessor.Run(Configuration["ConnectionStrings:ObdenixConnection"]);
                ConfigureExternalHubListener();

                // Any exception in the reads or repairs below is swallowed without logging, and
                // startup carries on.
                try
                {
                    ObdenixHUBDatabase obdenixDatabase = new(dbContext);
                    // .Result blocks synchronously because ConfigureServices cannot be async.
                    Setting setting = obdenixDatabase.Settings.FirstOrDefaultAsync(p => p.SettingName == "FileStorageRoot").Result;
                    Setting? externalHubUrlSetting = obdenixDatabase.Settings.FirstOrDefaultAsync(p => p.SettingName == "ExternalHubUrl").Result;
                    ExternalHubAddressHelper.ConfiguredValue = externalHubUrlSetting?.SettingValue;

                    // Only an existing row with a blank value is filled in; a missing
                    // FileStorageRoot row stays missing.
                    if (setting != null && string.IsNullOrWhiteSpace(setting.SettingValue))
                    {
                        // If no value is available use the relative default path
                        setting.SettingValue = HubDataFolderDefaults.FileStorageFolder;
                        obdenixDatabase.Settings.Update(setting);
                        obdenixDatabase.SaveChangesAsync().Wait();
                    }

                    // Each version gate is checked on its own, so a database older than all three
                    // thresholds runs every block, in this order.
                    if (oldVersion != null && oldVersion.SmallerThan(new DataBaseVersion(1, 24, 0, 0)))
                    {
                        obdenixDatabase.SharedConnectionRepository.UpdateSharedConnectionEncryption();
                        obdenixDatabase.BoxTrustRequestRepository.UpdateBoxTrustRequestEncryption();
                        obdenixDatabase.Boxes.UpdateBoxEncryption();
                        obdenixDatabase.RefreshTokenRepository.UpdateRefreshTokenEncryption();
                        obdenixDatabase.UserGroupBoxRepository.UpdateUserGroupBoxEncryption();
                    }

                    if (oldVersion != null && oldVersion.SmallerThan(new DataBaseVersion(1, 25, 0, 0)))
                    {
                        RepairFileStorageLocation(obdenixDatabase);
                    }

                    if (oldVersion != null && oldVersion.SmallerThan(new DataBaseVersion(1, 26, 0, 0)))
                    {
                        RepairHubFlowFolderLocation(obdenixDatabase);
                    }
                }
                catch
                {
                }

                // Runs after the repairs and before JWT setup, and blocks startup until the shrink
                // is done.
                OptimizeExistingListColumns(dbContext);

                services.AddJwtAuthentication(Configuration, dbContext);

                // Defaults used when a setting row is missing or unreadable. A missing row gives a
                // NullReferenceException, which is caught, so the server stays disabled on port
                // -1.
                bool mqttServerEnabled = false;
                int mqttPort = -1;

                try
                {
                    ObdenixHUBDatabase obdenixDatabase = new(dbContext);
                    // The match is exact and case-sensitive, so "yes" or "YES" leaves the server
                    // disabled. If this line succeeds but the port fails to parse, the server
                    // stays enabled with port -1.
                    mqttServerEnabled = obdenixDatabase.Settings.FirstOrDefaultAsync(p => p.SettingName == "MQTTServerEnabled").Result.SettingValue == "Yes";
                    mqttPort = int.Parse(obdenixDatabase.Settings.FirstOrDefaultAsync(p => p.SettingName == "MQTTServerPort").Result.SettingValue);
                }
                catch
                {
                }

                // The options are built even when the server is disabled, and then carry whatever
                // port was read, or -1.
                MqttServerOptionsBuilder mqttServerBuilder = new MqttServerOptionsBuilder()
                    .WithDefaultEndpoint()
                    .WithDefaultEndpointPort(mqttPort);

                MqttServerOptions mqttServerOptions = mqttServerBuilder.Build();
                // The broker is started by MQTTHubServer, and only while its setting is on.
                MqttServer mqttBroker = new MqttServerFactory().CreateMqttServer(mqttServerOptions);
                // Both handlers are attached before the broker is handed to MQTTHubServer, so
                // every connection and subscription goes through them.
                mqttBroker.ValidatingConnectionAsync += ValidateMqttConnectionAsync;
                mqttBroker.InterceptingSubscriptionAsync += ValidateMqttSubscriptionAsync;
                Serilog.Log.Information("MQTT Server Configured");

                // The enabled flag read above is passed in. The broker and its options are created
                // here, not by the container, and shared through this singleton.
                services.AddSingleton<IMqttHubServer>(s => new MQTTHubServer(mqttBroker, mqttServerOptions, s.GetService<IServiceProvider>(), mqttServerEnabled));
                services.AddSingleton<IMqttDataExchangeClient, MqttDataExchangeClient>();

                services.AddMemoryCache();
                services.AddSingleton<BLL.Abstractions.Services.ILicenseKeyService, BLL.Services.LicenseKeyService>();
                services.AddSingleton<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();
                services.AddSingleton<BLL.Helpers.BoxUpdateProcessor>();
            }
        }

        /// <summary>
        /// Each subscription creates a new authentication service from the connection string. The
        /// subscription is let through only when ValidateTopic returns true for the filter's topic.
        /// </summary>
        private async Task ValidateMqttSubscriptionAsync(InterceptingSubscriptionEventArgs context)
        {
            MQTTHubServerAuthenticationService authenticationService = new(Configuration["ConnectionStrings:ObdenixConnection"]);
            bool validationResult = await authenticationService.ValidateTopic(context.TopicFilter.Topic);
            if (validationResult)
            {
                context.ProcessSubscription = true;
            }
            else
            {
                context.ProcessSubscription = false;
            }
        }

        /// <summary>
        /// Only the client's password is checked, as a user group key; the user name is not looked
        /// at. A rejected key is answered with BadUserNameOrPassword.
        /// </summary>
        private async Task ValidateMqttConnectionAsync(ValidatingConnectionEventArgs context)
        {
            MQTTHubServerAuthenticationService authenticationService = new(Configuration["ConnectionStrings:ObdenixConnection"]);
            bool validationResult = await authenticationService.ValidateUserGroupKey(context.Password);
            if (validationResult)
            {
                context.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.Success;
            }
            else
            {
                context.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.BadUserNameOrPassword;
            }
        }

        /// <summary>
        /// Configure
        /// </summary>
        /// <param name="app"></param>
        /// <param name="env"></param>
        /// <param name="serviceProvider"></param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IServiceProvider serviceProvider)
        {

            // Registered first so the request log covers the whole pipeline. GetLevel is given the
            // "Health checks" name to leave out of the log.
            app.UseSerilogRequestLogging(opts =>
            {
                opts.EnrichDiagnosticContext = BLL.Core.Logging.LogHelper.EnrichFromRequest;
                opts.GetLevel = BLL.Core.Logging.LogHelper.GetLevel(exclude: new[] { "Health checks" });
            });

            IMqttHubServer mqttServer = app.ApplicationServices.GetService<IMqttHubServer>();
            // Not awaited, so Configure goes on at once and any failure stays in the returned
            // task.
            mqttServer.StartServerAsync();

            // Runs on the thread pool in its own scope, so scoped services are resolved and
            // disposed with it. Startup does not wait for InitializeAsync.
            Task.Run(async () =>
            {
                using IServiceScope scope = app.ApplicationServices.CreateScope();
                IMqttDataExchangeService mqttDataExchangeService = scope.ServiceProvider.GetService<IMqttDataExchangeService>();
                await mqttDataExchangeService.InitializeAsync();
            });

            // SPA fallback that acts after the rest of the pipeline has run. For example, GET
            // /dashboard/settings ending in 404 has no extension and no "/api/" prefix, so it is
            // rewritten to /index.html and the pipeline runs again. /api/items or /logo.png ending
            // in 404 keep their 404.
            app.Use(async (context, next) =>
            {
                await next();

                // When path not exist and has no extension it is SPA Angular path so send the angular index.html
                if (context.Response.StatusCode == 404)
                {
                    // Index.html
                    if (!Path.HasExtension(context.Request.Path.Value))
                    {
                        // Not API Request
                        if (!context.Request.Path.Value.StartsWith("/api/"))
                        {
                            // The second pass reuses the same response, so it can only succeed if
                            // nothing has been written to the response yet. The prefix test is
                            // case-sensitive, and a bare "/api" path is rewritten.
                            context.Request.Path = "/index.html";
                            await next();
                        }
                    }
                }
            });

            // -- Configure the HTTP request pipeline 
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Placed after the developer exception page, so in development both are registered,
            // with this one later in the pipeline.
            app.ConfigureExceptionHandler();
            // Any origin, header and method is allowed for every request.
            app.UseCors(builder => builder.AllowAnyOrigin()
                .AllowAnyHeader()
                .AllowAnyMethod());

            app.UseRouting();
            app.UseAuthentication();
            app.UseWebSockets();
            // Placed after authentication and WebSockets, so the proxy middleware sees the
            // authenticated user and WebSocket support is already in place.
            app.UseMiddleware<WebRuntimeProxyMiddleware>();
            app.UseOpenApi();
            app.UseSwaggerUi();

            // MVC routes run before the static file middleware below, so a file is served only
            // when no controller route handles the request.
            app.UseMvcWithDefaultRoute();

            // When there is no web root, the content root is used. For example, a content root of
            // /app gives /app/wwwroot/browser.
            string spaBrowserRoot = Path.Combine(env.WebRootPath ?? Path.Combine(env.ContentRootPath, "wwwroot"), "browser");
            if (Directory.Exists(spaBrowserRoot))
            {
                PhysicalFileProvider spaFileProvider = new(spaBrowserRoot);
                app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = spaFileProvider });
                app.UseStaticFiles(new StaticFileOptions { FileProvider = spaFileProvider });
            }
            else
            {
                Serilog.Log.Warning("No SPA assets found at {BrowserRootPath} - static file serving is disabled.", spaBrowserRoot);
            }

            // Authorization comes after static files, so the SPA assets are served without passing
            // through it.
            app.UseAuthorization();

            app.MapSignalRHubs();
            // The health checks registered above; the request log leaves out this endpoint's "Health checks" name.
            app.UseEndpoints(endpoints => endpoints.MapHealthChecks("/health"));
            // Resolved from the provider passed to Configure. Run() executes on a background
            // thread that is not awaited, so its exceptions are not observed here.
            BLL.Helpers.BoxUpdateProcessor boxUpdateProcessor = serviceProvider.GetService<BLL.Helpers.BoxUpdateProcessor>();
            Task.Run(() =>
            {
                boxUpdateProcessor.Run();
            });
        }

        /// <summary>
        /// Sizes the already existing list columns down to their smallest fitting length
        /// while the Hub is starting, when the database marks this work as pending.
        /// The pending flag is removed afterwards.
        /// </summary>
        private void OptimizeExistingListColumns(ObdenixHubDataBaseContext dbContext)
        {
            // The shrink helper connects with the raw connection string, apart from the EF
            // context.
            string? connectionString = Configuration["ConnectionStrings:ObdenixConnection"];

            try
            {
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    return;
                }

                ObdenixHUBDatabase obdenixDatabase = new(dbContext);
                // Only the presence of this row matters; its value is never read.
                Setting? pendingSetting = obdenixDatabase.Settings.FirstOrDefault(s => s.SettingName == "ExistingListColumnsOptimizationPending");
                if (pendingSetting == null)
                {
                    return;
                }

                Serilog.Log.Information("Sizing existing list columns down to their smallest fitting length. The Hub will finish starting when this is done...");

                // GetAwaiter().GetResult() blocks until every listed table has been handled, which
                // is why the startup log says the Hub waits.
                Data.Common.Helpers.ListColumnShrinkHelper.ShrinkSummary summary =
                    Data.Common.Helpers.ListColumnShrinkHelper.ShrinkAllListColumnsAsync(
                        connectionString,
                        new[] { "variablelist", "flowlist" },
                        TimeSpan.Zero).GetAwaiter().GetResult();

                // The pending row is removed only after the shrink returns. If anything throws,
                // the row stays and the work runs again at the next start.
                obdenixDatabase.Settings.Remove(pendingSetting);
                obdenixDatabase.SaveChangesAsync().Wait();

                Serilog.Log.Information(
                    "Existing list columns sized down: {Columns} column(s) across {Tables} table(s) ({Failed} table(s) skipped).",
                    summary.ColumnsShrunk,
                    summary.TablesProcessed,
                    summary.TablesFailed);
            }
            catch (Exception ex)
            {
                // The error is logged and startup continues with the flag still set.
                Serilog.Log.Error(ex, "Sizing existing list columns down failed. The Hub starts with the current column lengths.");
            }
        }

        /// <summary>
        /// Kestrel only knows all listening addresses once the host has started, so they
        /// are read from its configuration instead of the hosting environment.
        /// </summary>
        private void ConfigureExternalHubListener()
        {
            try
            {
                List<KeyValuePair<string, string>> endpoints = Configuration.GetSection("Kestrel:Endpoints")
                    .GetChildren()
                    .Select(endpoint => new KeyValuePair<string, string>(endpoint.Key, endpoint["Url"]))
                    .Where(endpoint => !string.IsNullOrWhiteSpace(endpoint.Value))
                    .ToList();

                // When reading fails, the listener is left as it was and a warning is logged.
                ExternalHubAddressHelper.ConfigureListener(endpoints);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "The Hub's Kestrel endpoints could not be read; external addresses will fall back to the current request.");
            }
        }

        /// <summary>
        /// A relative fileStorageRoot path used to be resolved against the working directory.
        /// The repair resolves it against the application directory, moves the files
        /// of the file storage there when it is possible and stores the full path. 
        /// </summary>
        /// <param name="obdenixDatabase"></param>
        private static void RepairFileStorageLocation(ObdenixHUBDatabase obdenixDatabase)
        {
            try
            {
                Setting setting = obdenixDatabase.Settings.FirstOrDefault(s => s.SettingName == "FileStorageRoot");
                if (setting == null || string.IsNullOrEmpty(setting.SettingValue)) { return; }

                string fileStoragePath = setting.SettingValue;
                // Only relative values need repair. A full path, or an empty value on the line
                // above, leaves everything as it is.
                if (Path.IsPathFullyQualified(fileStoragePath)) { return; }//nothing to do

                // A relative DirectoryInfo resolves against the current working directory, and the
                // new one against the application base directory. For example, with "FileStorage",
                // a working directory of /srv/work and a base of /opt/hub/, old is
                // /srv/work/FileStorage and new is /opt/hub/FileStorage.
                DirectoryInfo fileStorageRootDirectory = new(fileStoragePath);//this is the old location
                DirectoryInfo newFileStorageRootDirectory = new(Path.Join(AppDomain.CurrentDomain.BaseDirectory, fileStoragePath));//this is the new relative location
                // A missing old folder returns early, so the setting keeps its relative value.
                if (!fileStorageRootDirectory.Exists) { return; }//find nothing, so nothing to do

                List<string> givenFiles = Directory.GetFiles(fileStorageRootDirectory.FullName, "*.*", SearchOption.AllDirectories).ToList();
                if (givenFiles.Count == 0)
                {
                    // Delete() is not recursive. An old folder with no files but with subfolders
                    // throws, which lands in the catch, and the setting is not updated.
                    fileStorageRootDirectory.Delete();
                    return;
                }

                // Create the new directory
                if (!newFileStorageRootDirectory.Exists) { newFileStorageRootDirectory.Create(); }

                // Get the file entries from the database to find the files on disk that belong to the file storage
                List<Data.Models.FileManagementBlobHead> files = obdenixDatabase.FileManagementBlobHeadRepository.GetAll();
                // Directory entries have no file on disk, so they are skipped.
                List<Data.Models.FileManagementBlobHead> withoutDirectories = files.Where(f => !f.IsDirectory).ToList();

                List<string> candidateFiles = new();
                foreach (Data.Models.FileManagementBlobHead blob in withoutDirectories)
                {
                    // Each blob yields two candidates directly under the old root: its disk name,
                    // and the same base name with .pbvar. For example, "a1b2.bin" gives "a1b2.bin"
                    // and "a1b2.pbvar". Files in subfolders never match.
                    candidateFiles.Add(Path.Join(fileStorageRootDirectory.FullName, blob.UniqueNameOnDisk));
                    candidateFiles.Add(Path.Join(fileStorageRootDirectory.FullName, Path.GetFileNameWithoutExtension(blob.UniqueNameOnDisk) + ".pbvar"));
                }

                // Intersect compares full path strings exactly, so only files that are both on
                // disk and known to the database are moved. Other files stay where they are.
                List<string> allFilesToCopy = givenFiles.Intersect(candidateFiles).ToList();

                foreach (string file in allFilesToCopy)
                {
                    FileInfo sourceInfo = new(file);
                    FileInfo destInfo = new(Path.Join(newFileStorageRootDirectory.FullName, sourceInfo.Name));
                    // An existing destination file is never overwritten, and its source stays in
                    // the old folder.
                    if (!destInfo.Exists) { sourceInfo.MoveTo(destInfo.FullName); }
                }

                // The old folder is deleted only if nothing is left in it. The setting moves to
                // the new path either way.
                givenFiles = Directory.GetFiles(fileStorageRootDirectory.FullName, "*.*", SearchOption.AllDirectories).ToList();
                if (givenFiles.Count == 0) { fileStorageRootDirectory.Delete(); }

                setting.SettingValue = newFileStorageRootDirectory.FullName;
                obdenixDatabase.Settings.Update(setting);
                obdenixDatabase.SaveChangesAsync().Wait();

                Serilog.Log.Information("File storage location repaired successfully");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Repairing file storage location failed.");
                Serilog.Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// A relative hub flow folder used to be resolved against the working directory.
        /// Move it below the application directory and store the full path.
        /// </summary>
        private static void RepairHubFlowFolderLocation(ObdenixHUBDatabase obdenixDatabase)
        {
            try
            {
                Setting setting = obdenixDatabase.Settings.FirstOrDefault(s => s.SettingName == "HubFlowFolder");
                // A missing row or a blank value means there is nothing to repair.
                if (setting == null || string.IsNullOrWhiteSpace(setting.SettingValue)) { return; }

                string hubFlowFolder = setting.SettingValue;
                if (Path.IsPathFullyQualified(hubFlowFolder)) { return; }

                DirectoryInfo legacyDirectory = new(hubFlowFolder);
                // GetFullPath collapses "..". For example, "../flows" with a base of /opt/hub/
                // becomes /opt/flows, so the comparison below works on normalized paths.
                DirectoryInfo newDirectory = new(Path.GetFullPath(Path.Join(AppDomain.CurrentDomain.BaseDirectory, hubFlowFolder)));
                // Nothing is moved when the old folder is absent or already resolves to the new
                // location; the comparison ignores case.
                if (legacyDirectory.Exists && !string.Equals(legacyDirectory.FullName, newDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    MoveDirectory(legacyDirectory, newDirectory);
                }

                // The full path is stored even when there was nothing to move.
                setting.SettingValue = newDirectory.FullName;
                obdenixDatabase.Settings.Update(setting);
                obdenixDatabase.SaveChangesAsync().Wait();

                Serilog.Log.Information("Hub flow folder location repaired successfully");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Repairing hub flow folder location failed.");
                Serilog.Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Moves the whole tree in one step when source and destination share a path root and the
        /// destination does not exist. Otherwise it merges recursively: subfolders first, then
        /// files, skipping any file that already exists at the destination. A source folder is
        /// deleted only once it is empty, so skipped files keep their folders in place.
        /// </summary>
        private static void MoveDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            bool sameRoot = string.Equals(Path.GetPathRoot(source.FullName), Path.GetPathRoot(destination.FullName), StringComparison.OrdinalIgnoreCase);
            if (sameRoot && !destination.Exists)
            {
                source.MoveTo(destination.FullName);
                return;
            }

            if (!destination.Exists) { destination.Create(); }

            foreach (DirectoryInfo sourceSubDirectory in source.GetDirectories())
            {
                MoveDirectory(sourceSubDirectory, new DirectoryInfo(Path.Combine(destination.FullName, sourceSubDirectory.Name)));
            }

            foreach (FileInfo sourceFile in source.GetFiles())
            {
                string destinationFile = Path.Combine(destination.FullName, sourceFile.Name);
                if (!File.Exists(destinationFile))
                {
                    sourceFile.MoveTo(destinationFile);
                }
            }

            if (!source.EnumerateFileSystemInfos().Any())
            {
                source.Delete();
            }
        }
    }
}
