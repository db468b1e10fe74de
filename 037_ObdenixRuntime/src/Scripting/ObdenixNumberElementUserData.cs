/*
 * Gives scripts arithmetic and set operations on a number element. Each call blocks until the
 * element's asynchronous operation finishes, and Wait wraps failures in an AggregateException.
 */
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixNumberElementUserData : ComplexElementUserData<ObdenixNumberElement>
    {
        public ObdenixNumberElementUserData(ObdenixNumberElement value) : base(value)
        {
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Add(double i)
        {
            Value.AddAsync(i).Wait();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Subtract(double i)
        {
            // Subtraction reuses AddAsync with a negated operand, so Subtract(4) adds -4.
            Value.AddAsync(i * -1).Wait();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Divide(double i)
        {
            // No zero check here; the divisor goes straight to DivideAsync.
            Value.DivideAsync(i).Wait();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Multiply(double i)
        {
            Value.MultiplyAsync(i).Wait();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Power(double i)
        {
            Value.PowerAsync(i).Wait();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global"),
         MoonSharpVisible(true)]
        public void Set(double i)
        {
            Value.SetAsync(i).Wait();
        }
    }
}
