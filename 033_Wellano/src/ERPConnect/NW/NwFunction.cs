using System;
using System.Collections.Generic;
using System.Linq;

namespace ERPConnect.NW
{
	/// <summary>
	/// The parameters and tables of one direction of a call, as the NetWeaver RFC library exchanges them.
	/// </summary>
	internal sealed class NwParameterSet
	{
		internal NwParameterSet(IEnumerable<RFCParameter> parameters, IEnumerable<RFCTable> tables)
		{
			Parameters = parameters.ToList();
			Tables = tables.ToList();
		}

		internal IList<RFCParameter> Parameters { get; }

		internal IList<RFCTable> Tables { get; }

		/// <summary>
		/// Lays out the columns of deep values before they are sent: a structure or table whose length is
		/// still 0 gets the offsets and row length of the layout (Unicode or not) they are sent in.
		/// </summary>
		internal void WriteValues(bool unicode = true)
		{
			foreach (var parameter in Parameters)
			{
				parameter.Align(unicode);
			}

			foreach (var table in Tables)
			{
				if (0 == table.Columns.RowLength)
				{
					table.Columns.Align(unicode);
				}
			}
		}

		/// <summary>
		/// Marks the received parameters supplied. Character values arrive as .NET strings whatever the
		/// partner's code page, so <paramref name="encoding"/> needs no conversion here.
		/// </summary>
		internal void ReadValues(SAPEncodingInfo encoding)
		{
			foreach (var parameter in Parameters)
			{
				parameter.IsSupplied = true;
			}
		}
	}

	/// <summary>
	/// A function module call through the NetWeaver RFC library: builds the library's function description
	/// from the parameters of <see cref="Parent"/> and moves values between them and the library's function
	/// container.
	/// </summary>
	internal abstract class NwFunction : IDisposable
	{
		protected NwParameterSet uniqueImports;
		protected NwParameterSet exports;
		protected NwParameterSet changings;
		protected NwParameterSet tables;

		protected NwFunction()
		{
		}

		protected NwFunction(SAPEncodingInfo sendEncodingInfo, SAPEncodingInfo receiveEncodingInfo)
		{
			SendEncodingInfo = sendEncodingInfo;
			ReceiveEncodingInfo = receiveEncodingInfo;
		}

		~NwFunction()
		{
			Dispose(false);
		}

		protected abstract IRFCFunction Parent { get; }

		protected abstract string FunctionName { get; }

		protected abstract RFCParameterCollection RfcChangings { get; }

		/// <summary>Direction, seen from the function module, of the values <see cref="Parent"/> imports.</summary>
		protected abstract RFC_DIRECTION ImportDirection { get; }

		/// <summary>Direction, seen from the function module, of the values <see cref="Parent"/> exports.</summary>
		protected abstract RFC_DIRECTION ExportDirection { get; }

		internal SAPEncodingInfo SendEncodingInfo { get; }

		internal SAPEncodingInfo ReceiveEncodingInfo { get; }

		/// <summary>Handle of the function description; zero until <see cref="MakeDescription"/>.</summary>
		internal IntPtr Description { get; private set; }

		/// <summary>
		/// Builds the function description once and returns it. A transactional call sends only exports,
		/// changings and tables: imports are left out.
		/// </summary>
		internal IntPtr MakeDescription(bool transactional)
		{
			var parent = Parent;
			var changingNames = new HashSet<string>(RfcChangings.Select(p => p.Name));
			this.uniqueImports = new NwParameterSet(parent.Imports.Where(p => !changingNames.Contains(p.Name)), Enumerable.Empty<RFCTable>());
			this.exports = new NwParameterSet(parent.Exports.Where(p => !changingNames.Contains(p.Name)), Enumerable.Empty<RFCTable>());
			this.changings = new NwParameterSet(RfcChangings, Enumerable.Empty<RFCTable>());
			this.tables = new NwParameterSet(Enumerable.Empty<RFCParameter>(), parent.Tables);

			if (IntPtr.Zero != Description)
			{
				return Description;
			}

			var description = NwApi.MakeFunctionDescription(FunctionName);
			if (!transactional)
			{
				AddParameters(description, this.uniqueImports.Parameters, ImportDirection);
			}

			AddParameters(description, this.exports.Parameters, ExportDirection);
			AddParameters(description, this.changings.Parameters, RFC_DIRECTION.RFC_CHANGING);
			foreach (var table in parent.Tables)
			{
				NwApi.AddParameter(description, new RFC_PARAMETER_DESC
				{
					name = table.Name,
					type = RFCTYPE.ITAB,
					direction = RFC_DIRECTION.RFC_TABLES,
					typeDescHandle = NwApi.MakeTypeDescription(table.Name, table.Columns, Unicode),
				});
			}

			Description = description;
			return description;
		}

		/// <summary>
		/// Whether lengths are given for the Unicode layout: those of a Unicode partner (and of a callback,
		/// which knows no partner encoding).
		/// </summary>
		private bool Unicode => (SendEncodingInfo ?? SAPEncodingInfo.DefaultLittleEndian).TwoBytesPerCharacter;

		private void AddParameters(IntPtr description, IEnumerable<RFCParameter> parameters, RFC_DIRECTION direction)
		{
			foreach (var parameter in parameters)
			{
				var deepColumns = parameter.IsStructure() ? parameter.ToStructure().Columns : parameter.IsTable() ? parameter.ToTable().Columns : null;
				var length = parameter.Length;
				var otherLength = NwApi.OtherLayoutLength(parameter.Type, length, Unicode);
				NwApi.AddParameter(description, new RFC_PARAMETER_DESC
				{
					name = parameter.Name,
					type = parameter.Type,
					direction = direction,
					nucLength = (uint)(Unicode ? otherLength : length),
					ucLength = (uint)(Unicode ? length : otherLength),
					decimals = (uint)parameter.Decimals,
					typeDescHandle = deepColumns == null ? IntPtr.Zero : NwApi.MakeTypeDescription(parameter.Name, deepColumns, Unicode),
					optional = (byte)(parameter.IsSupplied ? 0 : 1),
				});
			}
		}

		/// <summary>Prepares the values that are sent.</summary>
		protected void WriteValues()
		{
			this.exports.WriteValues(Unicode);
			this.changings.WriteValues(Unicode);
			this.tables.WriteValues(Unicode);
		}

		/// <summary>Puts the sent values into the library's function container.</summary>
		protected void SetValues(IntPtr function)
		{
			NwApi.SetValues(function, this.exports);
			NwApi.SetValues(function, this.changings);
			NwApi.SetValues(function, this.tables);
		}

		/// <summary>Takes the received values out of the library's function container.</summary>
		protected void GetValues(IntPtr function)
		{
			NwApi.GetValues(function, this.uniqueImports);
			NwApi.GetValues(function, this.changings);
			NwApi.GetValues(function, this.tables, ReceiveEncodingInfo);
		}

		/// <summary>Finishes the values that were received.</summary>
		protected void ReadValues()
		{
			this.uniqueImports.ReadValues(ReceiveEncodingInfo);
			this.changings.ReadValues(ReceiveEncodingInfo);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			var description = Description;
			NwApi.FreeFunctionDescription(ref description);

			Description = IntPtr.Zero;
		}
	}
}
