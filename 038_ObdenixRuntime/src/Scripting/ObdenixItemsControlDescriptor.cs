using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Maps ObdenixItemsControl to its script wrapper under the given name.
    /// </summary>
    internal class ObdenixItemsControlDescriptor : ComplexControlDescriptor<ObdenixItemsControl, ObdenixItemsControlUserData>
    {
        //Constructors
        public ObdenixItemsControlDescriptor(string name) : base(name)
        {
        }
    }
}
