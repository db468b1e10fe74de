/*
 * Binds a named script member to a data element held by the object being indexed. A read fetches
 * the element by the member name through IDataElementProvider and returns a user-data wrapper
 * around it. A write clones the assigned wrapper's element, renames it to the member name and
 * stores it back through the provider.
 */
using Obdenix.Designer.DataModels;
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Designer.Scripting;

internal abstract class ComplexElementDescriptor<TElement, TUserData> : HardwiredMemberDescriptor where TElement : DataElementInfo where TUserData : DynamicUserData<TElement>
{
	/// <summary>
	/// One wrapper per descriptor, re-pointed at each newly read element, so a wrapper a script
	/// kept from an earlier read shows the latest element after the next read.
	/// </summary>
	protected TUserData UserData { get; set; }

	public ComplexElementDescriptor(string name) : this(name, false)
	{
	}

	public ComplexElementDescriptor(string name, bool isReadOnly) : base(typeof(TUserData), name, false, (isReadOnly ? MemberDescriptorAccess.CanRead : (MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanWrite)))
	{
	}

	protected override object? GetValueImpl(Script script, object obj)
	{
		// The result is null when obj is not a provider, has no element of this name, or holds one
		// that is not a TElement; all three cases return nil to the script.
		TElement element = (obj as IDataElementProvider).RunIfNotNull<IDataElementProvider, DataElementInfo>((IDataElementProvider p) => p.GetElement(base.Name)) as TElement;
		if (element != null)
		{
			if (UserData == null)
			{
				// TUserData needs a public constructor that accepts the element.
				TUserData userData = (TUserData)Activator.CreateInstance(typeof(TUserData), element);
				UserData = userData;
			}
			else
			{
				UserData.SetValue(element);
			}
			return UserData;
		}
		return null;
	}

	protected override void SetValueImpl(Script script, object obj, object value)
	{
		if (value == null)
		{
			throw new ScriptRuntimeException("Nil value is not valid for data element '" + base.Name + "'.");
		}
		// Exact type match, so a subclass of TUserData is rejected as well.
		if (value.GetType() != typeof(TUserData))
		{
			throw new ScriptRuntimeException("Type of value is not valid for data element '" + base.Name + "'.");
		}
		(obj as IDataElementProvider).RunIfNotNull<IDataElementProvider>(delegate (IDataElementProvider p)
		{
			// Cloning keeps the stored element separate from the wrapper's. Renaming means a
			// wrapper read from member "a" and assigned to member "b" is stored under "b".
			TElement tElement = (TElement)((value as TUserData)!.Value!.Clone());
			tElement.Name = base.Name;
			p.AddOrUpdateElement(tElement);
		});
	}
}
