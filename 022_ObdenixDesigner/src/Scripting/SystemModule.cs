/*
 * Defines the Lua "obdenix" module of system functions, each answering with a fixed value. Getters
 * return an empty string or false, restart and shutdown return true, and the setters and clear
 * functions return nil. setcloudstate and setproxy still read their arguments through AsType, so
 * scripts that pass wrong types get a script error.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{    
    [MoonSharpModule(Namespace = "obdenix")]
    internal class SystemModule
    {
        /// <summary>
        /// Returns an empty string on every call. No id is created or cached, so recreatecloudid
        /// returns the same empty value.
        /// </summary>
        [MoonSharpModuleMethod(Name = "getcloudid")]
        public static DynValue GetCloudId(ScriptExecutionContext executionContext, CallbackArguments args) { return DynValue.NewString(string.Empty); }

        [MoonSharpModuleMethod(Name = "gethubuser")]
        public static DynValue GetHubUser(ScriptExecutionContext executionContext, CallbackArguments args) { return DynValue.NewString(string.Empty); }        

        [MoonSharpModuleMethod(Name = "recreatecloudid")]
        public static DynValue RecreateCloudId(ScriptExecutionContext executionContext, CallbackArguments args) { return DynValue.NewString(string.Empty); }

        /// <summary>
        /// Reports false whatever setcloudstate was given, since no state is kept.
        /// </summary>
        [MoonSharpModuleMethod(Name = "getcloudstate")]
        public static DynValue GetCloudSate(ScriptExecutionContext executionContext, CallbackArguments args) { return DynValue.NewBoolean(false); }
        

        [MoonSharpModuleMethod(Name = "setcloudstate")]
        public static DynValue SetCloudSate(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The first argument must be a boolean; a missing argument or any other type raises a
            // script error before nil is returned.
            var state = args.AsType(0, "setcloudstate", DataType.Boolean).Boolean;

            return DynValue.Nil;
        }


        /// <summary>
        /// Reads no arguments and returns nil; the same holds for the two browser functions below.
        /// </summary>
        [MoonSharpModuleMethod(Name = "clearinput")]
        public static DynValue ClearInput(ScriptExecutionContext executionContext, CallbackArguments args)
        {            
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "clearbrowsercache")]
        public static DynValue ClearBrowserCache(ScriptExecutionContext executionContext, CallbackArguments args)
        {   
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "clearbrowsercookies")]
        public static DynValue ClearBrowserCookies(ScriptExecutionContext executionContext, CallbackArguments args)
        {          
            return DynValue.Nil;
        }

        /// <summary>
        /// Returns true without acting, so a script sees the request as accepted.
        /// </summary>
        [MoonSharpModuleMethod(Name = "restart")]
        public static DynValue Restart(ScriptExecutionContext executionContext, CallbackArguments args)
        {          
            return DynValue.NewBoolean(true);
        }
        
        [MoonSharpModuleMethod(Name = "shutdown")]
        public static DynValue Shutdown(ScriptExecutionContext executionContext, CallbackArguments args)
        {          
            return DynValue.NewBoolean(true);
        }


        [MoonSharpModuleMethod(Name = "setproxy")]
        public static DynValue SetProxy(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Address and bypass list may be nil or absent because allowNil is true. The two flags
            // that follow must be booleans, so setproxy(nil, nil, true, false) passes while a
            // missing third argument raises a script error.
            var address = args.AsType(0, "setproxy", DataType.String, true).String;                 
            var bypassList = args.AsType(1, "setproxy", DataType.String, true).String;     
            var bypassLocalRaw = args.AsType(2, "setproxy", DataType.Boolean).Boolean;                     
            var useProxyRaw = args.AsType(3, "setproxy", DataType.Boolean).Boolean;

            return DynValue.Nil;
        }


        /// <summary>
        /// The proxy getters return false or an empty string regardless of any earlier setproxy
        /// call.
        /// </summary>
        [MoonSharpModuleMethod(Name = "getproxystate")]
        public static DynValue GetProxyState(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(false);
        }


        [MoonSharpModuleMethod(Name = "getproxyaddress")]
        public static DynValue GetProxyAddress(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewString(string.Empty);
        }


        [MoonSharpModuleMethod(Name = "getproxybypasslist")]
        public static DynValue GetProxyBypassList(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewString(string.Empty);
        }


        [MoonSharpModuleMethod(Name = "getproxybypasslocal")]
        public static DynValue GetProxyBypassLocal(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(false);
        }
    }
}
