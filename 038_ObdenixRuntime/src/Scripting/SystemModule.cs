/*
 * Gives Lua scripts functions for cloud id and cloud state through the current page's web server
 * client, device restart and shutdown through its management service client, browser and keyboard
 * clearing on the page, and system proxy settings through ProxySettings. Each function reads its
 * arguments from CallbackArguments, blocks on any async client call until it completes, and wraps
 * the result in a DynValue. Calls that reach the box, and setproxy, are refused in preview mode
 * with a logged error and a default return value. RuntimePage.Current must be set before any
 * function that uses it is called.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using Obdenix.Common.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Functions register under the "obdenix" Lua table, so a script calls them as
    /// obdenix.getcloudid() and so on.
    /// </summary>
    [MoonSharpModule(Namespace = "obdenix")]
    internal class SystemModule
    {
        /// <summary>
        /// An AsyncLocal value is visible only within the async flow that set it and the flows
        /// started from it, so concurrent scripts can see different hub users.
        /// </summary>
        internal static readonly AsyncLocal<string> CurrentHubUser = new AsyncLocal<string>();

        /// <summary>
        /// MoonSharp calls this once during module registration; it adds nothing beyond the
        /// attributed methods.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "getcloudid")]
        public static DynValue GetCloudId(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                return DynValue.NewString("");
            }
            // Result blocks the script until the call finishes; a failed call surfaces to the
            // script as an AggregateException.
            return DynValue.NewString(RuntimePage.Current.WebServerClient.CallGetCloudIdAsync().Result);
        }

        [MoonSharpModuleMethod(Name = "gethubuser")]
        public static DynValue GetHubUser(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // An unset value for this flow is returned as an empty string, never nil.
            return DynValue.NewString(CurrentHubUser.Value ?? string.Empty);
        }

        [MoonSharpModuleMethod(Name = "recreatecloudid")]
        public static DynValue RecreateCloudId(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                return DynValue.NewString("");
            }
            return DynValue.NewString(RuntimePage.Current.WebServerClient.CallRecreateCloudIdAsync().Result);
        }

        [MoonSharpModuleMethod(Name = "getcloudstate")]
        public static DynValue GetCloudSate(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                return DynValue.NewBoolean(false);
            }
            return DynValue.NewBoolean(RuntimePage.Current.WebServerClient.CallGetCloudStateAsync().Result);
        }

        [MoonSharpModuleMethod(Name = "setcloudstate")]
        public static DynValue SetCloudSate(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                // In preview this returns an empty string, while a completed call returns nil.
                return DynValue.NewString("");
            }

            // The argument is required; a missing or non-boolean value raises a script error
            // naming setcloudstate.
            var state = args.AsType(0, "setcloudstate", DataType.Boolean).Boolean;
            // GetAwaiter().GetResult() rethrows the task's own exception rather than an
            // AggregateException.
            RuntimePage.Current.WebServerClient.CallSetCloudStateAsync(state).GetAwaiter().GetResult();
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "clearbrowsercookies")]
        public static DynValue ClearBrowserCookies(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // No preview check here or in the other two clearing functions, so they run in preview
            // too.
            RuntimePage.Current.ClearBrowserCookies();
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "clearbrowsercache")]
        public static DynValue ClearBrowserCache(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            RuntimePage.Current.ClearBrowserCache();
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "clearinput")]
        public static DynValue ClearInput(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            RuntimePage.Current.ClearKeyboardInput();
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "restart")]
        public static DynValue Restart(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                return DynValue.Nil;
            }
            try
            {
                // With no argument the delay stays 0.
                ushort delay = 0;

                if (args.Count > 0)
                {
                    // Convert.ToUInt16 rounds to the nearest even integer, so 2.5 gives 2 and 3.5
                    // gives 4; a negative value or one above 65535 throws, is logged by the catch,
                    // and nothing is restarted.
                    delay = Convert.ToUInt16(args.AsType(0, "restart", DataType.Number, true).Number);
                }

                // The async call is started through DispatcherHelper.Run and the returned task is
                // waited on, so the script continues only after the management service answers;
                // any failure ends in the catch and the function still returns nil.
                DispatcherHelper.Run(async () => await RuntimePage.Current.ManagementServiceClient.CallRestartDeviceAsync(delay).ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Log.Error("Something went wrong while restarting the box\n" + exception);
            }
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "shutdown")]
        public static DynValue Shutdown(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Box calls cannot be executed in preview mode.");
                return DynValue.Nil;
            }
            try
            {

                ushort delay = 0;

                if (args.Count > 0)
                {
                    // Unlike restart, this passes allowNil false, so an explicit nil argument
                    // raises an error, which the catch below logs.
                    delay = Convert.ToUInt16(args.AsType(0, "shutdown", DataType.Number, false).Number);
                }

                DispatcherHelper.Run(async () => await RuntimePage.Current.ManagementServiceClient.CallShutdownDeviceAsync(delay).ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Log.Error("Something went wrong while restarting the box\n" + exception);
            }
            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "setproxy")]
        public static DynValue SetProxy(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (App.Preview)
            {
                Log.Error("Proxy calls cannot be executed in preview mode.");
                return DynValue.NewString("");
            }
            // Address and bypass list may be nil, while both booleans are required; because these
            // reads sit outside the try, a bad argument raises a script error instead of returning
            // false.
            var address = args.AsType(0, "setproxy", DataType.String, true).String;
            var bypassList = args.AsType(1, "setproxy", DataType.String, true).String;
            var bypassLocal = args.AsType(2, "setproxy", DataType.Boolean, false).Boolean;
            var state = args.AsType(3, "setproxy", DataType.Boolean).Boolean;

            try
            {
                // When state is false the other arguments are ignored and the proxy is disabled.
                if (state)
                {
                    if (address == null)
                    {
                        address = string.Empty;
                    }

                    if (bypassList == null)
                    {
                        bypassList = string.Empty;
                    }

                    // RelativeOrAbsolute accepts almost any string, including an empty one; if
                    // parsing still fails, nothing changes but the function returns true.
                    if (Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out Uri proxyaddress))
                    {
                        if (bypassLocal)
                        {
                            // The local marker is added only once and joined with a semicolon, so
                            // "a;b" becomes "a;b;<local>" and an empty list becomes "<local>".
                            if (!bypassList.Contains("<local>"))
                            {
                                if (bypassList.Length > 0)
                                {
                                    bypassList += ";";
                                }

                                bypassList += "<local>";
                            }
                        }

                        // The address passes through Uri.ToString(), which can normalise it, for
                        // example turning an absolute http address without a path into one ending
                        // in a slash.
                        ProxySettings.Enable(proxyaddress.ToString(), bypassList);
                        ProxySettings.Refresh();
                    }
                }
                else
                {
                    ProxySettings.Disable();
                    ProxySettings.Refresh();
                }
                return DynValue.True;
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, and the script gets false.
                Log.Error("Error setting proxy: " + exception.Message);
                return DynValue.False;
            }
        }

        [MoonSharpModuleMethod(Name = "getproxystate")]
        public static DynValue GetProxyState(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The proxy counts as on whenever the stored address is non-empty; settings are read
            // fresh on each call.
            return DynValue.NewBoolean(!string.IsNullOrEmpty(ProxySettings.Get().Address));
        }

        [MoonSharpModuleMethod(Name = "getproxyaddress")]
        public static DynValue GetProxyAddress(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var proxy = ProxySettings.Get();
            return DynValue.NewString(proxy.Address ?? string.Empty);
        }

        [MoonSharpModuleMethod(Name = "getproxybypasslist")]
        public static DynValue GetProxyBypassList(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var proxy = ProxySettings.Get();
            // The stored bypass entries are joined with semicolons, the separator setproxy uses,
            // and a null or empty list gives an empty string.
            return DynValue.NewString(proxy?.BypassList?.Length > 0 ? string.Join(";", proxy.BypassList) : string.Empty);
        }

        [MoonSharpModuleMethod(Name = "getproxybypasslocal")]
        public static DynValue GetProxyBypassLocal(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(ProxySettings.Get().BypassProxyOnLocal);
        }
    }
}
