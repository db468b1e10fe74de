/*
 * Exposes Modbus write operations to Lua scripts by forwarding each call to the wrapped
 * connection. When there is no connection, each forwarding method does nothing.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting;

public class ModbusConnectionUserData : ConnectionUserData<ModbusConnection>
{
    public ModbusConnectionUserData(ModbusConnection connection)
        : base(connection)
    {
    }

    /// <summary>
    /// Lets scripts pass a coil state as a number, which only accepts 0 or 1 and forwards the
    /// matching bool to the overload below.
    /// </summary>
    [MoonSharpVisible(true)]
    public void WriteSingleCoil(ushort address, int value)
    {
        if (value < 0 || value > 1)
            throw ScriptRuntimeException.BadArgument(1, "WriteSingleCoil", "Value can only be 0 or 1");

        WriteSingleCoil(address, value != 0);
    }

    /// <summary>
    /// The null-conditional call means a missing connection makes this a silent no-op rather than
    /// an error.
    /// </summary>
    [MoonSharpVisible(true)]
    public void WriteSingleCoil(ushort address, bool value)
    {
        Value?.WriteSingleCoil(address, value);
    }

    [MoonSharpVisible(true)]
    public void WriteSingleRegister(ushort address, ushort value)
    {
        Value?.WriteSingleRegister(address, value);
    }

    [MoonSharpVisible(true)]
    public void WriteMultipleCoils(ushort address, bool[] value)
    {
        Value?.WriteMultipleCoils(address, value);
    }

    [MoonSharpVisible(true)]
    public void WriteMultipleRegisters(ushort address, ushort[] value)
    {
        Value?.WriteMultipleRegisters(address, value);
    }

    /// <summary>
    /// Forwards floats to the connection's float overload; toLittleEndian defaults to true when the
    /// script leaves it out.
    /// </summary>
    [MoonSharpVisible(true)]
    public void WriteMultipleFloatingPointRegisters(ushort address, float[] value, bool toLittleEndian = true)
    {
        Value?.WriteMultipleRegisters(address, value, toLittleEndian);
    } 
}
