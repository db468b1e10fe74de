/*
 * Gives MoonSharp scripts a "connections" table whose getfromid function looks up a configured
 * connection by its string id and returns it wrapped in a script-visible user data object. The
 * wrapper is chosen by the connection's concrete type. Types without a case here fall back to a
 * factory function held on the runtime application. Lookup failures and connections that nothing
 * can wrap raise a ScriptRuntimeException, so the calling script sees a Lua error rather than nil.
 */
namespace Obdenix.Runtime.Scripting;

using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System.Runtime.CompilerServices;

/// <summary>
/// The module for connections.
/// </summary>
[MoonSharpModule(Namespace = "connections")]
public class ConnectionsModule
{
    /// <summary>
    /// Gets or sets the resources helper.
    /// </summary>
    /// <value>
    /// The resources helper.
    /// </value>
    public static object ResourcesHelper { get; private set; }

    /// <summary>
    /// Called when MoonSharp is initialized.
    /// </summary>
    /// <param name="globalTable">The global table.</param>
    /// <param name="ioTable">The io table.</param>
    public static void MoonSharpInit(Table globalTable, Table ioTable)
    {
    }

    /// <summary>
    /// Gets a connection from ID.
    /// </summary>
    /// <param name="executionContext">The execution context.</param>
    /// <param name="args">The arguments.</param>
    /// <returns>The user data for the connection.</returns>
    /// <exception cref="ScriptRuntimeException">Wrong number of arguments for run.</exception>
    [MoonSharpModuleMethod(Name = "getfromid")]
    public static DynValue GetFromId(ScriptExecutionContext executionContext, CallbackArguments args)
    {
        // Exactly one argument is accepted, so a call with zero or two arguments fails before any
        // access check or lookup.
        if (args.Count != 1)
        {
            throw new ScriptRuntimeException("Wrong number of arguments for connections.getFromId(<id>)");
        }

        // A non-string argument makes MoonSharp raise a type error; the "execute" string only
        // labels that error message.
        var connectionId = args.AsType(0, "execute", DataType.String).String;

        // The access check runs before the collection indexer is read, and the fallback branch
        // below runs a second check of its own.
        RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);
        var element = RuntimeApplication.Current.ConnectionCollection[connectionId];

        // A missing id is reported as a script error instead of returning nil, so scripts cannot
        // test the result for nil.
        if (element == null)
        {
            throw new ScriptRuntimeException("No connection for the specified id found.");
        }

        // C# takes the first case whose type matches, so if one connection class derives from
        // another, the derived case must stay above its base.
        switch (element)
        {
            case GenericOdbcConnection odbcCon:
                return UserData.Create(new OdbcConnectionUserData(odbcCon));
            case OracleConnection oracleCon:
                return UserData.Create(new OracleConnectionUserData(oracleCon));
            case SqlServerConnection sqlCon:
                return UserData.Create(new SqlConnectionUserData(sqlCon));
            case SapDirectRfcConnection sapCon:
                // SAP is the only case built through a helper method instead of inline.
                return CreateSapConnectionUserData(sapCon);
            case S7Connection s7Con:
                return UserData.Create(new S7ConnectionUserData(s7Con));
            case OpcUaConnection opcCon:
                return UserData.Create(new OpcUaConnectionUserData(opcCon));
            case ModbusConnection modbusCon:
                return UserData.Create(new ModbusConnectionUserData(modbusCon));
            case RockwellConnection rockwellCon:
                return UserData.Create(new RockwellConnectionUserData(rockwellCon));
            case BeckhoffConnection beckhoffCon:
                return UserData.Create(new BeckhoffConnectionUserData(beckhoffCon));
            case MicrosoftGraphConnection graphCon:
                return UserData.Create(new MicrosoftGraphConnectionUserData(graphCon));
            case MailConnection mailConnection:
                return UserData.Create(new MailConnectionUserData(mailConnection));
            case MqttConnection mqttConnection:
                return UserData.Create(new MqttConnectionUserData(mqttConnection));
            case UrlResourceConnection urlResourceConnection:
                return UserData.Create(new UrlResourceConnectionUserData(urlResourceConnection));
            default:
                {
                    // Reached for any type not listed above; if the factory is unset (the
                    // null-conditional call yields null) or returns null, control breaks out to
                    // the error below.
                    RuntimeApplication.Current.CheckAccess(false, RA.ConnectionUserData);
                    var connectionUserData = RuntimeApplication.Current.GetConnectionUserDataFromIDFunc?.Invoke(element);
                    if (connectionUserData != null)
                    {
                        return connectionUserData;
                    }
                    break;
                }
        }

        // Reached only when the default branch produced no user data.
        throw new ScriptRuntimeException($"Cannot create connection for {element.ElementTypeName}. Please use a different connection id.");
    }


    /// <summary>
    /// With inlining disabled this method is JIT-compiled on its own, so the SAP user data type is
    /// resolved only when a SAP connection is actually requested.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static DynValue CreateSapConnectionUserData(SapDirectRfcConnection connection)
    {
       // Six settings are copied out of the connection; the connection object itself is not handed
       // to the wrapper.
       return UserData.Create(new SapConnectionUserData(
          connection.AppServer,
          connection.SystemNumber,
          connection.UserName,
          connection.Password,
          connection.Language,
          connection.Client));
    }
}
