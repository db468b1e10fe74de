/*
 * Gives scripts a Modbus connection object with write methods for coils and registers, each taking
 * a ushort start address. A single coil can be given as a bool or an int; the int overload checks
 * its range and then passes on to the bool one.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting
{
    internal class ModbusConnectionUserData : ConnectionUserData<ModbusConnectionInfo>
    {
        [MoonSharpVisible(true)]
        public string ServerName { get; }

        public ModbusConnectionUserData(ModbusConnectionInfo connection)
            : base(connection)
        {
            
        }

        [MoonSharpVisible(true)]
        public void WriteSingleCoil(ushort address, int value)
        {
            // Only 0 and 1 are valid. A value of 2 raises a bad-argument script error, while 1
            // calls the bool overload with true.
            if (value < 0 || value > 1)
                throw ScriptRuntimeException.BadArgument(1, "WriteSingleCoil", "Value can only be 0 or 1");
            WriteSingleCoil(address, (value != 0));
        }

        [MoonSharpVisible(true)]
        public void WriteSingleCoil(ushort address, bool value)
        {
           
        }

        [MoonSharpVisible(true)]
        public void WriteSingleRegister(ushort address, ushort value)
        {
           
        }

        [MoonSharpVisible(true)]
        public void WriteMultipleCoils(ushort address, bool[] value)
        {
            
        }

        [MoonSharpVisible(true)]
        public void WriteMultipleRegisters(ushort address, ushort[] value)
        {
           
        }

        [MoonSharpVisible(true)]
        public void WriteMultipleFloatingPointRegisters(ushort address, float[] value)
        {
           
        }
    }
}
