/*
 * Binds edge list data to its script wrapper through the generic list descriptor; the one-argument
 * constructor creates a writable descriptor.
 */
namespace Obdenix.Designer.Scripting
{
    using MoonSharp.Interpreter.Interop;
    using Obdenix.Designer.DataModels;

    internal class EdgeListElementDescriptor : ListElementBaseDescriptor<EdgeListElementInfo, EdgeListElementUserData>
    {
        public EdgeListElementDescriptor(string name)
            : this(name, false) { }

        public EdgeListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
