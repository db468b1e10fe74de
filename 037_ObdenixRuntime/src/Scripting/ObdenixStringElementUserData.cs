/*
 * Gives scripts Set and Append on a string element. Both block until the asynchronous call
 * finishes and rethrow its original exception unwrapped.
 */
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixStringElementUserData : ComplexElementUserData<ObdenixStringElement>
    {
        public ObdenixStringElementUserData(ObdenixStringElement value) : base(value)
        {
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Set(string s)
        {
            Value.SetAsync(s).GetAwaiter().GetResult();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Append(string s)
        {
            Value.AppendAsync(s).GetAwaiter().GetResult();
        }
    }
}
