/*
 * Binds native SQL Server list elements to Lua. The descriptor passes a name and a read-only flag,
 * false unless given, to its base. The user data wraps a SqlServerNativeListElementInfo, and its
 * GetConnection never returns normally: it throws either a message pointing scripts to
 * connections.getfromid or a NullReferenceException.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer.Scripting;

internal class SqlServerNativeDescriptor : ListElementBaseDescriptor<SqlServerNativeListElementInfo, SqlServerNativeUserData>
{
    public SqlServerNativeDescriptor(string name)
        : this(name, false)
    {
    }

    public SqlServerNativeDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}

[MoonSharpUserData]
internal class SqlServerNativeUserData : ReloadableListElementUserData<SqlServerNativeListElementInfo>
{
    public SqlServerNativeUserData(SqlServerNativeListElementInfo value)
        : base(value)
    {
    }

    [MoonSharpVisible(true)]
    public DynValue GetConnection()
    {
        // When a connection is set, the message quotes the element's ConnectionId, not the
        // connection itself, inside the replacement call.
        if (Value.Connection is not null)
        {
            throw new MessageException(
                ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "data.<sqlList>.getconnection()", $"connections.getfromid(\"{Value.ConnectionId}\")"));
        }
        
        throw new NullReferenceException("Could not access SQL Server connection.");
    }
}
