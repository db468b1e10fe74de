/*
 * Defines the Lua "sap" module. createconnection builds a SapConnectionUserData from script
 * strings and hands it to Lua as userdata, and execute takes that userdata back together with a
 * function name. A script therefore calls createconnection first and passes its result as the
 * first argument of execute, which answers a valid call with userdata wrapping a new, empty
 * ListElementInfo.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Sap
    /// </summary>
    [MoonSharpModule(Namespace = "sap")]
    internal class SapModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }


        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            SapConnectionUserData sapConnectionUserData;

            // One string selects the single-argument constructor. Six strings give the server,
            // system number, user name, password, language and client, in that order. Any other
            // count, such as 2, throws a script error.
            if (args.Count == 1)            
            {
                sapConnectionUserData = new SapConnectionUserData(args.AsType(0, "createConnection", DataType.String, false).String);
            }
            else if (args.Count == 6)
            {
                var appServer = args.AsType(0, "createConnection", DataType.String, false).String;
                var systemNo = args.AsType(1, "createConnection", DataType.String, false).String;
                var userName = args.AsType(2, "createConnection", DataType.String, false).String;
                var password = args.AsType(3, "createConnection", DataType.String, false).String;
                var language = args.AsType(4, "createConnection", DataType.String, false).String;
                var client = args.AsType(5, "createConnection", DataType.String, false).String;
                sapConnectionUserData = new SapConnectionUserData(appServer, systemNo, userName, password, language, client);
            }
            else
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_createConnection_"));
            }

            return UserData.Create(sapConnectionUserData);
        }


        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_execute_"));
            }

            // A first argument that is not userdata throws here. Userdata of another type yields
            // null through the cast and takes the soft failure path below.
            var userDataConnection = args.AsType(0, "execute", DataType.UserData).UserData?.Object as SapConnectionUserData;
            var function = args.AsType(1, "execute", DataType.String, false).String;
            
            if (userDataConnection == null || function.IsNullOrEmpty())
            {
                // Invalid input is reported Lua-style as nil plus a message rather than as an
                // error.
                return DynValue.NewTuple(DynValue.Nil, DynValue.NewString("arguments to 'execute' are invalid"));
            }

            return UserData.Create(new ListElementUserData(new DataModels.ListElementInfo()));
        }
    }
}
