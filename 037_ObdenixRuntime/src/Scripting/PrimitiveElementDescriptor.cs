/*
 * Exposes one named data element of an IDataElementProvider to scripts as a property of type T. A
 * read returns the element's Value, and gives null when the object is not a provider. A write
 * updates the existing element or, if the provider has none with this name, creates and adds one.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting
{
	public class PrimitiveElementDescriptor<T> : HardwiredMemberDescriptor
	{
		public PrimitiveElementDescriptor(string name)
			: this(name, false)
		{
		}

		/// <summary>
		/// Read-only descriptors get only read access, so scripts cannot assign to them.
		/// </summary>
		public PrimitiveElementDescriptor(string name, bool isReadOnly)
			: base(typeof(T), name, false, isReadOnly ? MemberDescriptorAccess.CanRead : MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanWrite)
		{
		}

		protected override object GetValueImpl(Script script, object obj)
		{
			return (obj as IDataElementProvider)?.RunIfNotNull((p) => p.GetElement(base.Name))?.Value;
		}

		protected override void SetValueImpl(Script script, object obj, object value)
		{
			(obj as IDataElementProvider)?.RunIfNotNull((p) =>
			{
                var element = p.GetElement(base.Name);
				// Assigning to a name that does not exist yet creates the element, so scripts can
				// add new values by writing to them.
				if (element == null)
				{
                    p.AddOrUpdateElement(DataElement.Create(base.Name, value));
				}
				else
				{
					element.SetValue(value);
				}
			});
		}
	}
}
