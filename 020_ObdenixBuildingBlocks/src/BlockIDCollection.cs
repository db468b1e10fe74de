/*
 * Maps string IDs to blocks with a dictionary, so blocks are found, added and removed by ID.
 * Add(block) files a block under its own ID, Add(id, block) accepts any key, and CreateID hands
 * out a GUID-based key that is not yet in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;

[DebuggerDisplay("Count={_blockIDMap.Count}")]
public class BlockIDCollection : IEnumerable<KeyValuePair<string, Block>>, IEnumerable
{
	private Dictionary<string, Block> _blockIDMap = new Dictionary<string, Block>();

	/// <summary>
	/// Returns null for an unknown ID instead of throwing; Contains is not consulted here, so a
	/// null id still reaches the dictionary lookup.
	/// </summary>
	public Block this[string id]
	{
		get
		{
			if (!_blockIDMap.TryGetValue(id, out var value))
			{
				return null;
			}
			return value;
		}
	}

	public int Count => _blockIDMap.Count;

	public bool Contains(string id)
	{
		if (id.IsNullOrEmpty())
		{
			return false;
		}
		return _blockIDMap.ContainsKey(id);
	}

	/// <summary>
	/// Produces 32 hex digits with no hyphens and retries on a collision, so the returned key is
	/// not already present when the method returns.
	/// </summary>
	public string CreateID()
	{
		string text;
		do
		{
			text = Guid.NewGuid().ToString("N");
		}
		while (Contains(text));
		return text;
	}

	public void Clear()
	{
		_blockIDMap.Clear();
	}

	public void Add(Block block)
	{
		block.ThrowIfNull("block");
		Add(block.ID, block);
	}

	public void Add(string id, Block block)
	{
		block.ThrowIfNull("block");
		// A duplicate ID raises BlockException before the dictionary would throw its own
		// exception.
		if (Contains(id))
		{
			throw new BlockException("A block has already been added for the specified ID.");
		}
		_blockIDMap.Add(id, block);
	}

	/// <summary>
	/// Unknown, null or empty IDs are ignored.
	/// </summary>
	public void Remove(string id)
	{
		if (Contains(id))
		{
			_blockIDMap.Remove(id);
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return _blockIDMap.GetEnumerator();
	}

	public IEnumerator<KeyValuePair<string, Block>> GetEnumerator()
	{
		return _blockIDMap.GetEnumerator();
	}
}
