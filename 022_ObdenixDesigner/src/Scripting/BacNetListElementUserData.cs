/*
 * Lets scripts address BACnet objects by readable names. Construction builds two case-insensitive
 * lookup tables from the BACnet object-type and property-id enums. SetValue then checks a script's
 * type name, instance and value in that order, raising a script bad-argument error at the first
 * check that fails and returning true once all pass.
 */
using Obdenix.Designer.Core.DataClients.BacNet;
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;

namespace Obdenix.Designer.Scripting;

internal class BacNetListElementUserData : ReloadableListElementUserData<BacNetListElementInfo>
{
	/// <summary>
	/// Keyed by the enum name with its "OBJECT_" prefix removed and passed through ToPascalCase,
	/// compared ignoring case.
	/// </summary>
	private readonly Dictionary<string, BacnetObjectTypes> _bacnetObjectNameToTypeMap;
	/// <summary>
	/// Keyed like the type map, but with the "PROP_" prefix removed.
	/// </summary>
	private readonly Dictionary<string, BacnetPropertyIds> _bacnetPropertiesMap;

	public BacNetListElementUserData(BacNetListElementInfo value) : base(value)
	{
		// Keeps values whose name starts with "OBJECT_", plus the values 1024 and 65 whatever
		// their names. Grouping by the case-insensitive key and taking each group's first value
		// stops ToDictionary from throwing on duplicate keys.
		_bacnetObjectNameToTypeMap = Enum.GetValues(typeof(BacnetObjectTypes))
						   .Cast<BacnetObjectTypes>()
						   .Where(e => e.ToString().StartsWith("OBJECT_") || (int)e == 1024 || (int)e == 65)
						   .GroupBy(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
						   .Select(g => g.First())
						   .ToDictionary(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
		// Same scheme as the type map: names starting with "PROP_", plus the value 0xffffff, with
		// the first value winning for each key.
		_bacnetPropertiesMap = Enum.GetValues(typeof(BacnetPropertyIds))
						   .Cast<BacnetPropertyIds>()
						   .Where(e => e.ToString().StartsWith("PROP_") || (int)e == 0xffffff)
						   .GroupBy(e => e.ToString().Replace("PROP_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
						   .Select(g => g.First())
						   .ToDictionary(e => e.ToString().Replace("PROP_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
	}

	[MoonSharpVisible(true)]
	public bool SetValue(string typeName, int typeInstance, string value)
	{
		// An unknown name is still accepted if it parses as an unsigned number, so "8" passes
		// while "abc" throws.
		if (!_bacnetObjectNameToTypeMap.TryGetValue(typeName, out BacnetObjectTypes bacnetObjectType))
		{
			if (!uint.TryParse(typeName, out var parsedTypeValue))
			{
				throw ScriptRuntimeException.BadArgument(0, nameof(SetValue), ResourcesHelper.GetValue("BacNetListElementUserData_BacNetTypeNotFound") + ", " + typeName);
			}
		}

		// typeInstance is an int, so its text parses as uint only when it is non-negative; for
		// example, -1 fails and throws.
		if (!uint.TryParse(typeInstance.ToString(), out var parsedInstance))
		{
			throw ScriptRuntimeException.BadArgument(2, nameof(SetValue), ResourcesHelper.GetValue("BacNetListElementUserData_InstanceOffObjectMussBeInteger") ?? "");
		}

		// Rejects null, empty and whitespace-only values.
		if (string.IsNullOrWhiteSpace(value))
		{
			throw ScriptRuntimeException.BadArgument(3, nameof(SetValue), ResourcesHelper.GetValue("BacNetListElementUserData_ValueMussBeSpecifed") ?? "");
		}

		return true;
	}
}
