/*
 * Small DataElement helpers: a type label with every "Element" removed, such as "Object" for
 * ObjectElement, and a reloadability check.
 */
namespace Obdenix.Runtime;

public static class DataExtensions
{
	public static string ToTypeName(this DataElement element)
	{
		return element?.GetType().Name.Replace("Element", string.Empty) ?? "UNKNOWN";
	}

	public static bool IsReloadable(this DataElement element)
	{
		return element is ReloadableListElement;
	}
}
