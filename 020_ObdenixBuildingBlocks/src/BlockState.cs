/*
 * Holds a block's string-to-string state in a map that is created only when first used; null
 * values mean absent keys. Get may fall back to a case-insensitive match depending on a constant,
 * and the map round-trips through EncodeValues and LoadFromEncodedValues as Base64 of UTF-8 JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;

namespace Obdenix.BuildingBlocks;

[DebuggerDisplay("Count={Count}")]
public class BlockState
{
	private Dictionary<string, string> _data;

	public int Count => _data?.Count ?? 0;

	public string this[string key] => Get(key);

	protected void EnsureState()
	{
		if (_data == null)
		{
			_data = new Dictionary<string, string>();
		}
	}

	/// <summary>
	/// Returns null for a null or empty key or when nothing matches; the exact-case lookup runs
	/// first, so an exact match wins over a case-insensitive one.
	/// </summary>
	public string Get(string key)
	{
		if (key.IsNotNullOrEmpty())
		{
			EnsureState();
			if (_data.TryGetValue(key, out var value))
			{
				return value;
			}
			if (Constants.UseOptionCaseInsensitiveForTryGetValueInBlockState && _data.TryGetValue(key, StringComparison.OrdinalIgnoreCase, out var valueIgnoringCase))
			{
				return valueIgnoringCase;
			}
		}
		return null;
	}

	/// <summary>
	/// Null or empty keys are ignored; a null value removes the key instead of storing null.
	/// </summary>
	public void Set(string key, string value)
	{
		if (key.IsNotNullOrEmpty())
		{
			EnsureState();
			if (_data.ContainsKey(key))
			{
				if (value == null)
				{
					_data.Remove(key);
				}
				else
				{
					_data[key] = value;
				}
			}
			else if (value != null)
			{
				_data.Add(key, value);
			}
		}
	}

	public void Clear()
	{
		// The count check also covers a map that was never created and is still null.
		if (Count > 0)
		{
			_data.Clear();
		}
	}

	/// <summary>
	/// Returns null rather than an encoding of an empty map, so empty state yields no text.
	/// </summary>
	public string EncodeValues()
	{
		if (Count > 0)
		{
			string s = JsonConvert.SerializeObject(_data);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		}
		return null;
	}

	/// <summary>
	/// Replaces the whole map rather than merging into it; null or empty input keeps the current
	/// entries.
	/// </summary>
	public void LoadFromEncodedValues(string encodedValues)
	{
		if (encodedValues.IsNotNullOrEmpty())
		{
			string s = Encoding.UTF8.GetString(Convert.FromBase64String(encodedValues));
			_data = JsonConvert.DeserializeObject<Dictionary<string, string>>(s);
		}
	}
}
