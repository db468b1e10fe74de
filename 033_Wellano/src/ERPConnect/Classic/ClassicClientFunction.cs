using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ERPConnect.Classic
{
	/// <summary>
	/// A function call through the classic RFC library: each parameter goes as a raw buffer that
	/// <see cref="RfcWriter"/> fills and <see cref="RfcReader"/> reads; structures and table rows go as byte
	/// sequences of their row length.
	/// </summary>
	internal sealed class ClassicClientFunction
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct RFC_PARAMETER
		{
			public IntPtr name;
			public uint nlen;
			public uint type;
			public uint leng;
			public IntPtr addr;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RFC_TABLE
		{
			public IntPtr name;
			public uint nlen;
			public uint type;
			public uint leng;
			public IntPtr ithandle;
			public int itmode;
			public int newitab;
		}

		[DllImport(ClassicClient.Library, CharSet = CharSet.Unicode)]
		private static extern int RfcCallReceiveEx(uint handle, string function, RFC_PARAMETER[] exporting, RFC_PARAMETER[] importing, RFC_PARAMETER[] changing, RFC_TABLE[] tables, out IntPtr exception);
		[DllImport(ClassicClient.Library, CharSet = CharSet.Unicode)]
		private static extern int RfcIndirectCallEx(uint handle, string function, RFC_PARAMETER[] exporting, RFC_PARAMETER[] importing, RFC_PARAMETER[] changing, RFC_TABLE[] tables, string tid);
		[DllImport(ClassicClient.Library, CharSet = CharSet.Unicode)] private static extern IntPtr ItCreate(string name, uint leng, uint occurs, uint memory);
		[DllImport(ClassicClient.Library)] private static extern IntPtr ItAppLine(IntPtr itab);
		[DllImport(ClassicClient.Library)] private static extern IntPtr ItGetLine(IntPtr itab, uint line);
		[DllImport(ClassicClient.Library)] private static extern uint ItFill(IntPtr itab);
		[DllImport(ClassicClient.Library)] private static extern int ItDelete(IntPtr itab);

		private readonly RFCFunction function;
		private readonly List<IntPtr> allocations = new List<IntPtr>();

		internal ClassicClientFunction(RFCFunction function)
		{
			this.function = function ?? throw new ArgumentNullException(nameof(function));
		}

		/// <summary>Type code of the classic library; deep values travel as bytes.</summary>
		private static uint ToClassicType(RFCTYPE type) => type switch
		{
			RFCTYPE.CHAR => 0,
			RFCTYPE.DATE => 1,
			RFCTYPE.BCD => 2,
			RFCTYPE.TIME => 3,
			RFCTYPE.NUM => 6,
			RFCTYPE.FLOAT => 7,
			RFCTYPE.INT => 8,
			RFCTYPE.INT2 => 9,
			RFCTYPE.INT1 => 10,
			_ => 4,
		};

		private IntPtr Allocate(int size)
		{
			var memory = Marshal.AllocHGlobal(Math.Max(1, size));
			this.allocations.Add(memory);
			return memory;
		}

		private RFC_PARAMETER[] MakeParameters(RFCParameterCollection parameters, bool write, SAPEncodingInfo encoding)
		{
			var result = new List<RFC_PARAMETER>();
			foreach (var parameter in parameters)
			{
				if (write && !parameter.IsSupplied)
				{
					continue;
				}

				var buffer = Allocate(parameter.Length);
				if (write)
				{
					unsafe
					{
						((IRfcSerializable)parameter).Write(new RfcWriter((byte*)buffer, encoding));
					}
				}

				result.Add(new RFC_PARAMETER
				{
					name = Marshal.StringToHGlobalUni(parameter.Name),
					nlen = (uint)parameter.Name.Length,
					type = ToClassicType(parameter.Type),
					leng = (uint)parameter.Length,
					addr = buffer,
				});
				this.allocations.Add(result[result.Count - 1].name);
			}

			result.Add(default);
			return result.ToArray();
		}

		private static unsafe void ReadParameters(RFCParameterCollection parameters, RFC_PARAMETER[] buffers, SAPEncodingInfo encoding)
		{
			for (int i = 0; i < parameters.Count; i++)
			{
				((IRfcSerializable)parameters[i]).Read(RfcReader.Create((byte*)buffers[i].addr, encoding));
			}
		}

		private unsafe RFC_TABLE[] MakeTables(SAPEncodingInfo encoding)
		{
			var result = new List<RFC_TABLE>();
			foreach (var table in this.function.Tables)
			{
				var rowLength = table.Columns.RowLength;
				var itab = ItCreate(table.Name, (uint)rowLength, 0, 0);
				for (int i = 0; i < table.RowCount; i++)
				{
					((IRfcSerializable)table).Write(new RfcWriter((byte*)ItAppLine(itab), encoding), i);
				}

				var name = Marshal.StringToHGlobalUni(table.Name);
				this.allocations.Add(name);
				result.Add(new RFC_TABLE { name = name, nlen = (uint)table.Name.Length, type = 4, leng = (uint)rowLength, ithandle = itab });
			}

			result.Add(default);
			return result.ToArray();
		}

		private unsafe void ReadTables(RFC_TABLE[] tables, SAPEncodingInfo encoding)
		{
			for (int t = 0; t < this.function.Tables.Count; t++)
			{
				var table = this.function.Tables[t];
				table.Rows.Clear();
				var count = ItFill(tables[t].ithandle);
				for (uint i = 0; i < count; i++)
				{
					((IRfcSerializable)table).Read(RfcReader.Create((byte*)ItGetLine(tables[t].ithandle, i + 1), encoding), (int)i);
				}
			}
		}

		/// <summary>
		/// Calls the function and reads the results back; with a transaction id the call is a transactional
		/// one and returns nothing.
		/// </summary>
		internal void Execute(string tid)
		{
			var connection = (R3Connection)this.function.Connection;
			var client = (ClassicClient)connection.implementation;
			var encoding = connection.SAPEncodingInfo;
			this.function.Exports.Align(encoding.TwoBytesPerCharacter);
			this.function.Imports.Align(encoding.TwoBytesPerCharacter);
			this.function.Changings.Align(encoding.TwoBytesPerCharacter);
			this.function.Tables.Align(encoding.TwoBytesPerCharacter);
			RFC_TABLE[] tables = null;
			try
			{
				var exporting = MakeParameters(this.function.Exports, true, encoding);
				var importing = MakeParameters(this.function.Imports, false, encoding);
				var changing = MakeParameters(this.function.Changings, true, encoding);
				tables = MakeTables(encoding);
				this.function.LogPreExecute();
				if (tid != null)
				{
					if (0 != RfcIndirectCallEx(client.Handle, this.function.Name, exporting, importing, changing, tables, tid))
					{
						throw ClassicClient.LastError();
					}

					return;
				}

				var rc = RfcCallReceiveEx(client.Handle, this.function.Name, exporting, importing, changing, tables, out var exception);
				if (0 != rc)
				{
					var abapException = exception == IntPtr.Zero ? null : Marshal.PtrToStringUni(exception);
					if (!string.IsNullOrEmpty(abapException))
					{
						throw new ABAPProgramException(abapException, abapException);
					}

					throw ClassicClient.LastError();
				}

				ReadParameters(this.function.Imports, importing, encoding);
				ReadParameters(this.function.Changings, changing, encoding);
				ReadTables(tables, encoding);
				this.function.LogPostExecute();
			}
			finally
			{
				if (tables != null)
				{
					foreach (var table in tables)
					{
						if (table.ithandle != IntPtr.Zero)
						{
							ItDelete(table.ithandle);
						}
					}
				}

				foreach (var memory in this.allocations)
				{
					Marshal.FreeHGlobal(memory);
				}

				this.allocations.Clear();
			}
		}
	}
}
