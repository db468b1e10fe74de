/*
 * Connects Lua scripts to the hub service. Its methods read and write the hub URL and user group
 * key stored in the current page's ObdenixHubInfo, join a hub through the web server client,
 * upload decoded base64 files and post notifications. Values set by seturl and setgroupkey are
 * shared state that checkconnection, geturl and the send functions read later, so a script must
 * set them before making those calls. Bad arguments and failed uploads raise script errors, but a
 * failed notification is logged and returned as false.
 */
using MoonSharp.Interpreter;
using ObdenixHubHelper = Obdenix.Runtime.Helpers.ObdenixHubHelper;
using Log = Obdenix.Common.Logging.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Dynamic;
using Newtonsoft.Json;
using Obdenix.Common.Network.Http;
using Obdenix.Runtime.Helpers;
using Obdenix;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Exposed to scripts as the "obdenixhub" table; every call blocks the script thread until its
    /// hub request finishes.
    /// </summary>
    [MoonSharpModule(Namespace = "obdenixhub")]
    class ObdenixHubModule
    {
        /// <summary>
        /// Left empty, so registering the module prepares no extra table entries or state.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "checkconnection")]
        public static DynValue CheckHubConnection(ScriptExecutionContext executionContext, CallbackArguments arguments)
        {
            // Both values are read when the function is called, so an earlier seturl or
            // setgroupkey affects this check.
            var hubUrl = RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.HubUrl;
            var userGroupKey = RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.UserGroupKey;
            // The helper's boolean is returned as a Lua boolean; if the task faults, .Result
            // throws an AggregateException instead of returning false.
            return DynValue.NewBoolean(ObdenixHubHelper.CheckObdenixHubConnectionAsync(hubUrl, userGroupKey).Result);
        }

        [MoonSharpModuleMethod(Name = "geturl")]
        public static DynValue GetVisualizationHubUrl(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Returns the currently stored URL, including one stored by an earlier seturl.
            return DynValue.NewString(RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.HubUrl);

        }

        [MoonSharpModuleMethod(Name = "seturl")]
        public static DynValue SetVisualizationHubUrl(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Because allowNil is false, a missing or non-string argument raises a script error
            // before anything is stored; an empty string is accepted and stored.
            string hubUrl = args.AsType(0, "seturl", DataType.String, false).String;
            RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.HubUrl = hubUrl;

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "setgroupkey")]
        public static DynValue SetVisualizationHubGroupKey(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            string groupKey = args.AsType(0, "setgroupkey", DataType.String, false).String;
            // Follows the same rule as seturl: the argument must be a string, but it may be empty.
            RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.UserGroupKey = groupKey;

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "joinobdenixhub")]
        public static DynValue JoinObdenixHub(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The argument order here is hubUrl, key, boxId, password, hub, which differs from
            // joinobdenixhubonline where the URL comes last.
            var hubUrl = args.AsType(0, "joinobdenixhub", DataType.String, false).String;
            var userGroupKey = args.AsType(1, "joinobdenixhub", DataType.String, false).String;
            var boxId = args.AsType(2, "joinobdenixhub", DataType.String, false).String;
            var password = args.AsType(3, "joinobdenixhub", DataType.String, false).String;
            var hub = args.AsType(4, "joinobdenixhub", DataType.String, false).String;

            // The extension check treats a blank URL as an error. It is logged and nil is returned
            // without contacting the server, so the script gets no error.
            if (hubUrl.IsNullOrWhiteSpace())
            {
                Log.Error("Hub URL is missing. Please provide a valid hub URL.");
                return DynValue.Nil;
            }

            // The URL goes in the fifth parameter with null in the sixth; joinobdenixhubonline
            // passes them the other way round.
            RuntimePage.Current.WebServerClient.CallJoinObdenixHubAsync(userGroupKey, boxId, password, hub, hubUrl, null).GetAwaiter().GetResult();

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "joinobdenixhubonline")]
        public static DynValue JoinObdenixHubOnline(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var userGroupKey = args.AsType(0, "joinobdenixhubonline", DataType.String, false).String;
            var boxId = args.AsType(1, "joinobdenixhubonline", DataType.String, false).String;
            var password = args.AsType(2, "joinobdenixhubonline", DataType.String, false).String;
            var hub = args.AsType(3, "joinobdenixhubonline", DataType.String, false).String;
            // This URL is passed in the sixth parameter, with null in the fifth.
            var hubUrl = args.AsType(4, "joinobdenixhubonline", DataType.String, false).String;

            // No blank check is made on hubUrl here, unlike joinobdenixhub.
            RuntimePage.Current.WebServerClient.CallJoinObdenixHubAsync(userGroupKey, boxId, password, hub, null, hubUrl).GetAwaiter().GetResult();

            return DynValue.Nil;
        }


        /// <summary>
        /// Scripting API: savebase64(folderName, fileName, base64Content)
        /// Decodes base64 and saves the bytes to the Hub under the given folder and file name.
        /// </summary>
        [MoonSharpModuleMethod(Name = "savebase64")]
        public static DynValue SaveBase64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly three arguments are required. Extra arguments are rejected rather than
            // ignored, which no other function in this module does.
            if (args.Count != 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'savebase64'");
            }

            var folderName = args.AsType(0, "savebase64", DataType.String, false).String;
            var fileName = args.AsType(1, "savebase64", DataType.String, false).String;
            var base64Content = args.AsType(2, "savebase64", DataType.String, false).String;

            // folderName is not checked, so an empty folder name reaches the helper unchanged.
            if (string.IsNullOrWhiteSpace(fileName)) throw new ScriptRuntimeException("filename must be specified for 'savebase64'");
            if (string.IsNullOrWhiteSpace(base64Content)) throw new ScriptRuntimeException("base64 content must be specified for 'savebase64'");

            byte[] data;
            try
            {
                // Decoding happens before any upload, so malformed input is caught here and never
                // sent; the FormatException is logged and raised again as a script error.
                data = Convert.FromBase64String(base64Content);
            }
            catch (FormatException fe)
            {
                var msg = "Invalid base64 string: " + fe.Message;
                Log.Error(fe, msg);
                throw new ScriptRuntimeException(msg);
            }

            try
            {
                // An empty string is passed as the fourth argument. GetResult rethrows an
                // exception from the awaited task directly, so the catch below logs it and raises
                // a script error that names the file and folder.
                ObdenixHubHelper.SaveFile(data, folderName, fileName, string.Empty).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                var msg = $"Failed to upload '{fileName}' to Hub folder '{folderName}': {ex.Message}";
                Log.Error(ex, msg);
                throw new ScriptRuntimeException(msg);
            }

            Log.Info("Base64 file uploaded to Hub at " + folderName + "/" + fileName);

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "sendinfo")]
        public static DynValue SendInfo(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var message = args.AsType(0, "sendinfo", DataType.String, false).String;
            // Priority 0 marks information, sendwarning uses 1 and sendproblem 2; Send writes the
            // number unchanged into the Priority field.
            return Send(executionContext, args, 0, message);
        }

        [MoonSharpModuleMethod(Name = "sendwarning")]
        public static DynValue SendWarning(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var message = args.AsType(0, "sendwarning", DataType.String, false).String;
            return Send(executionContext, args, 1, message);
        }

        [MoonSharpModuleMethod(Name = "sendproblem")]
        public static DynValue SendProblem(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var message = args.AsType(0, "sendproblem", DataType.String, false).String;
            return Send(executionContext, args, 2, message);
        }

        /// <summary>
        /// Posts one notification and returns true only when the hub replies with a success status
        /// and an empty or absent Errors list. Everything runs inside one try, so any failure, such
        /// as an unreachable hub or a bad status, is logged and returns false instead of raising a
        /// script error.
        /// </summary>
        private static DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args, int priority, string message)
        {
            try
            {
                // The box ID comes from the environment values and matches the key "boxid" in any
                // letter case; if the values are null, BoxDeviceID is null.
                var boxId = EnvironmentService.GetObdenixValues()?.FirstOrDefault(a => a.Key.ToLowerInvariant() == "boxid");
                // The box name is the display name of the first DomainName host name reported by
                // the Windows networking API, or null if there is none.
                var boxName = Windows.Networking.Connectivity.NetworkInformation.GetHostNames().FirstOrDefault(n => n.Type == Windows.Networking.HostNameType.DomainName)?.DisplayName;

                string hubUrl = RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.HubUrl;
                // Trailing slashes are trimmed first so only one separator remains: "hub/" and
                // "hub" both become "hub/api/NotificationManager/Notify". A null URL throws here,
                // lands in the catch and returns false.
                hubUrl = hubUrl.TrimEnd('/') + "/api/NotificationManager/Notify";

                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, hubUrl))
                {
                    // The group key is sent as a request header named UserGroupKey, not in the
                    // JSON body.
                    request.Headers.Add("UserGroupKey", RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.UserGroupKey);
                    dynamic jsonData = new ExpandoObject();
                    jsonData.BoxName = boxName;
                    jsonData.Description = message;
                    jsonData.Priority = priority;
                    jsonData.BoxDeviceID = boxId?.Value;

                    // The ExpandoObject is serialized as a JSON object with the properties
                    // BoxName, Description, Priority and BoxDeviceID.
                    var jsonString = JsonConvert.SerializeObject(jsonData);

                    dynamic content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    try
                    {
                        ((HttpContent)content).Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        request.Content = (HttpContent)content;
                        // The request uses the shared client's proxy-aware send with no
                        // cancellation token, so the script thread waits until the request
                        // completes or fails.
                        using (var httpResponse = Common.Network.Http.HttpClientSingleton.Instance.SendProxyAwareAsync(request, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult())
                        {
                            if (!httpResponse.IsSuccessStatusCode)
                            {
                                // A 401 throws an exception whose message is the hub URL; any
                                // other non-success status throws a MessageException carrying the
                                // status name. Both reach the outer catch and return false.
                                throw httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized ?
                                    new Exception(RuntimePage.Current.ViewerEngine.Obdenix.ObdenixHubInfo.HubUrl) :
                                    new MessageException(httpResponse.StatusCode.ToString());
                            }

                            // This anonymous object only gives DeserializeAnonymousType the shape
                            // to fill; its empty list is never read.
                            var errors = new { Errors = new List<string>() };
                            var errorResult = JsonConvert.DeserializeAnonymousType(httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(), errors);

                            // A success status still counts as failure if the body lists errors;
                            // only the first error becomes the exception message.
                            if (errorResult.Errors?.Count > 0)
                            {
                                throw new Exception(errorResult.Errors[0]);
                            }

                            return DynValue.NewBoolean(true);
                        }
                    }
                    finally
                    {
                        // The content is disposed here whether the send succeeded or threw.
                        if (content != null)
                            ((IDisposable)content).Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // The same message is logged for every failure; the attached exception shows which
                // step failed.
                Log.Error(e, "Unable to send alert.");
                return DynValue.NewBoolean(false);
            }
        }
    }
}
