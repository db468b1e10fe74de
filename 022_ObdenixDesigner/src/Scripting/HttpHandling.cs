/*
 * Gives scripts an "http" table. createbasicauth builds an Authorization header value. get and
 * delete share one checking routine, and post, put and patch share another. Each routine checks
 * that the first argument is a string and that the optional table, body and callback arguments
 * have allowed types. It then creates an HttpResult set to status 200 with content "OK", passes it
 * to the callback in a new coroutine, and returns it to the caller as userdata. HttpResult keeps
 * status, error and content consistent through its two setter methods.
 */
using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using MoonSharp.Interpreter;
using Newtonsoft.Json;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule(Namespace = "http")]
    internal class HttpModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable) { }

        /// <summary>
        /// Joins user and password with a colon, encodes the bytes as ASCII in Base64 and prefixes
        /// "Basic ". For example, "user" and "pwd" give "Basic dXNlcjpwd2Q=".
        /// </summary>
        [MoonSharpModuleMethod(Name = "createbasicauth")]
        public static DynValue CreateBasicAuth(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_post_"));

            string user = args.AsType(0, "post", DataType.String, false).String;
            string pwd = args.AsType(1, "post", DataType.String, false).String;

            var concatText = user + ":" + pwd;

            string encodedString = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(concatText));
            return DynValue.NewString("Basic " + encodedString);
        }


        [MoonSharpModuleMethod(Name = "get")]
        public static DynValue Get(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return InternalGetOrDelete(executionContext, HttpMethod.Get, args);
        }

        [MoonSharpModuleMethod(Name = "delete")]
        public static DynValue Delete(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return InternalGetOrDelete(executionContext, HttpMethod.Delete, args);
        }

        /// <summary>
        /// Argument 0 must be a string, argument 1 a table or nil, and argument 2 a function or
        /// nil; further arguments are not checked.
        /// </summary>
        private static DynValue InternalGetOrDelete(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args)
        {
            string name = method == HttpMethod.Get ? "get" : "delete";

            if (args.Count == 0)
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("HttpModule_WrongNumberOfArgumentsTo_0_", name));

            _ = args.AsType(0, name, DataType.String, false);

            if (args.Count > 1)
            {
                DynValue paramTable = args.RawGet(1, true);

                // A wrong type here throws ArgumentException, while a bad callback below throws
                // ScriptRuntimeException.
                if (paramTable.Type != DataType.Table && paramTable.Type != DataType.Nil)
                    throw new ArgumentException(ResourcesHelper.GetValue("HttpModule_BadParameter", name));
            }

            Closure? callback = null;

            if (args.Count > 2)
            {
                DynValue callbackFunction = args.RawGet(2, true);

                if (callbackFunction.Type == DataType.Function)
                {
                    callback = callbackFunction.Function;
                }
                else if (callbackFunction.Type != DataType.Nil)
                {
                    throw new ScriptRuntimeException("Bad argument for callback function in " + name + " method.");
                }
            }

            HttpResult result = new HttpResult();

            // In this code the result is set to status 200 with content "OK" on every call.
            result.SetSuccess(200, "OK");

            if (callback != null)
            {
                DynValue[] values = { UserData.Create(result) };

                try
                {
                    // The callback gets the result userdata as its only argument. Any exception it
                    // throws is discarded, so the caller still receives the result.
                    executionContext.OwnerScript.CreateCoroutine(callback).Coroutine.Resume(values);
                }
                catch (Exception)
                {

                }
            }

            // Wraps the same HttpResult object the callback received.
            return UserData.Create(result);
        }

        [MoonSharpModuleMethod(Name = "put")]
        public static DynValue Put(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return InternalPostOrPutOrPatch(executionContext, HttpMethod.Put, args);
        }

        [MoonSharpModuleMethod(Name = "patch")]
        public static DynValue Patch(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Built from the method name. Because it is neither Post nor Put, the shared code
            // names it "patch" in messages.
            return InternalPostOrPutOrPatch(executionContext, new HttpMethod("PATCH"), args);
        }

        [MoonSharpModuleMethod(Name = "post")]
        public static DynValue Post(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return InternalPostOrPutOrPatch(executionContext, HttpMethod.Post, args);
        }

        /// <summary>
        /// Argument 0 must be a string, 1 a table or nil, 2 a string or nil, and 3 a function or
        /// nil. Result creation and callback handling match the get and delete path.
        /// </summary>
        private static DynValue InternalPostOrPutOrPatch(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args)
        {
            string name = method == HttpMethod.Post ? "post" : method == HttpMethod.Put ? "put" : "patch";

            if (args.Count == 0)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("HttpModule_WrongNumberOfArgumentsTo_0_", name));
            }

            _ = args.AsType(0, name, DataType.String, false);

            if (args.Count > 1)
            {
                DynValue headerTable = args.RawGet(1, true);
                if (headerTable.Type != DataType.Table && headerTable.Type != DataType.Nil)
                    throw new ArgumentException(ResourcesHelper.GetValue("HttpModule_BadParameter", name));
            }

            if (args.Count > 2)
            {
                DynValue dataString = args.RawGet(2, true);
                if (dataString.Type != DataType.String && dataString.Type != DataType.Nil)
                    throw new ArgumentException(ResourcesHelper.GetValue("HttpModule_BadParameter", name));
            }

            Closure? callback = null;

            if (args.Count > 3)
            {
                DynValue callbackFunction = args.RawGet(3, true);

                if (callbackFunction.Type == DataType.Function)
                {
                    callback = callbackFunction.Function;
                }
                else if (callbackFunction.Type != DataType.Nil)
                {
                    throw new ScriptRuntimeException("Bad argument for callback function in " + name + " method.");
                }
            }

            HttpResult result = new HttpResult();

            result.SetSuccess(200, "OK");

            if (callback != null)
            {
                DynValue[] values = { UserData.Create(result) };

                try
                {
                    executionContext.OwnerScript.CreateCoroutine(callback).Coroutine.Resume(values);
                }
                catch (Exception)
                {

                }
            }

            return UserData.Create(result);
        }

    }

    /// <summary>
    /// Outcome object handed to scripts. SetSuccess and SetError each set all three properties at
    /// once, and the protected setters stop code outside subclasses from changing them one by one.
    /// </summary>
    public class HttpResult
    {
        public int Status { get; protected set; }

        public string Error { get; protected set; } = string.Empty;

        public string Content { get; protected set; } = string.Empty;

        /// <summary>
        /// Status 0 marks the error case. A null message becomes "ERROR", and content is cleared.
        /// </summary>
        public void SetError(string error)
        {
            Status = 0;
            Error = error ?? "ERROR";
            Content = string.Empty;
        }

        /// <summary>
        /// Clears any earlier error; null content becomes empty.
        /// </summary>
        public void SetSuccess(int status, string content)
        {
            Status = status;
            Error = string.Empty;
            Content = content ?? string.Empty;
        }
    }

}
