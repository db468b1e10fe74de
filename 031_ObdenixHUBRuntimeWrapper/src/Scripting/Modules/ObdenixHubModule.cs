/*
 * Lua module obdenixhub that gives flows two Hub services: notifications and file upload.
 * sendinfo, sendwarning and sendproblem each take a message and differ only in priority 0, 1 or 2.
 * Send posts the message as JSON to the Hub's notification endpoint and reports the outcome as a
 * boolean rather than raising an error. savebase64 decodes base64 text and uploads the bytes to
 * the Hub file store, raising script errors on bad input or a failed upload. Each call blocks the
 * script thread until its HTTP work finishes.
 */
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace Obdenix.HUB.RuntimeWrapper.Scripting.Modules;
/// <summary>
/// A notification API, which allows to send messages, e.g. warnings.
/// </summary>
[MoonSharpModule(Namespace = "obdenixhub")]
internal class ObdenixHubModule
{
    /// <summary>
    /// A notification API, which allows to send messages, e.g. warnings.
    /// </summary>
    [MoonSharpModuleMethod(Name = "sendinfo")]
    public static DynValue SendInfo(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        // A missing or non-string message raises a script error before anything is sent.
        string message =
            args.AsType(argNum: 0, funcName: "sendinfo", type: DataType.String, allowNil: false).String;
        return Send(executionContext, args, priority: 0, message);
    }

    /// <summary>
    /// A notification API, which allows to send messages, e.g. warnings.
    /// </summary>
    [MoonSharpModuleMethod(Name = "sendwarning")]
    public static DynValue SendWarning(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        string message =
            args.AsType(argNum: 0, funcName: "sendwarning", type: DataType.String, allowNil: false).String;
        return Send(executionContext, args, priority: 1, message);
    }

    /// <summary>
    /// A notification API, which allows to send messages, e.g. warnings.
    /// </summary>
    [MoonSharpModuleMethod(Name = "sendproblem")]
    public static DynValue SendProblem(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        string message =
            args.AsType(argNum: 0, funcName: "sendproblem", type: DataType.String, allowNil: false).String;

        return Send(executionContext, args, priority: 2, message);
    }

    /// <summary>
    /// Scripting API: savebase64(folderName, fileName, base64Content)
    /// Decodes base64 and saves the bytes to the Hub's file store under the given folder and file name.
    /// </summary>
    [MoonSharpModuleMethod(Name = "savebase64")]
    public static DynValue SaveBase64(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        // Exactly three arguments are required; extra arguments are rejected, not ignored.
        if (args.Count != 3)
        {
            throw new ScriptRuntimeException("wrong number of arguments to 'savebase64'");
        }

        string folderName = args.AsType(argNum: 0, funcName: "savebase64", type: DataType.String, allowNil: false).String;
        string fileName = args.AsType(argNum: 1, funcName: "savebase64", type: DataType.String, allowNil: false).String;
        string base64Content = args.AsType(argNum: 2, funcName: "savebase64", type: DataType.String, allowNil: false).String;

        if (string.IsNullOrWhiteSpace(fileName)) throw new ScriptRuntimeException("filename must be specified for 'savebase64'");
        if (string.IsNullOrWhiteSpace(base64Content)) throw new ScriptRuntimeException("base64 content must be specified for 'savebase64'");

        byte[] data;
        try
        {
            // Decoding throws FormatException on invalid characters or a bad length. The error is
            // logged and passed to the script with its message.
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
            // The Hub's file manager upload, as the box runtime calls it, with the package's Hub URL and user group key.
            Obdenix.Runtime.Helpers.ObdenixHubHelper.SaveFile(data, folderName, fileName, string.Empty).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Any upload failure is logged and rethrown with the folder and file names, so the
            // flow can tell which upload failed.
            var msg = $"Failed to upload '{fileName}' to Hub folder '{folderName}': {ex.Message}";
            Log.Error(ex, msg);
            throw new ScriptRuntimeException(msg);
        }

        Log.Info("Base64 file uploaded to Hub at " + folderName + "/" + fileName);

        return DynValue.Nil;
    }

    /// <summary>
    /// Returns true only when the Hub answers with a success status and an empty Errors list. Any
    /// exception along the way, whether from the lookup, the network or the response, is logged and
    /// turned into false.
    /// </summary>
    private static DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args,
        int priority, string message)
    {
        try
        {
            string? boxName = RuntimeApplication.Current.HostName;
            // The project name is read from the Hub database, blocking until it arrives; if the
            // lookup returns no task, the name stays null.
            string? boxProjectName =
                HubDatabaseHelper.GetProjectNameAsync(RuntimeApplicationData.HubDatabaseConnectionString,
                    RuntimeApplicationData.ObdenixId)?.Result;

            // A trailing slash on the Hub URL is trimmed first, so both base/ and base give
            // base/api/NotificationManager/Notify.
            string url = $"{RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/')}/api/NotificationManager/Notify";

            using HttpRequestMessage post = new(HttpMethod.Post, url);

            post.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

            dynamic request = new ExpandoObject();

            // BoxName carries the project name and BoxDeviceID carries the host name.
            request.BoxName = boxProjectName;
            request.Description = message;
            request.Priority = priority;
            request.BoxDeviceID = boxName;

            string json = JsonConvert.SerializeObject(request);
            using StringContent jsonContent = new(json, Encoding.UTF8, "application/json");

            // Replaces the content type that StringContent set, which includes charset=utf-8, with
            // a bare application/json.
            jsonContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            post.Content = jsonContent;

            using HttpResponseMessage response =
                HttpClientSingleton.Instance.SendProxyAwareAsync(post, CancellationToken.None).ConfigureAwait(false)
                    .GetAwaiter().GetResult();

            if (!response.IsSuccessStatusCode)
            {
                // A 401 throws with the Hub URL as its message, and any other failure throws with
                // the status name. Both are caught below and return false.
                throw response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                    ? new Exception(RuntimeApplication.Current.ObdenixHubUrl)
                    : new MessageException(response.StatusCode.ToString());
            }

            // Template for DeserializeAnonymousType: only an Errors list of strings is read from
            // the reply body.
            var notificationManagerResponse = new { Errors = new List<string>() };

            notificationManagerResponse = JsonConvert.DeserializeAnonymousType(
                response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult(),
                notificationManagerResponse);

            if (notificationManagerResponse.Errors?.Count > 0)
            {
                // Only the first error is raised, and the catch below logs it.
                throw new Exception(notificationManagerResponse.Errors[0]);
            }

            return DynValue.NewBoolean(true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to send alert.");

            return DynValue.NewBoolean(false);
        }
    }
}
