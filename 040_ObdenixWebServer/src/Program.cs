using System.IO;
using System.Security.Cryptography.X509Certificates;
using Asp.Versioning;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Obdenix.Common.Logging;
using Obdenix.WebServer;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Certification;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.Middlewares;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.LogicControllers;
using Obdenix.WebServer.Services;
using Obdenix.WebServer.Services.MessageBrokerService;
using Obdenix.WebServer.Services.ObdenixHubAuthentication;
using Swashbuckle.AspNetCore.Filters;

// The box's web API. Settings: "LocalStateDir" (folder of users.json, roles.json and
// WebServer/WebServer.config; c:\ProgramData\Obdenix\LocalState\ on a box) and the ASP.NET "Urls".
// A restart (new certificate names, a Wi-Fi or network change) runs it again from here.
start:
var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWindowsService();

var localStateDir = builder.Configuration["LocalStateDir"];
if (!string.IsNullOrWhiteSpace(localStateDir))
{
    Constants.ObdenixUserLocalStateDir = Path.GetFullPath(localStateDir) + Path.DirectorySeparatorChar;
}

Directory.CreateDirectory(Constants.ObdenixUserLocalStateDir);
Log.Init(Path.Combine(Constants.ObdenixUserLocalStateDir, "Logs", "WebServer"));

// The service certificate HOSTNAME.pfx serves the HTTPS addresses.
var certificatePath = CertificationService.EnsureServiceCertificate();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(certificatePath, null)));

builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<RuntimeManagementService>();
builder.Services.AddSingleton<ManagementService>();

builder.Services.AddControllers(options =>
    {
        options.Filters.Add<GlobalExceptionFilter>();
        options.ModelBinderProviders.Insert(0, new ReadBodyContentBinderProvider());
        options.ModelBinderProviders.Insert(0, new FromFormFilesBinderProvider());
    })
    .AddNewtonsoftJson();

builder.Services.AddApiVersioning(options =>
    {
        options.DefaultApiVersion = new ApiVersion(1, 0);
        options.AssumeDefaultVersionWhenUnspecified = true;
        options.ReportApiVersions = true;
        options.ApiVersionReader = ApiVersionReader.Combine(new UrlSegmentApiVersionReader(), new QueryStringApiVersionReader());
    })
    .AddMvc()
    .AddApiExplorer(options =>
    {
        options.GroupNameFormat = "'v'V";
        options.SubstituteApiVersionInUrl = true;
    });

builder.Services.AddSwaggerGen(options =>
{
    options.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Obdenix Box API", Version = "1" });
    options.SwaggerDoc("v2", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Obdenix Box API", Version = "2" });
    options.EnableAnnotations();
    options.ExampleFilters();
    options.CustomSchemaIds(type => type.FullName);
});
builder.Services.AddSwaggerExamplesFromAssemblyOf<WebPipeServer>();

builder.Services.AddAuthentication(BasicAuthenticationDefaults.AuthenticationScheme)
    .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthenticationDefaults.AuthenticationScheme, null)
    .AddScheme<AuthenticationSchemeOptions, TokenAuthenticationHandler>(TokenAuthenticationDefaults.AuthenticationScheme, null)
    .AddScheme<AuthenticationSchemeOptions, DeviceUserTokenAuthenticationHandler>(DeviceUserTokenAuthenticationDefaults.AuthenticationScheme, null)
    .AddCookie("CookieAuthentication", options => options.LoginPath = "/login")
    .AddCookie("CookieAuthenticationSecure", options =>
    {
        options.LoginPath = "/login";
        options.Cookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
    });
builder.Services.AddAuthorization();

var app = builder.Build();

app.UseStatusCodePages(context => ContentHelper.GenerateErrorPageAsync(context.HttpContext));
app.UseRouting();
app.UseCheckingSecureChannel();
app.UseAuthentication();
app.UseAuthorization();
app.UseSwagger();
app.UseSwaggerUI(options =>
{
    options.SwaggerEndpoint("/swagger/v1/swagger.json", "v1");
    options.SwaggerEndpoint("/swagger/v2/swagger.json", "v2");
});
app.MapControllers();

ControllerModel.Init();
var restartRequested = false;
ControllerModel.Controllers.Environment.RestartRequested += (_, _) =>
{
    restartRequested = true;
    app.Lifetime.StopApplication();
};
await ObdenixHubPublicKeyService.InitializeObdenixHubKeysAsync();

// The pipe server takes Windows pipe security; where that is missing the web API runs without it.
var webPipeServer = new WebPipeServer();
try
{
    webPipeServer.Start();
}
catch (PlatformNotSupportedException exception)
{
    await Log.Warning("The web server pipe server is not started: " + exception.Message);
}
_ = Task.Run(MessageBrokerService.StartServerAsync);

await Log.Info("The web server starts.");
await app.RunAsync();

await webPipeServer.StopAsync();
await MessageBrokerService.StopServerAsync();
ControllerModel.Controllers.Dispose();

if (restartRequested)
{
    goto start;
}

/// <summary>
/// The entry point; public so that tests can host the web server.
/// </summary>
public partial class Program;
