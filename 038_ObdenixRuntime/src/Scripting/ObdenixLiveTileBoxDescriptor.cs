using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Maps ObdenixLiveTileBox to its script wrapper under the given name.
    /// </summary>
    internal class ObdenixLiveTileBoxDescriptor : ComplexControlDescriptor<ObdenixLiveTileBox, ObdenixLiveTileBoxUserData>
    {
        //Constructors
        public ObdenixLiveTileBoxDescriptor(string name) : base(name)
        {
        }
    }
}
