/*
 * Registers the query list element and its script wrapper with the list descriptor base; the
 * one-argument constructor makes it writable.
 */
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting
{
    public class QueryListElementDescriptor : ListElementBaseDescriptor<QueryListElement, QueryListElementUserData>
	{
		public QueryListElementDescriptor(string name)
			: this(name, false)
		{ }

		public QueryListElementDescriptor(string name, bool isReadOnly)
			: base(name, isReadOnly)
		{ }
	}
}
