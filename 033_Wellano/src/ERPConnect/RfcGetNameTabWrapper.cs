using System;

namespace ERPConnect
{
	/// <summary>
	/// Wrapper for calling RFC_GET_NAMETAB
	/// </summary>
	internal readonly struct RfcGetNameTabWrapper
	{
		private const string RfcFunctionName = "RFC_GET_NAMETAB";

		private const string KeyTabName = "TABNAME";
		private const string KeyHeader = "HEADER";
		private const string KeyNameTab = "NAMETAB";

		private readonly RFCFunction rfcFunction;

		/// <summary>
		/// The <see cref="IR3Connection"/> that is used for the call.
		/// </summary>
		public IR3Connection Connection { get; }

		/// <summary>
		/// Sets the name of the table to get the <see cref="X030L"/> and <see cref="X031L"/> information about.
		/// </summary>
		internal string TableName { set { rfcFunction.Exports[KeyTabName].ParamValue = value; } }

		/// <summary>
		/// Gets the information on the table from the RFC_GET_NAMETAB function.
		/// </summary>
		internal X030L Header
		{
			get
			{
				// Builds a new X030L from whatever Imports currently holds, so it is only
				// meaningful after Execute.
				var serverStructure = (RFCStructure)rfcFunction.Imports[KeyHeader].ParamValue;
				return new X030L(in serverStructure);
			}
		}

		/// <summary>
		/// Gets the information on the table fields from the RFC_GET_NAMETAB function.
		/// The list is cleared before being filled with new values.
		/// </summary>
		internal System.Collections.Generic.IList<X031L> NameTab { get; }

		/// <summary>
		/// Calls the underlying function module.
		/// </summary>
		internal void Execute()
		{
			rfcFunction.Execute();

			bool tmpIsNewVersion = _isNewVersion;

			// Cleared so that rows from an earlier Execute call do not mix with the current
			// table's rows.
			NameTab.Clear();
			foreach (RFCStructure functionTableRow in rfcFunction.Tables[KeyNameTab].Rows)
			{
				X031L nameTabRow = new X031L(in functionTableRow, tmpIsNewVersion);
				NameTab.Add(nameTabRow);
			}
		}

		private readonly bool _isNewVersion;

		internal RfcGetNameTabWrapper(in IR3Connection connection)
		{
			NameTab = new System.Collections.Generic.List<X031L>();
			this.Connection = connection;
			int unicodeMultiplicator = connection.IsUnicode ? 2 : 1;
			this.rfcFunction = new RFCFunction(connection, RfcFunctionName);
			// The length is given in bytes: 30 characters, doubled to 60 bytes on a Unicode
			// connection.
			rfcFunction.Exports.Add(KeyTabName, RFCTYPE.CHAR, 30 * unicodeMultiplicator);
			// This must be set before the HEADER and NAMETAB layouts are built, because both
			// depend on it.
			_isNewVersion = DetermineNewVersion(in connection);
			rfcFunction.Imports.Add(KeyHeader, X030L.CreateStructure(connection.IsUnicode, _isNewVersion));
			rfcFunction.Tables.Add(new RFCTable(KeyNameTab, X031L.CreateStructure(connection.IsUnicode, _isNewVersion)));
		}

		private static bool DetermineNewVersion(in IR3Connection connection)
		{
			// "7.20" becomes "720", which is at least 620, so the result is true. "4.6C" becomes
			// "46C", which is not a number and is not "72L", so the result is false.
			string rel = connection.PartnerRelease.Replace(".", "");
			if (int.TryParse(rel, out int version))
			{
				return version >= 620;
			}
			else
			{
				return string.Compare(rel.Trim(), "72L", StringComparison.OrdinalIgnoreCase) == 0;
			}
		}

		/// <summary>
		/// Accepts 1, 2 or 4 bytes in big-endian order. For example, {0x01, 0x02} gives 258.
		/// </summary>
		internal static int BigEndianToShortOrInt(byte[] bytes)
		{
			int result;
			switch (bytes.Length)
			{
				case 1:
					result = bytes[0];
					break;
				case 2:
					result = BigEndianToShort(bytes);
					break;
				case 4:
					result = BigEndianToInt(bytes);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(bytes), $"Byte arrays of length {bytes.Length} are not supported.");
			}
			return result;
		}

		private static short BigEndianToShort(byte[] bytes)
		{
			// A first byte of 0x80 or higher gives a value above short.MaxValue, so the checked
			// cast throws OverflowException.
			return checked((short)((bytes[0] << 8) | bytes[1]));
		}

		private static int BigEndianToInt(byte[] bytes)
		{
			// A first byte of 0x80 or higher gives a negative result.
			return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
		}
	}
}
