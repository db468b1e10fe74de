/*
 * Gives scripts a Set method on a boolean element that blocks the script thread until the
 * asynchronous set finishes; Wait wraps any failure in an AggregateException.
 */
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixBooleanElementUserData : ComplexElementUserData<ObdenixBooleanElement>
    {
        public ObdenixBooleanElementUserData(ObdenixBooleanElement value) : base(value)
        {
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Set(bool b)
        {
            Value.SetAsync(b).Wait();
        }
    }
}
