/*
 * Exposes HTTP endpoints that relay device, data and configuration operations to the runtime
 * management service. Each action turns its route, query, body or form input into a request name
 * and one parameter: none, a string, an int, a dictionary or a JObject. It then awaits
 * RuntimeManagementService.RequestAsync with the request's cancellation token and returns that
 * result as the action result. A few actions do more: device info adds response headers, delete
 * checks for an id, upload collects optional JSON side files and clears the time zone cache,
 * resource upload attaches the caller's role and name, proxy raises a change event, and function
 * execution stamps the function name into the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Swagger.ExampleModels;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.Filters;
using System.Text;
using Obdenix.WebServer.Core.Proxy;
using Obdenix.WebServer.Services.UserManagement;
using Role = Obdenix.WebServer.Services.UserManagement.Role;
using UserManagementService = Obdenix.WebServer.Services.UserManagement.UserManagementService;

namespace Obdenix.WebServer.ApiControllers
{
    /// <summary>
    /// The class-level Authorize accepts any of the five listed schemes. Actions that also carry
    /// Authorize(Roles = ...) need both an authenticated user and that role. Actions with no role
    /// attribute need only authentication. The two device-listing actions marked AllowAnonymous
    /// skip the class requirement entirely. Because there is no controller route prefix, each
    /// action's template stands on its own.
    /// </summary>
    [UseJsonResultForErrors]
    [ProcessActionResult]
    [Authorize(AuthenticationSchemes = "CookieAuthentication,CookieAuthenticationSecure,TokenAuthentication,DeviceUserTokenAuthentication,BasicAuthentication")]
    public class RuntimeApiManagementServiceController : BaseApiController
    {
        public RuntimeApiManagementServiceController(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Returns the runtime's device info and adds two response headers. The headers are written
        /// only after the runtime request has completed, so an exception from RequestAsync means
        /// neither header is set.
        /// </summary>
        [HttpGet("/api/deviceinfo")]
        [AllowEmptyPassword]
        public async Task<object> GetDeviceInfoAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDeviceInfo", cancellationToken: cancellationToken).ConfigureAwait(false);
            // The configuration key "UnsecureChannelDisabled" is reported under a different header
            // name, "UnsecureChannelDenied". The value is copied as the configured string, not
            // parsed.
            WebServerConfiguration.TryGetValue("UnsecureChannelDisabled", out string unsecureChannelDenied);
            Response.Headers["UnsecureChannelDenied"] = unsecureChannelDenied;
            // The value is formatted through string interpolation, so the header carries
            // IsWindowsAdminUser's ToString text.
            Response.Headers["IsWindowsAdminUser"] = $"{IsWindowsAdminUser}";
            return result;
        }

        [HttpGet("/api/hostname")]
        [AllowEmptyPassword]
        public async Task<object> GetHostnameAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetHostname", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// This read needs the CanManageVisualizations role. That is the same role the later
        /// activate, delete and upload actions require.
        /// </summary>
        [HttpGet("/api/obdenixs")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> GetObdenixsAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetObdenixs", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// A POST with no parameter. Whatever clearing happens is done by the runtime, and this
        /// action performs no confirmation or check of its own.
        /// </summary>
        [HttpPost("/api/clearobdenixsfolder")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ApiClearobdenixsfolderAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiClearObdenixsFolder", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/databrowse")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> ApiGetDatabrowseAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDatabrowse", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/datadebugger/tree")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiGetDataDebuggerTreeAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDataDebuggerTree", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The three query values are forwarded under the same key names. A missing query value
        /// becomes a null entry rather than a missing key.
        /// </summary>
        [HttpGet("/api/datadebugger/preview")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiGetDataDebuggerPreviewAsync([FromQuery] string id, [FromQuery] string name, [FromQuery] string type, CancellationToken cancellationToken)
        {
            var parameter = new Dictionary<string, object> { { "id", id }, { "name", name }, { "type", type } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetDataDebuggerPreview", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// args is forwarded as the raw query string and is not parsed here. For
        /// ?id=1&amp;name=n&amp;type=t&amp;args=a,b the runtime receives args "a,b".
        /// </summary>
        [HttpPost("/api/datadebugger/action")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiDataDebuggerActionAsync([FromQuery] string id, [FromQuery] string name, [FromQuery] string type, [FromQuery] string args, CancellationToken cancellationToken)
        {
            var parameter = new Dictionary<string, object> { { "id", id }, { "name", name }, { "type", type }, { "args", args } };
            var result = await RuntimeManagementService.RequestAsync("ApiDataDebuggerAction", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The script is the request body as bound by ReadBodyContent. It is sent as a plain string
        /// parameter rather than inside a dictionary.
        /// </summary>
        [HttpPost("/api/datadebugger/runscript")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiDataDebuggerRunScriptAsync([ReadBodyContent(false)] string script, CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiDataDebuggerRunScript", script, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/dataread")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> ApiGetDatareadAsync([FromQuery] string name, [FromQuery] string datakey, CancellationToken cancellationToken)
        {
            var parameter = new Dictionary<string, object> { { "name", name}, { "datakey", datakey } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetDataread", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// lineNumber is a nullable int, so an absent or empty query value gives null instead of 0.
        /// Text that is not a number fails model binding rather than reaching the runtime.
        /// </summary>
        [HttpGet("/api/data")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> ApiGetRuntimeDataAsync([FromQuery] string name, [FromQuery] int? lineNumber, [FromQuery] string columnNames, [FromQuery] string obdenixId, CancellationToken cancellationToken)
        {
            // The query parameter obdenixId is forwarded under the key "visualizationId", not its
            // own name. For example, ?name=t&lineNumber=3&obdenixId=v1 yields {name:"t",
            // lineNumber:3, columnNames:null, visualizationId:"v1"}.
            var parameter = new Dictionary<string, object> { { "name", name }, { "lineNumber", lineNumber }, { "columnNames", columnNames }, { "visualizationId", obdenixId } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetRuntimeData", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// type carries no binding attribute, so default model binding supplies it. It is null when
        /// the request omits it.
        /// </summary>
        [HttpGet("/api/variable")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> ApiGetVariablesAsync(string type, CancellationToken cancellationToken)
        {
            var parameter = new Dictionary<string, object> { { "type", type } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetVariables", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/data")]
        [Authorize(Roles = "CanWriteData")]
        [ProducesResponseType(typeof(void), StatusCodes.Status200OK)]
        [SwaggerRequestExample(typeof(string), typeof(PostApiRuntimeData))]
        public async Task<object> ApiRuntimeDataAsync([ReadBodyContent(false)] string content, [FromQuery] string obdenixId, CancellationToken cancellationToken)
        {
            // A missing obdenixId is replaced by an empty string, so the runtime always sees a
            // string id. For example, body "x=1" with no query id gives
            // {"ObdenixId":"","Content":"x=1"}.
            var newInput = new JObject
            {
                { "ObdenixId", obdenixId ?? string.Empty },
                { "Content", content }
            };

            // The JObject is serialized to JSON text with ToString before sending. The runtime
            // therefore receives a string here, unlike the stored-edge POST, which passes the
            // JObject itself.
            var result = await RuntimeManagementService.RequestAsync("ApiRuntimeData", newInput.ToString(), cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/datapush")]
        [Authorize(Roles = "CanWriteData")]
        public async Task<object> ApiDatapushAsync([FromQuery] string datakey, CancellationToken cancellationToken)
        {
            using MemoryStream ms = new MemoryStream();
            // The whole request body is buffered in memory before forwarding. An empty body yields
            // a zero-length byte array, not null.
            await HttpContext.Request.Body.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);

            var bytes = ms.ToArray();

            // The query value datakey is forwarded under the key "name". The raw bytes go under
            // "data" with no text decoding.
            var parameter = new Dictionary<string, object> { { "name", datakey }, { "data", bytes } };
            var result = await RuntimeManagementService.RequestAsync("ApiDatapush", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/storededge")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ApiGetStoredEdge([FromQuery] string obdenixId, CancellationToken cancellationToken)
        {
            // The key is "ObdenixId" with a capital O, matching the stored-edge POST body key
            // below rather than the lower-case keys of other actions.
            var parameter = new Dictionary<string, object> { { "ObdenixId", obdenixId } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetStoredEdge", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/storededge")]
        [Authorize(Roles = "CanManageVisualizations")]
        [ProducesResponseType(typeof(void), StatusCodes.Status200OK)]
        [SwaggerRequestExample(typeof(object), typeof(PostApiSetStoredEdge))]
        public async Task<object> ApiSetStoredEdge([FromQuery] string obdenixId, [FromBody] JObject edgeMapping, CancellationToken cancellationToken)
        {
            // obdenixId is not defaulted here, unlike POST /api/data. When the query omits it, the
            // property is present with a JSON null value.
            var newInput = new JObject
            {
                { "ObdenixId", obdenixId },
                { "EdgeMapping", edgeMapping }
            };

            // The JObject is passed as an object, not serialized to text first.
            var result = await RuntimeManagementService.RequestAsync("ApiSetStoredEdge", newInput, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/activate")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ApiActivateAsync([FromQuery] string id, CancellationToken cancellationToken)
        {
            // The id is sent as a bare string. A missing query id arrives at the runtime as null.
            var result = await RuntimeManagementService.RequestAsync("ApiActivate", id, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/deactivate")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ApiDeactivateAsync([FromQuery] string id, CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiDeactivate", id, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/delete")]
        [Authorize(Roles = "CanManageVisualizations")]
        [SwaggerRequestExample(typeof(object), typeof(DeleteApiDeleteObdenix))]
        public async Task<object> ApiDeleteObdenixAsync([ReadBodyContent] Dictionary<string, string> content, CancellationToken cancellationToken)
        {
            // The id check runs before any runtime request. A body with no "id" entry gets an
            // error response built locally, and nothing is sent to the runtime.
            if (!content.ContainsKey("id"))
            {
                // The error is shaped as a PipeServerResponse with StatusCode 500. Callers
                // therefore see it in the same form as an error result coming back from
                // RequestAsync.
                return new PipeServerResponse() { HasError = true, ErrorMessage = "Obdenix ID not found. ID has to be in the form of 'id=<id-string>'.", StatusCode = 500 };
            }

            // Only the id value is forwarded. Any other entries in the body dictionary are
            // dropped.
            var result = await RuntimeManagementService.RequestAsync("ApiDeleteObdenix", content["id"], cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The multipart body limit is 1024 * 1024 * 1024 = 1,073,741,824 bytes. The main runtime
        /// file arrives through the FromFormFiles binding as a byte array.
        /// </summary>
        [HttpPost("/api/upload")]
        [Authorize(Roles = "CanManageVisualizations")]
        [RequestFormLimits(MultipartBodyLengthLimit = 1024 * 1024 * 1024)]
        public async Task<object> UploadAsync([FromFormFiles() ]byte[] file, CancellationToken cancellationToken)
        {
            // Both side-file texts stay null unless a matching file is found. Null becomes a JSON
            // null in the request sent to the runtime.
            string uploadDefinedData = null;
            string deleteDatabaseData = null;
            IFormCollection formCollection = HttpContext.Request.Form;
            // Side files are looked for only when the form holds more than one file. A single-file
            // upload therefore always sends null for both.
            if (formCollection.Files.Count > 1)
            {
                foreach (IFormFile fileEntry in formCollection.Files)
                {
                    // File names are compared exactly and case-sensitively. If two form files
                    // share a matching name, the later one in form order overwrites the earlier
                    // text.
                    if (fileEntry.FileName == "UploadDefinedData.json") 
                    {
                        using var readStream = new MemoryStream();
                        await fileEntry.CopyToAsync(readStream, cancellationToken).ConfigureAwait(false);
                        byte[] uploadDataJsonBytes = readStream.ToArray();
                        // The side file bytes are decoded as UTF-8 and passed on as text. They are
                        // not parsed as JSON at this point.
                        uploadDefinedData = Encoding.UTF8.GetString(uploadDataJsonBytes);
                        // The continue skips the DeleteDatabase check for a file already
                        // recognised. Files with neither name, including the runtime file itself,
                        // are passed over.
                        continue;
                    }
                    if (fileEntry.FileName == "DeleteDatabase.json")
                    {
                        using var readStream = new MemoryStream();
                        await fileEntry.CopyToAsync(readStream, cancellationToken).ConfigureAwait(false);
                        byte[] deleteDatabaseJsonBytes = readStream.ToArray();
                        deleteDatabaseData = Encoding.UTF8.GetString(deleteDatabaseJsonBytes);
                    }
                }
            }

            // The byte array becomes a JValue holding bytes. It is written as a base64 string when
            // the JObject is serialized.
            var newInput = new JObject
            {
                { "RuntimeFile", file },
                { "UploadDefinedData", uploadDefinedData },
                { "DeleteDatabase", deleteDatabaseData },
            };

            var result = await RuntimeManagementService.RequestAsync("ApiUpload", newInput, cancellationToken).ConfigureAwait(false);

            // Clears .NET's cached time zone data so that later TimeZoneInfo.Local lookups in this
            // process read the system setting again. This only runs if RequestAsync returned
            // without throwing.
            TimeZoneInfo.ClearCachedData();

            return result;
        }

        [HttpGet("/api/defaultobdenix")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ApiGetDefaultobdenixAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDefaultobdenix", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/properties")]
        [Authorize(Roles = "CanSetProperties")]
        public async Task<object> ApiGetPropertiesAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetProperties", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/properties")]
        [Authorize(Roles = "CanSetProperties")]
        [SwaggerRequestExample(typeof(object), typeof(PostApiProperties))]
        public async Task<object> ApiPropertiesAsync([ReadBodyContent] Dictionary<string, string> properties, CancellationToken cancellationToken)
        {
            // The body dictionary is forwarded unchanged. Key names and values are not validated
            // here.
            var result = await RuntimeManagementService.RequestAsync("ApiProperties", properties, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// A bodiless POST. The request name is the whole message, and there is no parameter.
        /// </summary>
        [HttpPost("/api/propertiesupdated")]
        [Authorize(Roles = "CanSetProperties")]
        public async Task<object> ApiPropertiesupdatedAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiPropertiesupdated", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// forWebAccess is a non-nullable bool, so an absent query value binds as false. lessThanKb
        /// is passed as the raw string and not parsed into a number here.
        /// </summary>
        [Authorize(Roles = "CanSetResources")]
        [HttpGet("/api/resourcelist")]
        public async Task<object> ApiGetResourcelistAsync([FromQuery] string id, [FromQuery] bool forWebAccess, [FromQuery] string lessThanKb, CancellationToken cancellationToken)
        {
            var parameter = new Dictionary<string, object> { { "id", id }, { "forWebAccess", forWebAccess }, { "lessThanKb", lessThanKb } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetResourcelist", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/resourcedownload")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ResourceDownloadAsync([FromQuery] string id, [FromQuery] string resid, CancellationToken cancellationToken)
        {
            // Both ids are forwarded as given. A missing resid arrives at the runtime as null.
            var parameter = new Dictionary<string, object> { { "id", id },
                { "resid", resid } };
            var result = await RuntimeManagementService.RequestAsync("ResourceDownload", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The request size limit is 30 * 1000 * 1024 = 30,720,000 bytes. That is well below the
        /// upload action's limit.
        /// </summary>
        [HttpPost("api/resourceupload")]
        [Authorize(Roles = "CanManageVisualizations")]
        [RequestSizeLimit(30 * 1000 * 1024)]
        public async Task<object> ResourceUploadAsync([FromQuery] string id ,[FromQuery] string resid, [FromFormFiles()] byte[] file,CancellationToken cancellationToken)
        {
            // RolesFromObdenixHub is used when it is not null. Otherwise the role is looked up
            // through UserManagementService using IsWindowsAdminUser and the logged-in user name.
            // This lookup is awaited before the runtime request is built.
            Role serverRole = RolesFromObdenixHub ?? await UserManagementService.RoleGetByUsernameAsync(IsWindowsAdminUser, LoggedInUserName).ConfigureAwait(false);
            // Unlike the other actions, this one sends the caller's role object and user name
            // along with the ids and file bytes.
            var parameter = new Dictionary<string, object> { { "id", id }, { "role" , serverRole}
                ,{ "resid", resid }, { "file", file }, { "username", LoggedInUserName } };

            var result = await RuntimeManagementService.RequestAsync("ResourceUpload", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// There is no role attribute here, so any user authenticated by one of the class-level
        /// schemes can call this. The same holds for the voip, proxy GET, connections GET, display
        /// GET, display resolution GET and wifi list actions.
        /// </summary>
        [HttpGet("/api/systemproperties")]
        public async Task<object> ApiGetSystemPropertiesAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetSystemProperties", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The voip payload is the raw body string, sent under the request name "ApiSetVoip". The
        /// route name and the request name differ here.
        /// </summary>
        [HttpPost("/api/setvoipdata")]
        public async Task<object> ApiSetVoipDataAsync([ReadBodyContent(false)] string voip, CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiSetVoip", voip, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/getvoipdata")]
        public async Task<object> ApiGetVoipDataAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetVoip", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// This action and the next take the same body shape. They differ only in the request name
        /// sent to the runtime.
        /// </summary>
        [HttpPost("/api/systemproperties")]
        [Authorize(Roles = "CanSetProperties")]
        public async Task<object> ApiSystemPropertiesAsync([ReadBodyContent] Dictionary<string, string> properties, CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiSystemProperties", properties, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/updatesystemproperties")]
        [Authorize(Roles = "CanSetProperties")]
        public async Task<object> ApiUpdateSystemPropertiesAsync([ReadBodyContent] Dictionary<string, string> properties, CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiUpdateSystemProperties", properties, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/proxy")]
        public async Task<object> ApiGetProxyAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetProxy", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/proxy")]
        [Authorize(Roles = "CanSetSystemSettings")]
        [SwaggerRequestExample(typeof(ProxyPostSwaggerExampleModel), typeof(ProxyPostSwaggerExample))]
        public async Task<object> ApiProxyAsync([ReadBodyContent()] [SwaggerRequestBody(Required = true)] Dictionary<string, string> properties, CancellationToken cancellationToken)
        {
            // The proxy settings dictionary is forwarded unchanged.
            var result = await RuntimeManagementService.RequestAsync("ApiProxy", properties, cancellationToken).ConfigureAwait(false);
            // The proxy change event is raised after the runtime returns, whatever the content of
            // that result. It is skipped only when RequestAsync throws.
            ProxyManager.RaiseProxyChangedEvent();
            return result;
        }

        [HttpGet("/api/connections")]
        public async Task<object> ApiGetConnectionsAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetConnections", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/connections")]
        [Authorize(Roles = "CanSetSystemSettings")]
        [SwaggerRequestExample(typeof(object), typeof(PostApiConnections))]
        public async Task<object> ApiConnectionsAsync([ReadBodyContent(false)] string content, CancellationToken cancellationToken)
        {
            // The connections body is forwarded as one string. No parsing is done here.
            var result = await RuntimeManagementService.RequestAsync("ApiConnections", content, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/display")]
        public async Task<object> ApiGetDisplayAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDisplay", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut("/api/display")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiDisplayAsync([FromQuery] string height, [FromQuery] string width, [FromQuery] string orientation, [FromQuery] string restart, CancellationToken cancellationToken)
        {
            // All four values are forwarded as strings. restart is not converted to a bool, so its
            // interpretation is left to the runtime.
            var parameter = new Dictionary<string, object> { { "height", height }, { "width", width }, { "orientation", orientation }, { "restart", restart } };
            var result = await RuntimeManagementService.RequestAsync("ApiDisplay", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/displayResolution")]
        public async Task<object> ApiGetDisplayResolutionAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDisplayResolution", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut("/api/displayResolution")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiDisplayResolutionAsync([FromQuery] string height, [FromQuery] string width, [FromQuery] string refreshRate, CancellationToken cancellationToken)
        {
            // Height, width and refresh rate are passed as unparsed strings.
            var parameter = new Dictionary<string, object> { { "height", height }, { "width", width }, { "refreshRate", refreshRate } };
            var result = await RuntimeManagementService.RequestAsync("ApiDisplayResolution", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Both route templates map to this one action, so a client may request the screenshot with
        /// or without the .png suffix.
        /// </summary>
        [HttpGet("/api/screenshot")]
        [HttpGet("/api/screenshot.png")]
        [Authorize(Roles = "CanTakeScreenshot")]
        public async Task<object> ApiGetScreenshotAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetScreenshot", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("/api/getwifinetworks")]
        public async Task<object> ApiGetWifiNetworksAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetWifiNetworks", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/connectwifi")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiConnectwifiAsync([FromQuery] string method, [FromQuery] string sSID, [FromQuery] string password, [FromQuery] string isHidden, CancellationToken cancellationToken)
        {
            // Keys are renamed to capitalized forms, for example sSID becomes "SSID". isHidden is
            // passed as the raw string.
            var parameter = new Dictionary<string, object> { { "Method", method }, { "SSID", sSID }, { "Password", password }, { "IsHidden", isHidden } };
            var result = await RuntimeManagementService.RequestAsync("ApiConnectWifi", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost("/api/disconnectwifi")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ApiDisconnectwifiAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiDisconnectWifi", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// This route sits at /logs, outside the /api prefix, and uses HTTP DELETE. It sends the
        /// request name "DeleteRuntimeLogs" with no parameter.
        /// </summary>
        [HttpDelete("/logs")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<object> DeleteLogsAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [Authorize(Roles = "CanManageLogs")]
        [HttpGet("/api/loglist")]
        public async Task<object> ApiGetLogListAsync([FromQuery] LogPeriod logPeriod, string version, CancellationToken cancellationToken)
        {
            // logPeriod is bound from the query into the LogPeriod type. The enum or object
            // itself, not its text, is placed in the dictionary.
            var parameter = new Dictionary<string, object> { { "LogPeriod", logPeriod }, { "Version", version } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetLogList", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet]
        [Route("/obdenixs/{param}")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> GetObdenixsLocalFileAsync(CancellationToken cancellationToken)
        {
            // The full request path, including the /obdenixs/ prefix, is forwarded. The {param}
            // route value is not read. For example, /obdenixs/index.html sends
            // "/obdenixs/index.html". The query string is not included, and {param} matches a
            // single path segment only.
            var result = await RuntimeManagementService.RequestAsync("GetLocalFile", HttpContext.Request.Path.Value, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet]
        [Route("/api/functions/{name?}")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> GetFunctionScripts(string name, CancellationToken cancellationToken)
        {
            // name is optional. /api/functions sends null, and /api/functions/foo sends "foo".
            var result = await RuntimeManagementService.RequestAsync("ApiGetFunctions", name, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet]
        [Route("/api/functions/{name}/{paramname}")]
        [Authorize(Roles = "CanReadData")]
        public async Task<object> GetFunctionScriptParameter(string name, string paramname, CancellationToken cancellationToken)
        {
            // Route values are packed under "FunctionName" and "ParameterName". This dictionary
            // has string values rather than object values.
            var parameter = new Dictionary<string, string> { { "FunctionName", name }, { "ParameterName", paramname } };
            var result = await RuntimeManagementService.RequestAsync("ApiGetFunctionParameter", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPost]
        [Route("/api/functions/{name}")]
        [Authorize(Roles = "CanWriteData")]
        public async Task<object> ExecuteFunctionScript(string name, [FromBody] JObject json, CancellationToken cancellationToken)
        {
            // The function name is inserted as the first property of the caller's JSON. If the
            // body already has a "#FunctionName" property, JObject rejects the duplicate and
            // throws before any runtime request.
            json.AddFirst(new JProperty("#FunctionName", name));
            var result = await RuntimeManagementService.RequestAsync("ApiExecuteFunction", json, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet]
        [Route("/api/environmentid")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> GetEnvironmentId(CancellationToken cancellationToken)
        {
            // The parameter is passed explicitly as null.
            var result = await RuntimeManagementService.RequestAsync("ApiGetEnvironmentId", null, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut]
        [Route("/api/environmentid")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> SetEnvironmentId([FromBody] string environmentId, CancellationToken cancellationToken)
        {
            // environmentId is bound from the body. With a JSON input formatter it must be a JSON
            // string literal such as "env1".
            var result = await RuntimeManagementService.RequestAsync("ApiSetEnvironmentId", environmentId, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpDelete]
        [Route("/api/environmentid")]
        [Authorize(Roles = "CanManageVisualizations")]
        public async Task<object> ClearEnvironmentId(CancellationToken cancellationToken)
        {
            // Clearing uses the same request name as setting, with an empty string as the value.
            // DELETE is therefore equivalent to a PUT of "".
            var result = await RuntimeManagementService.RequestAsync("ApiSetEnvironmentId", string.Empty, cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so this listing needs no
        /// authentication. The same applies to the capture-device listing below.
        /// </summary>
        [HttpGet("Device/GetAudioOutputDevices/")]
        [AllowAnonymous]
        [AllowUnsecureAddress]
        public async Task<object> GetAudioOutputDevices(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("GetAudioOutputDevices", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut("Device/SetAudioOutputDevice/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> SetAudioOutputDevice([FromQuery] int id, CancellationToken cancellationToken)
        {
            // id is a non-nullable int, so a request without an id query value binds 0 and
            // forwards 0.
            var result = await RuntimeManagementService.RequestAsync("SetAudioOutputDevice", id, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet("Device/GetCaptureDevices/")]
        [AllowAnonymous]
        [AllowUnsecureAddress]
        public async Task<object> GetCaptureDevices(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("GetCaptureDevices", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut("Device/SetCaptureDevice/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> SetCaptureDevice([FromQuery] int id, CancellationToken cancellationToken)
        {
            // As with the audio device, a missing id forwards 0.
            var result = await RuntimeManagementService.RequestAsync("SetCaptureDevice", id, cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpGet]
        [Route("/api/debugmode")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> GetDebugModeAsync(CancellationToken cancellationToken)
        {
            var result = await RuntimeManagementService.RequestAsync("ApiGetDebugMode", cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }

        [HttpPut]
        [Route("/api/debugmode")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> SetDebugModeAsync(string debugMode, CancellationToken cancellationToken)
        {
            // debugMode comes from default model binding and is forwarded as a string under
            // "DebugMode". An absent value is sent as null.
            var parameter = new Dictionary<string, string> { { "DebugMode", debugMode } };
            var result = await RuntimeManagementService.RequestAsync("ApiSetDebugMode", parameter, cancellationToken).ConfigureAwait(false);
            return result;
        }
    }
}
