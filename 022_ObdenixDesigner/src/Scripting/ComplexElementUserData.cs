/*
 * Base for script user data that wraps a value. ToString reports "UserData(...)" with the
 * element's type name for DataElementInfo values, or otherwise the CLR full name, or "UNKNOWN"
 * when the value is null. The pairs and ipairs metamethods throw, so scripts cannot iterate these
 * objects.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

public abstract class ComplexElementUserData<T> : DynamicUserData<T> where T : class
{
	public ComplexElementUserData(T value) : base(value)
	{
	}

	public override string ToString()
	{
		return Value is not DataElementInfo dataElementInfo ? ("UserData(" + (((Value != null) ? Value.GetType().FullName : null) ?? "UNKNOWN") + ")") : ("UserData(" + (dataElementInfo.ToTypeName() ?? string.Empty) + ")");
	}

	[MoonSharpUserDataMetamethod("__pairs")]
	[MoonSharpUserDataMetamethod("__ipairs")]
	public virtual IEnumerator Pairs()
	{
		throw new NotSupportedException();
	}
}
