/*
 * Reads the HEADER structure returned by RFC_GET_NAMETAB into typed values. CreateStructure
 * describes the byte layout the RFC call fills, choosing offsets by Unicode and release. The
 * constructor then decodes a filled structure through those same field names. Instances compare by
 * value over all five fields.
 */
using System;
using System.Text;

namespace ERPConnect
{
	/// <summary>
	/// Model for value from structure type X030L.
	/// </summary>
	internal readonly struct X030L : IEquatable<X030L>
	{
		const string KeyX030LFldcnt = "FLDCNT";
		const string KeyX030LTablen = "TABLEN";
		const string KeyX030LTabtype = "TABTYPE";
		const string KeyX030LTabform = "TABFORM";
		const string KeyX030LRefname = "REFNAME";

		/// <summary>
		/// Number of columns in the table.
		/// </summary>
		internal readonly int NumberOfTableFields;

		/// <summary>
		/// Length of the rows in the table in bytes.
		/// </summary>
		internal readonly int RowLength;

		/// <summary>
		/// The type of the table.
		/// </summary>
		internal readonly SapTableType TabType;

		/// <summary>
		/// The form of the table.
		/// </summary>
		internal readonly SapTableForm TabForm;

		/// <summary>
		/// The name of the ABAP Dictionary structure that describes the content of the table.
		/// </summary>
		internal readonly string ReferenceTableName;

		internal X030L(in RFCStructure structure)
		{
			// FLDCNT and TABLEN arrive as raw big-endian bytes. A 2-byte field becomes a short and
			// the 4-byte TABLEN of newer releases becomes an int, so the layout chosen in
			// CreateStructure decides how they are read.
			NumberOfTableFields = RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX030LFldcnt]);
			RowLength = RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX030LTablen]);
			TabType = TabTypeStringToEnum((string)structure[KeyX030LTabtype]);
			TabForm = TabFormStringToEnum((string)structure[KeyX030LTabform]);
			ReferenceTableName = (string)structure[KeyX030LRefname];
		}

		private static SapTableType TabTypeStringToEnum(string tabType)
		{
			// Matching ignores case. Any code outside the listed letters throws ArgumentException,
			// which stops the header from being built.
			return tabType.ToUpperInvariant() switch
			{
				"T" => SapTableType.TransparentTable,
				"L" => SapTableType.AbapDictionaryTable,
				"V" => SapTableType.View,
				"J" => SapTableType.TableWithoutDbRepresentationViews,
				_ => throw new ArgumentException("Unsupported value '" + tabType + "'", tabType),
			};
		}

		private static SapTableForm TabFormStringToEnum(string tabForm)
		{
			return tabForm.ToUpperInvariant() switch
			{
				"T" => SapTableForm.TableViewStoredTransparentlyInDb,
				"V" => SapTableForm.ProjectionView,
				"J" => SapTableForm.TableViewWithoutImplementationInDb,
				_ => throw new ArgumentException("Unsupported value '" + tabForm + "'", tabForm),
			};
		}

		internal static RFCTableColumnCollection CreateStructure(bool isUnicode, bool isNewVersion)
		{
			RFCTableColumnCollection result;
			// Unicode layouts give each character two bytes, so the one-character TABTYPE and
			// TABFORM take 2 bytes and REFNAME takes 60 instead of 30.
			if (isUnicode)
			{
				if (isNewVersion)
				{
					result = new RFCTableColumnCollection
					{
						{ KeyX030LFldcnt, 2, 0, RFCTYPE.BYTE, 162 },
						{ KeyX030LTablen, 4, 0, RFCTYPE.BYTE, 164 },
						{ KeyX030LTabtype, 2, 0, RFCTYPE.CHAR, 172 },
						{ KeyX030LTabform, 2, 0, RFCTYPE.CHAR, 174 },
						{ KeyX030LRefname, 60, 0, RFCTYPE.CHAR, 176 }
					};
					// RowLength ends exactly at the last field: REFNAME starts at 176 and spans 60
					// bytes, and 176 + 60 = 236.
					result.RowLength = 236;
				}
				else
				{
					result = new RFCTableColumnCollection
					{
						{ KeyX030LFldcnt, 2, 0, RFCTYPE.BYTE, 162 },
						{ KeyX030LTablen, 2, 0, RFCTYPE.BYTE, 164 },
						{ KeyX030LTabtype, 2, 0, RFCTYPE.CHAR, 170 },
						{ KeyX030LTabform, 2, 0, RFCTYPE.CHAR, 172 },
						{ KeyX030LRefname, 60, 0, RFCTYPE.CHAR, 174 }
					};
					result.RowLength = 234;
				}
			}
			else
			{
				// Newer releases widen TABLEN from 2 to 4 bytes. In the non-Unicode layout this
				// moves the later fields by 3 bytes: TABTYPE goes from 96 to 99 and RowLength
				// grows from 128 to 131.
				if (isNewVersion)
				{
					result = new RFCTableColumnCollection
					{
						{ KeyX030LFldcnt, 2, 0, RFCTYPE.BYTE, 89 },
						{ KeyX030LTablen, 4, 0, RFCTYPE.BYTE, 91 },
						{ KeyX030LTabtype, 1, 0, RFCTYPE.CHAR, 99 },
						{ KeyX030LTabform, 1, 0, RFCTYPE.CHAR, 100 },
						{ KeyX030LRefname, 30, 0, RFCTYPE.CHAR, 101 }
					};
					result.RowLength = 131;
				}
				else
				{
					result = new RFCTableColumnCollection
					{
						{ KeyX030LFldcnt, 2, 0, RFCTYPE.BYTE, 89 },
						{ KeyX030LTablen, 2, 0, RFCTYPE.BYTE, 91 },
						{ KeyX030LTabtype, 1, 0, RFCTYPE.CHAR, 96 },
						{ KeyX030LTabform, 1, 0, RFCTYPE.CHAR, 97 },
						{ KeyX030LRefname, 30, 0, RFCTYPE.CHAR, 98 }
					};
					result.RowLength = 128;
				}
			}
			return result;
		}

		public override string ToString()
		{
			// Produces one tab-indented line per field, with the enum and name values in single
			// quotes.
			return $"\t{nameof(NumberOfTableFields)} = {NumberOfTableFields}\n\t" +
				$"{nameof(RowLength)} = {RowLength}\n\t" +
				$"{nameof(TabType)} = '{TabType}'\n\t" +
				$"{nameof(TabForm)} = '{TabForm}'\n\t" +
				$"{nameof(ReferenceTableName)} = '{ReferenceTableName}'";
		}

		private bool PrintMembers(StringBuilder builder)
		{
			return false;
		}

		public static bool operator !=(X030L left, X030L right)
		{
			return !(left == right);
		}

		public static bool operator ==(X030L left, X030L right)
		{
			return left.Equals(right);
		}

		public override int GetHashCode()
		{
#pragma warning disable CA1307 // Specify StringComparison for clarity
			// Multiplies the running hash by a constant before adding each field, so field order
			// affects the result. A null ReferenceTableName contributes 0.
			return (((((((NumberOfTableFields.GetHashCode() * -1521134295)
				+ RowLength.GetHashCode()) * -1521134295)
				+ TabType.GetHashCode()) * -1521134295)
				+ TabForm.GetHashCode()) * -1521134295)
				+ (ReferenceTableName?.GetHashCode() ?? 0);
#pragma warning restore CA1307 // Specify StringComparison for clarity
		}

		public override bool Equals(object obj)
		{
			return obj is X030L && Equals((X030L)obj);
		}

		public bool Equals(X030L other)
		{
			// The name comparison is ordinal and case-sensitive, and two null names count as
			// equal, matching GetHashCode's treatment of null as 0.
			return NumberOfTableFields.Equals(other.NumberOfTableFields)
				&& RowLength.Equals(other.RowLength)
				&& TabType.Equals(other.TabType)
				&& TabForm.Equals(other.TabForm)
				&& string.Equals(ReferenceTableName, other.ReferenceTableName);
		}
	}
}
