/*
 * Exposes a Lua module named connections. Its getfromid function looks up a configured connection
 * by id and returns a script-facing wrapper object for it. The id is matched against the list from
 * ConnectionManagerHelper. The concrete type of the matching connection info then decides which
 * user-data wrapper is created and returned to the script.
 */
using MoonSharp.Interpreter;
using Obdenix.Designer.ConnectionManager;
using System.Linq;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Scripting.Modules
{
    [MoonSharpModule(Namespace = "connections")]
    internal class ConnectionsModule
    {
        /// <summary>
        /// MoonSharp calls this when the module is registered; the module needs no setup.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "getfromid")]
        public static DynValue GetFromId(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Exactly one argument is accepted; any other count raises a Lua runtime error before
            // any lookup happens.
            if (args.Count != 1)
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_execute_"));

            // A non-string or nil argument raises a script error instead of being converted to a
            // string.
            string connectionId = args.AsType(0, "execute", DataType.String, false).String; 
            // The first connection whose Id equals the argument under an invariant-culture
            // comparison is used. The comparison is case-sensitive, so "Conn1" does not match
            // "conn1".
            var connectionInfo = ConnectionManagerHelper.GetAll()
                .Where(c => c.Id.Equals(connectionId, System.StringComparison.InvariantCulture)).FirstOrDefault();
            if (connectionInfo == null)
            {
                throw new ScriptRuntimeException("The specified id seems to be wrong.");
            }
            // Cases are tested from top to bottom and the first matching type wins; each wrapper
            // is handed to the script as MoonSharp user data.
            switch (connectionInfo)
            {
                case GenericOdbcConnectionInfo odbcInfo:
                    return UserData.Create(new OdbcConnectionUserData(odbcInfo));
                case OracleConnectionInfo oracleInfo:
                    return UserData.Create(new OracleConnectionUserData(oracleInfo));
                case SqlServerConnectionInfo sqlInfo:
                    return UserData.Create(new SqlConnectionUserData(sqlInfo));
                case SapDirectRfcConnectionInfo rfcInfo:
                    // SAP direct RFC connections are built from their individual server, system
                    // number, credential, language and client values rather than from the info
                    // object.
                    return UserData.Create(new SapConnectionUserData(rfcInfo.AppServer, rfcInfo.SystemNumber, rfcInfo.UserName, rfcInfo.Password, rfcInfo.Language, rfcInfo.Client));
                case MqttConnectionInfo mqttInfo:
                    return UserData.Create(new MqttConnectionUserData(mqttInfo));
                case OpcUaConnectionInfo opcUaInfo:
                    return UserData.Create(new OpcUaConnectionUserData(opcUaInfo));
                case S7ConnectionInfo s7Info:
                    return UserData.Create(new S7ConnectionUserData(s7Info));
                case RockwellConnectionInfo rockwellInfo:
                    return UserData.Create(new RockwellConnectionUserData(rockwellInfo));
                case BeckhoffConnectionInfo beckhoffInfo:
                    return UserData.Create(new BeckhoffConnectionUserData(beckhoffInfo));                                        
                case ModbusConnectionInfo modbusInfo:
                        return UserData.Create(new ModbusConnectionUserData(modbusInfo));
                case MailConnectionInfo mailConnectionInfo:
                        return UserData.Create(new MailConnectionUserData(mailConnectionInfo));
                case UrlResourceConnectionInfo urlResourceConnectionInfo:
                        return UserData.Create(new UrlResourceConnectionUserData(urlResourceConnectionInfo));
                case MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo:
                        return UserData.Create(new MicrosoftGraphConnectionUserData(microsoftGraphConnectionInfo));
                // Any other connection type is rejected, and the error message names its element
                // type.
                default:
                    throw new ScriptRuntimeException(
                        $"Cannot create connection for {connectionInfo.ElementTypeName}. Please use a different connection id.");

            }
        }
    }
}
