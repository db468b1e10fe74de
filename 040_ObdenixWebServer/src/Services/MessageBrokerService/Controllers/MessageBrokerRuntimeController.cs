/*
 * Exposes the runtime's management API to message-broker callers by forwarding each named call to
 * `RuntimeManagementService.RequestAsync` and wrapping the reply with `Result`. Each public method
 * is tagged with a `ControllerMethod` name, and that same string is passed on as the `apiPath`, so
 * the inbound call name and the outbound runtime path always match. Methods differ only in what
 * payload they send: nothing, the whole `parameters` dictionary, one value picked out of it, or a
 * small object built from it. Access is guarded by the class-level `Authorize` attribute plus, on
 * most methods, a role taken by `nameof` from `RolesClaim`. Three methods do more than forward:
 * device info adds a configuration value to the result, delete checks for an id first, and
 * resource upload adds the caller's role and username to the payload.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Services.MessageBrokerService.Attributes;
using Obdenix.WebServer.Services.UserManagement;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.WebServer.Services.MessageBrokerService.Controllers
{
    /// <summary>
    /// Holds no state of its own: every method relies on `RuntimeManagementService`,
    /// `WebServerConfiguration`, `UserManagementService` and `Result`, which come from
    /// `BaseController`. The class-level `Authorize` applies to every method, including those with
    /// no role attribute of their own.
    /// </summary>
    [Authorize]
    [ActionController]//ActionController has to be added, so our Controller can be found by the MessageBrokerService.
    internal class MessageBrokerRuntimeController : BaseController
    {
        /// <summary>
        /// Only hands the service provider to `BaseController`, which supplies the services used by
        /// every method below.
        /// </summary>
        public MessageBrokerRuntimeController(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Besides the runtime reply, this method attaches one web-server configuration value to
        /// the result, so clients get device info and channel policy in a single call.
        /// </summary>
        [ControllerMethod("ApiGetDeviceInfo")]
        public async Task<MessageBrokerResponse> GetDeviceInfoAsync(CancellationToken cancelationToken)
        {
            // Sends no payload, so the runtime answers from its own state alone.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDeviceInfo",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            // The boolean returned by `TryGetValue` is ignored. Whatever ends up in
            // `unsecureChannelDenied`, including the value left there when the key is missing, is
            // passed on unchanged.
            WebServerConfiguration.TryGetValue(key: "UnsecureChannelDisabled", out string unsecureChannelDenied);

            // The value is read under the key `UnsecureChannelDisabled` but sent under
            // `UnsecureChannelDenied`, so clients must look for the second name. This is the only
            // `Result` call here with a non-null second argument.
            return Result
            (
                response,
                (key: "UnsecureChannelDenied",
                value: unsecureChannelDenied
                ));
        }

        /// <summary>
        /// Has no role attribute, so any user who passes the class-level `Authorize` may call it;
        /// the reply is returned without an extra key/value pair.
        /// </summary>
        [ControllerMethod("ApiGetHostname")]
        public async Task<MessageBrokerResponse> GetHostnameAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetHostname",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Listing needs `CanManageVisualizations`, the same role as activating, deactivating,
        /// deleting and uploading, so one role covers the whole visualization life cycle.
        /// </summary>
        [ControllerMethod("ApiGetObdenixs")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> GetObdenixsAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetObdenixs",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Sends no payload, so the runtime decides alone what the folder holds and what to remove;
        /// callers cannot narrow the operation.
        /// </summary>
        [ControllerMethod("ApiClearObdenixsFolder")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ApiClearobdenixsfolderAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiClearObdenixsFolder",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Read-only browsing, guarded by `CanReadData` like the other data reads; no parameters
        /// are forwarded.
        /// </summary>
        [ControllerMethod("ApiGetDatabrowse")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> ApiGetDatabrowseAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDatabrowse",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }


        /// <summary>
        /// The data-debugger calls from here through `ApiDataDebuggerRunScript` all need
        /// `CanSetSystemSettings` rather than a data role.
        /// </summary>
        [ControllerMethod("ApiGetDataDebuggerTree")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiGetDataDebuggerTreeAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDataDebuggerTree",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Forwards the whole `parameters` dictionary unchanged, so any keys the caller sends reach
        /// the runtime as they are.
        /// </summary>
        [ControllerMethod("ApiGetDataDebuggerPreview")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiGetDataDebuggerPreviewAsync
        (
           Dictionary<string, object> parameters,
           CancellationToken cancelationToken
        )
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDataDebuggerPreview",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }


        /// <summary>
        /// Same shape as the preview call: the full dictionary goes through, and the runtime
        /// interprets the action it describes.
        /// </summary>
        [ControllerMethod("ApiDataDebuggerAction")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiDataDebuggerActionAsync
        (
           Dictionary<string, object> parameters,
           CancellationToken cancelationToken
        )
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDataDebuggerAction",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Unlike the other debugger calls, this one sends only the script value and not the whole
        /// dictionary.
        /// </summary>
        [ControllerMethod("ApiDataDebuggerRunScript")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiDataDebuggerRunScriptAsync
        (
           Dictionary<string, object> parameters,
           CancellationToken cancelationToken
        )
        {
            // `GetValueOrDefault` yields null when `script` is absent, so the runtime receives a
            // null payload instead of an error here. A null `parameters` dictionary makes this
            // call throw `ArgumentNullException` before anything is sent.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDataDebuggerRunScript",
                parameters.GetValueOrDefault("script"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// A data read that passes the full dictionary, so the selection criteria are defined
        /// entirely by the caller's keys.
        /// </summary>
        [ControllerMethod("ApiGetDataread")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> ApiGetDatareadAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDataread",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Same role and payload shape as `ApiGetDataread`; only the `apiPath` differs.
        /// </summary>
        [ControllerMethod("ApiGetRuntimeData")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> ApiGetRuntimeDataAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetRuntimeData",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// A write path that needs `CanWriteData`. Only the `content` entry is sent, and it is null
        /// when the key is missing.
        /// </summary>
        [ControllerMethod("ApiRuntimeData")]
        [Authorize(Roles = nameof(RolesClaim.CanWriteData))]
        public async Task<MessageBrokerResponse> ApiRuntimeDataAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // Picking out `content` means other keys in the request are dropped. For example,
            // `{content: X, extra: Y}` reaches the runtime as just `X`.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiRuntimeData",
                parameters.GetValueOrDefault("content"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Forwards the whole dictionary; the read role `CanReadData` is enough.
        /// </summary>
        [ControllerMethod("ApiGetVariables")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> ApiGetVariablesAsync(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetVariables",
                parameters,
                cancellationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// A write that needs `CanWriteData`. Unlike `ApiRuntimeData`, the entire dictionary is
        /// sent rather than a single `content` entry.
        /// </summary>
        [ControllerMethod("ApiDatapush")]
        [Authorize(Roles = nameof(RolesClaim.CanWriteData))]
        public async Task<MessageBrokerResponse> ApiDatapushAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDatapush",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Only the `id` entry is sent. A missing `id` is not rejected here and reaches the runtime
        /// as null.
        /// </summary>
        [ControllerMethod("ApiActivate")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ApiActivateAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The raw `id` object is passed through without conversion, so its type is whatever
            // the broker put in the dictionary.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiActivate",
                parameters.GetValueOrDefault("id"),
                cancelationToken
            );

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Mirrors `ApiActivateAsync`: same role and same single `id` payload, with null sent when
        /// the key is missing.
        /// </summary>
        [ControllerMethod("ApiDeactivate")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ApiDeactivateAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDeactivate",
                parameters.GetValueOrDefault("id"),
                cancelationToken
            );

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Unlike activate and deactivate, this method checks for `id` itself and never calls the
        /// runtime without one.
        /// </summary>
        [ControllerMethod("ApiDeleteObdenix")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ApiDeleteObdenixAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // `ContainsKey` checks only that the key exists; an entry whose value is null still
            // takes this branch and is sent as null.
            if (parameters.ContainsKey("id"))
            {
                var response = await RuntimeManagementService.RequestAsync
                (
                    apiPath: "ApiDeleteObdenix",
                    parameters["id"],
                    cancelationToken
                );
                return Result
                (
                    response,
                    null
                );
            }
            else
            {
                // Builds a local error reply in the same `PipeServerResponse` shape the runtime
                // returns, so the caller cannot tell by type whether the runtime was contacted.
                // The error carries status code 500.
                PipeCommunication.PipeServerResponse serverResponse = new()
                {
                    HasError = true,
                    ErrorMessage = $"Obdenix ID not found. ID has to be in the form of 'id=<id-string>'.",
                    StatusCode = 500
                };
                // This branch completes without any await, so the method returns the error
                // immediately.
                return Result
                (
                    serverResponse,
                    null
                );
            }
        }

        /// <summary>
        /// Accepts two request shapes: a `Package` entry with optional flags, which is repacked
        /// into a JSON object, or a bare `file` entry forwarded as is.
        /// </summary>
        [ControllerMethod("ApiUpload")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> UploadAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // Starts as null so that, when neither `Package` nor `file` is present, the runtime is
            // sent a null payload.
            object package = null;

            // When `Package` is present, each entry is cast to `string` and missing flags default
            // to `""`. For example, `{Package: "p", DeleteDatabase: "true"}` becomes
            // `{RuntimeFile: "p", UploadDefinedData: "", DeleteDatabase: "true"}`. A value that is
            // present but not a string makes the cast throw `InvalidCastException`.
            if (parameters.ContainsKey("Package"))
            {            
                package = new JObject
                {
                    { "RuntimeFile", (string)parameters.GetValueOrDefault("Package", string.Empty) },
                    { "UploadDefinedData", (string)(parameters.GetValueOrDefault("UploadDefinedData", string.Empty)) },
                    { "DeleteDatabase", (string)(parameters.GetValueOrDefault("DeleteDatabase", string.Empty)) }
                };
            }
            else
            {
                package = parameters.GetValueOrDefault("file");
            }

            // `package` is a `JObject` in the first branch and the raw `file` value otherwise, so
            // the runtime's `ApiUpload` handler must accept both shapes.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiUpload",
                package,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Sends no payload; the runtime itself determines which item counts as the default.
        /// </summary>
        [ControllerMethod("ApiGetDefaultobdenix")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ApiGetDefaultobdenixAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDefaultobdenix",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Reading properties already needs `CanSetProperties`, the same role as writing them, so
        /// read and write access cannot be granted separately here.
        /// </summary>
        [ControllerMethod("ApiGetProperties")]
        [Authorize(Roles = nameof(RolesClaim.CanSetProperties))]
        public async Task<MessageBrokerResponse> ApiGetPropertiesAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetProperties",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Forwards the full dictionary as the new property data.
        /// </summary>
        [ControllerMethod("ApiProperties")]
        [Authorize(Roles = nameof(RolesClaim.CanSetProperties))]
        public async Task<MessageBrokerResponse> ApiPropertiesAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiProperties",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Sends no payload, so it acts only as a signal to the runtime. Any ordering against
        /// `ApiProperties` is left to the caller.
        /// </summary>
        [ControllerMethod("ApiPropertiesupdated")]
        [Authorize(Roles = nameof(RolesClaim.CanSetProperties))]
        public async Task<MessageBrokerResponse> ApiPropertiesupdatedAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiPropertiesupdated",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The only method guarded by `CanSetResources`; the whole dictionary is forwarded.
        /// </summary>
        [ControllerMethod("ApiGetResourcelist")]
        [Authorize(Roles = nameof(RolesClaim.CanSetResources))]
        public async Task<MessageBrokerResponse> ApiGetResourcelistAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetResourcelist",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Has no role attribute, so system properties can be read by any authorized user. Changing
        /// them through `ApiSystemProperties` or `ApiUpdateSystemProperties` needs
        /// `CanSetProperties`.
        /// </summary>
        [ControllerMethod("ApiGetSystemProperties")]
        public async Task<MessageBrokerResponse> ApiGetSystemPropertiesAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetSystemProperties",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Has no role attribute and sends no payload; the runtime's reply is returned as is.
        /// </summary>
        [ControllerMethod("ApiGetVoip")]
        public async Task<MessageBrokerResponse> ApiGetVoipAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetVoip",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// One of two write paths for system properties, with the same role and payload shape as
        /// the next method; they differ only in `apiPath`.
        /// </summary>
        [ControllerMethod("ApiSystemProperties")]
        [Authorize(Roles = nameof(RolesClaim.CanSetProperties))]
        public async Task<MessageBrokerResponse> ApiSystemPropertiesAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiSystemProperties",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Forwards the full dictionary to the update path. The difference from
        /// `ApiSystemProperties` lies in how the runtime handles each path.
        /// </summary>
        [ControllerMethod("ApiUpdateSystemProperties")]
        [Authorize(Roles = nameof(RolesClaim.CanSetProperties))]
        public async Task<MessageBrokerResponse> ApiUpdateSystemPropertiesAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiUpdateSystemProperties",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Reading the proxy setting is open to any authorized user, while writing it through
        /// `ApiProxy` needs `CanSetSystemSettings`.
        /// </summary>
        [ControllerMethod("ApiGetProxy")]
        public async Task<MessageBrokerResponse> ApiGetProxyAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetProxy",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Sends the entire dictionary as the proxy configuration.
        /// </summary>
        [ControllerMethod("ApiProxy")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiProxyAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiProxy",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The read side of a get/set pair; the matching setter is `ApiConnections`.
        /// </summary>
        [ControllerMethod("ApiGetConnections")]
        public async Task<MessageBrokerResponse> ApiGetConnectionsAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetConnections",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Only the `content` entry is forwarded, as in `ApiRuntimeData`, so extra keys are dropped
        /// and a missing key sends null.
        /// </summary>
        [ControllerMethod("ApiConnections")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiConnectionsAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiConnections",
                parameters.GetValueOrDefault("content"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Reading the display settings needs no role beyond the class-level `Authorize`.
        /// </summary>
        [ControllerMethod("ApiGetDisplay")]
        public async Task<MessageBrokerResponse> ApiGetDisplayAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDisplay",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Sends the full dictionary, unlike the connections setter, which extracts `content`.
        /// </summary>
        [ControllerMethod("ApiDisplay")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiDisplayAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDisplay",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The only method guarded by `CanTakeScreenshot`; it takes no parameters, so the capture
        /// settings are chosen by the runtime.
        /// </summary>
        [ControllerMethod("ApiGetScreenshot")]
        [Authorize(Roles = nameof(RolesClaim.CanTakeScreenshot))]
        public async Task<MessageBrokerResponse> ApiGetScreenshotAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetScreenshot",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Scanning for networks is open to any authorized user, while connecting and disconnecting
        /// need `CanSetSystemSettings`.
        /// </summary>
        [ControllerMethod("ApiGetWifiNetworks")]
        public async Task<MessageBrokerResponse> ApiGetWifiNetworksAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetWifiNetworks",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Passes the full dictionary, so any network and credential fields travel to the runtime
        /// exactly as the caller sent them.
        /// </summary>
        [ControllerMethod("ApiConnectWifi")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiConnectwifiAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiConnectWifi",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Takes no parameters, so it cannot target a specific network; the runtime decides what to
        /// disconnect.
        /// </summary>
        [ControllerMethod("ApiDisconnectWifi")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> ApiDisconnectwifiAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiDisconnectWifi",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Here the `ControllerMethod` name and `apiPath` lack the `Api` prefix used by most other
        /// methods; callers must use `DeleteRuntimeLogs` exactly.
        /// </summary>
        [ControllerMethod("DeleteRuntimeLogs")]
        [Authorize(Roles = nameof(RolesClaim.CanManageLogs))]
        public async Task<MessageBrokerResponse> DeleteLogsAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "DeleteRuntimeLogs",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }


        /// <summary>
        /// Only `logPeriod` is sent; when it is missing, the runtime receives null and chooses its
        /// own default.
        /// </summary>
        [ControllerMethod("ApiGetLogList")]
        [Authorize(Roles = nameof(RolesClaim.CanManageLogs))]
        public async Task<MessageBrokerResponse> ApiGetLogListAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync(
                apiPath: "ApiGetLogList",
                parameters.GetValueOrDefault("logPeriod"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Only the `path` entry is forwarded, without validation here, so any path restrictions
        /// are up to the runtime.
        /// </summary>
        [ControllerMethod("GetLocalFile")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> GetObdenixsLocalFileAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "GetLocalFile",
                parameters.GetValueOrDefault("path"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// This method's parameter list marks `parameters` as nullable, and the conditional access
        /// below turns a null dictionary into a null payload instead of an exception.
        /// </summary>
        [ControllerMethod("ApiGetFunctions")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> GetFunctionScripts(Dictionary<string, object>? parameters, CancellationToken cancelationToken)
        {
            // With `?.`, a null dictionary and a missing `name` key both send null, which the
            // runtime then treats as one and the same request.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetFunctions",
                parameters?.GetValueOrDefault("name"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Unlike the function listing, this passes the whole dictionary and has no null guard, so
        /// a null `parameters` is forwarded as null.
        /// </summary>
        [ControllerMethod("ApiGetFunctionParameter")]
        [Authorize(Roles = nameof(RolesClaim.CanReadData))]
        public async Task<MessageBrokerResponse> GetFunctionScriptParameter(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetFunctionParameter",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The parameter is marked nullable, but it is dereferenced without a guard. The caller
        /// must supply a dictionary that holds a `JObject` under `json`, or the call fails before
        /// reaching the runtime.
        /// </summary>
        [ControllerMethod("ApiExecuteFunction")]
        [Authorize(Roles = nameof(RolesClaim.CanWriteData))]
        public async Task<MessageBrokerResponse> ExecuteFunctionScript(Dictionary<string, object>? parameters, CancellationToken cancelationToken)
        {
            // The explicit cast throws `InvalidCastException` if `json` holds anything other than
            // a `JObject`; a missing key yields null, and the next line then throws
            // `NullReferenceException`.
            JObject json = (JObject)parameters.GetValueOrDefault("json");
            // Inserts the function name as the first property and changes the caller's object in
            // place. For example, `{"a":1}` with name `f` becomes `{"#FunctionName":"f","a":1}`.
            // Json.NET rejects a duplicate property name, so input that already has
            // `#FunctionName` throws.
            json.AddFirst(new JProperty("#FunctionName", parameters.GetValueOrDefault("name")));

            // The payload is the changed `JObject` alone; any other keys in `parameters` besides
            // `json` and `name` are not forwarded.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiExecuteFunction",
                json,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The only method that takes the logged-in user and role. It adds both to the payload so
        /// the runtime can act on who is uploading.
        /// </summary>
        [ControllerMethod("ResourceUpload")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ResourceUploadAsync(Dictionary<string, object> parameters, User loggedInUser, Role loggedInUserRole, CancellationToken cancellationToken)
        {
            // A role passed in by the caller takes priority; only when it is null is the role
            // looked up by username and Windows-admin flag. `loggedInUser` must be non-null in
            // every case, because the next lines read its `Username`.
            var userRole = loggedInUserRole ?? await UserManagementService.RoleGetByUsernameAsync(loggedInUser.IsWindowsAdmin, username: loggedInUser.Username).ConfigureAwait(continueOnCapturedContext: false);

            // `Dictionary.Add` throws `ArgumentException` if the caller already sent a `role` or
            // `username` key, so these names are reserved for this method. The additions also
            // change the caller's dictionary in place.
            parameters.Add("role", userRole);
            parameters.Add("username", loggedInUser.Username);

            // Sends the whole dictionary, now with `role` and `username` added, to the runtime.
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ResourceUpload",
                parameters,
                cancellationToken
            ).ConfigureAwait(continueOnCapturedContext: false); ;

            return Result(response, null);
        }

        /// <summary>
        /// Forwards the full dictionary unchanged and, unlike the upload, adds no user or role
        /// information.
        /// </summary>
        [ControllerMethod("ResourceDownload")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> ResourceDownloadAsync(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ResourceDownload",
                parameters,
                cancellationToken
            ).ConfigureAwait(continueOnCapturedContext: false); ;

            return Result(response, null);
        }


        /// <summary>
        /// Same pattern as `ResourceDownload`: the role is `CanManageVisualizations` and the full
        /// dictionary is passed through unchanged.
        /// </summary>
        [ControllerMethod("ApiGetStoredEdge")]
        [Authorize(Roles = nameof(RolesClaim.CanManageVisualizations))]
        public async Task<MessageBrokerResponse> GetStoredObdenixEdge(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetStoredEdge",
                parameters,
                cancellationToken
            ).ConfigureAwait(continueOnCapturedContext: false); ;

            return Result(response, null);
        }

        /// <summary>
        /// Listing devices is open to any authorized user, while choosing one through
        /// `SetAudioOutputDevice` needs `CanSetSystemSettings`.
        /// </summary>
        [ControllerMethod("GetAudioOutputDevices")]
        public async Task<MessageBrokerResponse> GetAudioOutputDevices(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "GetAudioOutputDevices",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Only the `id` entry is sent; a missing `id` reaches the runtime as null, not as a local
        /// error as in `ApiDeleteObdenixAsync`.
        /// </summary>
        [ControllerMethod("SetAudioOutputDevice")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> SetAudioOutputDevice(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "SetAudioOutputDevice",
                parameters.GetValueOrDefault("id"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// The read half of the capture-device pair, with no payload and no role beyond the
        /// class-level `Authorize`.
        /// </summary>
        [ControllerMethod("GetCaptureDevices")]
        public async Task<MessageBrokerResponse> GetCaptureDevices(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "GetCaptureDevices",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Mirrors `SetAudioOutputDevice`: same role and the same single `id` payload, which is
        /// null when the key is missing.
        /// </summary>
        [ControllerMethod("SetCaptureDevice")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> SetCaptureDevice(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "SetCaptureDevice",
                parameters.GetValueOrDefault("id"),
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Reading the debug mode is open to any authorized user; changing it through
        /// `ApiSetDebugMode` needs `CanSetSystemSettings`.
        /// </summary>
        [ControllerMethod("ApiGetDebugMode")]
        public async Task<MessageBrokerResponse> GetDebugModeAsync(CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiGetDebugMode",
                null,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }

        /// <summary>
        /// Forwards the whole dictionary instead of a single flag, so whatever keys the caller
        /// sends determine the new mode.
        /// </summary>
        [ControllerMethod("ApiSetDebugMode")]
        [Authorize(Roles = nameof(RolesClaim.CanSetSystemSettings))]
        public async Task<MessageBrokerResponse> SetDebugModeAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            var response = await RuntimeManagementService.RequestAsync
            (
                apiPath: "ApiSetDebugMode",
                parameters,
                cancelationToken
            ).ConfigureAwait(continueOnCapturedContext: false);

            return Result
            (
                response,
                null
            );
        }
    }
}
