/*
 * Gives Lua scripts get, delete, post, put and patch functions on a URL resource connection. Get
 * and delete go through GetOrDelete, and the other three go through PostOrPutOrPatch. Each helper
 * checks argument count and types, then returns a new HttpResult wrapped as user data. In
 * GetOrDelete, validation errors reach the script as ScriptRuntimeException. PostOrPutOrPatch
 * instead records any exception's message on the result through SetError and still returns that
 * result.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpUserData]
    internal class UrlResourceConnectionUserData : ConnectionUserData<UrlResourceConnectionInfo>
    {
        public UrlResourceConnectionUserData(UrlResourceConnectionInfo connectionInfo) : base(connectionInfo)
        {
        }

        [MoonSharpModuleMethod(Name = "get")]
        public DynValue Get(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return GetOrDelete(executionContext, HttpMethod.Get, args);
        }

        [MoonSharpModuleMethod(Name = "delete")]
        public DynValue Delete(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return GetOrDelete(executionContext, HttpMethod.Delete, args);
        }

        private DynValue GetOrDelete(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args)
        {
            var client = new HttpResult();
            // Only Get and Delete reach this helper, so any method other than Get is named delete
            // in messages.
            var methodName = method == HttpMethod.Get ? "get" : "delete";
            // Accepts the URL plus an optional header argument, so calls with 0 or with 3 or more
            // arguments are rejected.
            if (args.Count == 0 || args.Count > 2)
            {
                throw new ScriptRuntimeException($"Wrong number of arguments to '{methodName}'");
            }
            args.AsType(0, methodName, DataType.String, false);
            if (args.Count > 1)
            {
                // A header given as nil is accepted like an omitted one. Any type other than table
                // or nil is a script error.
                DynValue value = args.RawGet(1, true);
                if(value.Type == DataType.Table)
                {
                    _ = value.Table;
                }
                else if(value.Type != DataType.Nil)
                {
                    throw new ScriptRuntimeException($"Bad argument for header in {methodName} method.");
                }
            }
            return UserData.Create(client);
        }

        [MoonSharpModuleMethod(Name = "post")]
        public DynValue Post(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return PostOrPutOrPatch(executionContext, HttpMethod.Post, args);
        }

        [MoonSharpModuleMethod(Name = "put")]
        public DynValue Put(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return PostOrPutOrPatch(executionContext, HttpMethod.Put, args);
        }

        [MoonSharpModuleMethod(Name = "patch")]
        public DynValue Patch(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Builds PATCH from its name. It equals neither Post nor Put, so PostOrPutOrPatch
            // names it patch.
            return PostOrPutOrPatch(executionContext, new HttpMethod("PATCH"), args);
        }

        private DynValue PostOrPutOrPatch(ScriptExecutionContext executionContext, HttpMethod method, CallbackArguments args)
        {
            var client = new HttpResult();
            // Every failure in the checks below, including the count check and AsType's type
            // errors, is caught here and becomes an error on the returned result instead of a
            // script error.
            try
            {
                var methodName = method == HttpMethod.Post ? "post" :
                    method == HttpMethod.Put ? "put" : "patch";
                // Accepts the URL, an optional header table and an optional content string. For
                // example, put with four arguments stores "Wrong number of arguments in put
                // method." on the result.
                if (args.Count == 0 || args.Count > 3)
                {
                    throw new ScriptRuntimeException($"Wrong number of arguments in {methodName} method.");
                }

                _ = args.AsType(0, methodName, DataType.String, false).String;
                if (args.Count > 1)
                {
                    DynValue value = args.RawGet(1, true);
                    if (value.Type == DataType.Table)
                    {
                        _ = value.Table;
                    }
                    else if (value.Type != DataType.Nil)
                    {
                        throw new ScriptRuntimeException($"Bad argument for header in {methodName} method.");
                    }
                }
                if (args.Count > 2)
                {
                    DynValue value = args.RawGet(2, true);
                    // Content must be a string or nil. A number such as 5 is not converted and
                    // ends as the content error on the result.
                    if (value.Type == DataType.String)
                    {
                        _ = value.String;
                    }
                    else if (value.Type != DataType.Nil)
                    {
                        throw new ScriptRuntimeException($"Bad argument for content in {methodName} method.");
                    }
                }

            }
            catch (Exception ex)
            {
                client.SetError(ex.GetMostInnerMessage());
            }
            return UserData.Create(client);
        }
    }
}
