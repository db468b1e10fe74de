/*
 * Counts references to variables by variable ID, so a variable stays listed while any reference to
 * it remains. Add raises a per-ID counter, Remove lowers it and drops the entry at its last
 * reference, Remove with another map subtracts that map's counts in bulk, and GetVariables returns
 * the variables still referenced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;

public class BlockVariableReferenceMapCollection
{
	[DebuggerDisplay("{Variable} => RefCount: {Count}")]
	private class VariableReference
	{
		public uint Count { get; set; }

		public Variable Variable { get; }

		public VariableReference(Variable variable)
		{
			Variable = variable.GetOrThrowIfNull("variable");
			Count = 1u;
		}
	}

	private readonly Dictionary<string, VariableReference> _map = new Dictionary<string, VariableReference>();

	public int Count => _map.Count;

	public void Add(Variable variable)
	{
		// Null variables and blank IDs are ignored.
		if (variable != null && variable.ID.IsNotNullOrWhiteSpace())
		{
			// Later adds under the same ID only raise the count; the stored Variable stays the one
			// from the first add.
			if (_map.TryGetValue(variable.ID, out var value))
			{
				value.Count++;
			}
			else
			{
				_map.Add(variable.ID, new VariableReference(variable));
			}
		}
	}

	/// <summary>
	/// With a count of 3, three calls are needed before the ID is gone; unknown or blank IDs are
	/// ignored.
	/// </summary>
	public void Remove(string variableID)
	{
		if (variableID.IsNotNullOrWhiteSpace() && _map.TryGetValue(variableID, out var value))
		{
			if (value.Count > 1)
			{
				value.Count--;
			}
			else
			{
				_map.Remove(variableID);
			}
		}
	}

	public void Remove(BlockVariableReferenceMapCollection variableReferences)
	{
		if (variableReferences == null || variableReferences.Count <= 0)
		{
			return;
		}
		foreach (KeyValuePair<string, VariableReference> item in variableReferences._map)
		{
			string key = item.Key;
			VariableReference otherReference = item.Value;
			// Subtracts the other map's count for each shared ID: own 3 minus other 1 leaves 2,
			// while own 2 minus other 2 removes the entry. IDs present only in the other map are
			// ignored.
			if (_map.TryGetValue(key, out var ownReference) && (ownReference.Count -= otherReference.Count) < 1)
			{
				_map.Remove(key);
			}
		}
	}

	public void Clear()
	{
		_map.Clear();
	}

	public VariableCollection GetVariables()
	{
		VariableCollection variableCollection = new VariableCollection();
		foreach (VariableReference value in _map.Values)
		{
			Variable variable = value.Variable;
			// The Contains check skips a Variable object stored under more than one ID.
			if (!variableCollection.Contains(variable))
			{
				variableCollection.Add(variable);
			}
		}
		return variableCollection;
	}
}
