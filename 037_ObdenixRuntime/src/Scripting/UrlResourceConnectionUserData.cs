using System.Net.Http;
using MoonSharp.Interpreter;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Lua handle for a URL resource connection: get, delete, post, put and patch send the request
    /// through the http module with the connection's host and authentication.
    /// </summary>
    [MoonSharpUserData]
    public class UrlResourceConnectionUserData : ConnectionUserData<UrlResourceConnection>
    {
        public UrlResourceConnectionUserData(UrlResourceConnection connection) : base(connection)
        {
        }

        [MoonSharpModuleMethod(Name = "get")]
        public DynValue Get(ScriptExecutionContext executionContext, CallbackArguments args)
            => HttpModule.GetOrDelete(executionContext, HttpMethod.Get, args, Value);

        [MoonSharpModuleMethod(Name = "delete")]
        public DynValue Delete(ScriptExecutionContext executionContext, CallbackArguments args)
            => HttpModule.GetOrDelete(executionContext, HttpMethod.Delete, args, Value);

        [MoonSharpModuleMethod(Name = "post")]
        public DynValue Post(ScriptExecutionContext executionContext, CallbackArguments args)
            => HttpModule.PostOrPutOrPatch(executionContext, HttpMethod.Post, args, Value);

        [MoonSharpModuleMethod(Name = "put")]
        public DynValue Put(ScriptExecutionContext executionContext, CallbackArguments args)
            => HttpModule.PostOrPutOrPatch(executionContext, HttpMethod.Put, args, Value);

        [MoonSharpModuleMethod(Name = "patch")]
        public DynValue Patch(ScriptExecutionContext executionContext, CallbackArguments args)
            => HttpModule.PostOrPutOrPatch(executionContext, HttpMethod.Patch, args, Value);
    }
}
