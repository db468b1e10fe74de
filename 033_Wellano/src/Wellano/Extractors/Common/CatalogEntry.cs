using System;
using Wellano.Common;
using Wellano.Json;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Captures information about a table or function in the SAP catalog
	/// </summary>
	internal class CatalogEntry : JsonSerializableObject, IComparable<CatalogEntry>, IDeepCopyable
	{
		private string name;
		private string description;

		#region constructors
		public CatalogEntry()
		{ }

		/// <summary>
		/// Initialize with standard values
		/// </summary>
		/// <param name="name">The name of the entry. See <see cref="Name"/></param>
		/// <param name="description">A description of the entry. See <see cref="Description"/></param>
		public CatalogEntry(string name, string description)
		{
			// Name is assigned through the property setter, so it is upper-cased and trimmed. Only
			// a null name is rejected; an empty name is accepted.
			this.Name = name ?? throw new ArgumentNullException(nameof(name));
			this.Description = description;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="copyFrom">The instance to copy from</param>
		protected CatalogEntry(CatalogEntry copyFrom)
		{
			// The copy assigns the fields directly and skips the setters, because the source
			// values were already normalized when they were set.
			if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));
			this.description = copyFrom.description;
			this.name = copyFrom.name;
		}
		#endregion

		/// <summary>
		/// The name of the table or SAP function
		/// </summary>
		/// <remarks>A setter call ensures the name is in upper case</remarks>
		public string Name
		{
			get { return this.name; }
			set { this.name = value.ToUpperTrimNull(); }
		}

		/// <summary>
		/// A short description of the table or function provided by SAP
		/// </summary>
		/// <remarks>Calling the setter ensures the value is trimmed and never null.</remarks>
		public string Description
		{
			get { return this.description; }
			set { this.description = value.TrimNull(); }
		}

		/// <inheritdoc/>
		public int CompareTo(CatalogEntry other)
		{
			// Null sorts before any entry, following the usual IComparable convention.
			if (other == null) return 1;
			// The comparison is ordinal, so the order depends on character codes rather than
			// culture. Since names are upper-cased on set, letter case does not affect the order.
			return string.CompareOrdinal(this.name, other.Name);
		}

		/// <inheritdoc/>
		public virtual object ObjectCopyDeep() => new CatalogEntry(this);

		/// <inheritdoc/>
		public override void ReadJsonProperty(JsonReader reader, string member)
		{
			switch (member)
			{
				case "name":
					// Values read from JSON go through the setters, so loaded entries are
					// normalized the same way as those built in code.
					this.Name = reader.ReadString();
					break;
				case "description":
					this.Description = reader.ReadString();
					break;
				// Members not handled here go to the base class, so fields it owns are still read.
				default:
					base.ReadJsonProperty(reader, member);
					break;
			}
		}

		/// <inheritdoc/>
		public override void WriteJsonFields(JsonWriter writer)
		{
			base.WriteJsonFields(writer);
			
			writer.Write("name", this.name);
			writer.Write("description", this.description);
		}
	}
}
