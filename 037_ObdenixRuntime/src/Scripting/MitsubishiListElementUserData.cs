/*
 * Lets Lua scripts write 16-bit values into a memory area of the Mitsubishi controller element it
 * wraps.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Mitsubishi;
using Obdenix.Slmp;
using System;

namespace Obdenix.Runtime.Scripting;

public class MitsubishiListElementUserData : ListElementBaseUserData<MitsubishiListElement>
{
    public MitsubishiListElementUserData(MitsubishiListElement value)
        : base(value)
    {
   }

    /// <summary>
    /// memLocation is matched against the MemLocation enum names with case ignored; the check
    /// rejects any text that Enum.TryParse cannot read.
    /// </summary>
    [MoonSharpVisible(true)]
    public void WriteValue(string memLocation, int address, int value)
    {
        if (!Enum.TryParse<MemLocation>(memLocation, true, out var loc))
        {
            throw new ArgumentException("This is not a valid memory location.", nameof(memLocation));
        }

        if (address < 0)
        {
            throw new ArgumentException("The address must be zero or bigger.", nameof(address));
        }

        // 65535 is the largest value that fits in the ushort that the write takes.
        if (value > 65535)
        {
            throw new ArgumentException("The value cannot be larger than 16 bit.", nameof(value));
        }

        // The async write is waited on synchronously, so the script stays blocked until the
        // controller write finishes or throws.
        Value.WriteValueAsync(loc, (uint)address, (ushort)value).ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
