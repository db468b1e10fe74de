/*
 * Script wrapper for a custom list element. On construction it fetches the list's definition
 * through the main window's extension manager and adds one script member per defined function. Any
 * failure during this step is rethrown as a ScriptRuntimeException naming the custom list ID.
 */
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Scripting;
using System;

namespace Obdenix.Designer.Scripting;

internal class CustomListElementUserData : ReloadableListElementUserData<CustomListElementInfo>
{
	public CustomListElementUserData(CustomListElementInfo value) : base(value)
	{
		try
		{
			CustomListDefinition customListDefinition = MainWindow.Current.ExtensionManager?.GetCustomListDefinition(value.CustomListID, true, value);
			// A missing extension manager, missing definition or empty function list leaves the
			// wrapper without extra members and raises no error.
			if (customListDefinition != null && customListDefinition.Functions != null && customListDefinition.Functions.Count > 0)
			{
				foreach (var item in CustomListElementFunctionDescriptor.CreateMembers(GetType(), value, customListDefinition.Functions))
				{
					AddMember(item.Key, item.Value);
				}
			}
		}
		catch (System.Exception ex)
		{
			throw new MoonSharp.Interpreter.ScriptRuntimeException("Unable to add function members to scripting instance for CustomList with ID '" + value.CustomListID + "'.", new object[1]
			{
				ex
			});
		}
	}
}
