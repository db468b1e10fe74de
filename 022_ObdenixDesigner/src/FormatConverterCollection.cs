/*
 * Holds format converters in insertion order and finds them by name or by encoded settings. Name
 * lookups compare ordinally, ignoring case by default, and return the first match, so with
 * duplicate names the earlier entry wins. The type-filtered views are deferred queries that rescan
 * the list on each enumeration, so they follow later adds and removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Obdenix.Designer
{
	public class FormatConverterCollection : Collection<FormatConverter>
	{
		public IEnumerable<FormatConverter> NumberConverters => this.Where(c => c.Type == FormatConverterTypes.Number);
		public IEnumerable<FormatConverter> DateTimeConverters => this.Where(c => c.Type == FormatConverterTypes.DateTime);
		public IEnumerable<FormatConverter> TimeSpanConverters => this.Where(c => c.Type == FormatConverterTypes.TimeSpan);

		/// <summary>
		/// Returns null rather than throwing when the name is blank or no converter has it.
		/// </summary>
		public FormatConverter this[string name] => GetByStringSelector(name, c => c.Name, true);

		public FormatConverterCollection() { }
		public FormatConverterCollection(IList<FormatConverter> list) : base(list) { }

		/// <summary>
		/// Removes only the first converter whose name matches, and returns false when none does.
		/// </summary>
		public bool Remove(string name, bool ignoreCase = true)
		{
			int index = IndexOf(name, ignoreCase);
			if (index > -1)
			{
				RemoveAt(index);
				return true;
			}
			return false;
		}
		public int IndexOf(string name, bool ignoreCase = true) => this.IndexOf(c => c.Name.Equals(name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

		public bool ContainsDefinition(FormatConverter converter) => ContainsDefinition(converter, out _);
		/// <summary>
		/// Compares converters by their encoded text without the name (the separators stay), so two converters with
		/// different names but the same settings count as a match. Null or empty converters never
		/// match.
		/// </summary>
		public bool ContainsDefinition(FormatConverter converter, out FormatConverter defaultConverter)
		{
			if ((converter != null) && !converter.IsEmpty)
			{
				var definition = converter.ToString(withName: false);

				var defConverter = this.FirstOrDefault(c => c.ToString(withName: false) == definition);
				if (defConverter != null)
				{
					defaultConverter = defConverter;
					return true;
				}
			}
			defaultConverter = null;
			return false;
		}

		/// <summary>
		/// Walks the list in order and returns the first converter whose selected string equals id.
		/// A converter whose selector yields null is skipped rather than failing, and a blank id or
		/// a null selector gives null.
		/// </summary>
		protected FormatConverter GetByStringSelector(string id, Func<FormatConverter, string> selector, bool ignoreCase = true)
		{
			if (!string.IsNullOrWhiteSpace(id) && (selector != null))
			{
				var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

				foreach (var converter in this)
				{
					var str = selector(converter);
					if ((str?.Equals(id, comparison)).GetValueOrDefault()) return converter;
				}
			}
			return null;
		}
	}
}
