using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ERPConnect.NW
{
	/// <summary>
	/// Wrapper of SAP's NetWeaver RFC library (sapnwrfc). Each call checks the return code and turns a failure
	/// into the matching <see cref="ERPException"/>. Where the library is not installed, the first call throws
	/// <see cref="DllNotFoundException"/>.
	/// </summary>
	internal static class NwApi
	{
		private const string Library = "sapnwrfc";

		#region native

		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcOpenConnection(RFC_CONNECTION_PARAMETER[] connectionParams, uint paramCount, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcCloseConnection(IntPtr rfcHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetConnectionAttributes(IntPtr rfcHandle, out RFC_ATTRIBUTES attr, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetTraceDir(string traceDir, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcLoadCryptoLibrary(string pathToLibrary, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetPartnerSSOTicket(IntPtr rfcHandle, char[] ssoTicket, ref uint length, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcCreateTransaction(IntPtr rfcHandle, byte[] tid, string queueName, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcInvokeInTransaction(IntPtr tHandle, IntPtr funcHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSubmitTransaction(IntPtr tHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcConfirmTransaction(IntPtr tHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcDestroyTransaction(IntPtr tHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcCreateFunctionDesc(string name, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcAddParameter(IntPtr funcDesc, ref RFC_PARAMETER_DESC paramDescr, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcDestroyFunctionDesc(IntPtr funcDesc, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcCreateTypeDesc(string name, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcAddTypeField(IntPtr typeHandle, ref RFC_FIELD_DESC fieldDescr, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetTypeLength(IntPtr typeHandle, uint nucByteLength, uint ucByteLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcCreateFunction(IntPtr funcDescHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcDestroyFunction(IntPtr funcHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcInvoke(IntPtr rfcHandle, IntPtr funcHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcDescribeFunction(IntPtr funcHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetFunctionName(IntPtr funcDesc, char[] bufferForName, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcInstallServerFunction(string sysId, IntPtr funcDescHandle, RFC_SERVER_FUNCTION serverFunction, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcInstallGenericServerFunction(RFC_SERVER_FUNCTION serverFunction, RFC_FUNC_DESC_CALLBACK funcDescProvider, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetParameterActive(IntPtr funcHandle, string paramName, int isActive, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetString(IntPtr dataHandle, string name, string value, uint valueLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetStringLength(IntPtr dataHandle, string name, out uint stringLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetString(IntPtr dataHandle, string name, char[] stringBuffer, uint bufferLength, out uint stringLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetInt(IntPtr dataHandle, string name, int value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetInt1(IntPtr dataHandle, string name, byte value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetInt2(IntPtr dataHandle, string name, short value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetInt8(IntPtr dataHandle, string name, long value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetFloat(IntPtr dataHandle, string name, double value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetBytes(IntPtr dataHandle, string name, byte[] value, uint valueLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcSetXString(IntPtr dataHandle, string name, byte[] value, uint valueLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetInt(IntPtr dataHandle, string name, out int value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetInt1(IntPtr dataHandle, string name, out byte value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetInt2(IntPtr dataHandle, string name, out short value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetInt8(IntPtr dataHandle, string name, out long value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetFloat(IntPtr dataHandle, string name, out double value, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetBytes(IntPtr dataHandle, string name, byte[] byteBuffer, uint bufferLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetXString(IntPtr dataHandle, string name, byte[] byteBuffer, uint bufferLength, out uint xstringLength, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetStructure(IntPtr dataHandle, string name, out IntPtr structHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetTable(IntPtr dataHandle, string name, out IntPtr tableHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcGetRowCount(IntPtr tableHandle, out uint rowCount, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcMoveTo(IntPtr tableHandle, uint index, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcGetCurrentRow(IntPtr tableHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern IntPtr RfcAppendNewRow(IntPtr tableHandle, out RFC_ERROR_INFO errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern RFC_RC RfcDeleteAllRows(IntPtr tableHandle, out RFC_ERROR_INFO errorInfo);

		#endregion

		/// <summary>
		/// Throws the exception that matches a failed call.
		/// </summary>
		private static void Check(RFC_RC rc, in RFC_ERROR_INFO errorInfo)
		{
			if (RFC_RC.RFC_OK == rc)
			{
				return;
			}

			var message = string.IsNullOrEmpty(errorInfo.message) ? rc.ToString() : errorInfo.message;
			switch (rc)
			{
				case RFC_RC.RFC_ABAP_EXCEPTION:
					throw new ABAPProgramException(message, errorInfo.key);
				case RFC_RC.RFC_ABAP_RUNTIME_FAILURE:
					throw new ABAPRuntimeException(message, errorInfo.key, errorInfo.message);
				case RFC_RC.RFC_LOGON_FAILURE:
					throw new LogonException(message);
				case RFC_RC.RFC_COMMUNICATION_FAILURE:
					throw new CommunicationException(message);
				default:
					throw new ERPException(message, errorInfo.key);
			}
		}

		private static IntPtr Check(IntPtr handle, in RFC_ERROR_INFO errorInfo)
		{
			if (IntPtr.Zero == handle)
			{
				Check(RFC_RC.RFC_OK == errorInfo.code ? RFC_RC.RFC_INVALID_HANDLE : errorInfo.code, errorInfo);
			}

			return handle;
		}

		#region connection

		internal static IntPtr Connect(RFC_CONNECTION_PARAMETER[] parameters)
			=> Check(RfcOpenConnection(parameters, checked((uint)parameters.Length), out var e), e);

		internal static void Disconnect(ref IntPtr handle)
		{
			if (IntPtr.Zero == handle)
			{
				return;
			}

			RfcCloseConnection(handle, out _);
			handle = IntPtr.Zero;
		}

		internal static RFC_ATTRIBUTES GetAttributes(IntPtr handle)
		{
			Check(RfcGetConnectionAttributes(handle, out var attributes, out var e), e);
			return attributes;
		}

		internal static void SetTraceDirectory(string directory)
		{
			if (!string.IsNullOrEmpty(directory))
			{
				Check(RfcSetTraceDir(directory, out var e), e);
			}
		}

		internal static void LoadCryptoLibrary(string path) => Check(RfcLoadCryptoLibrary(path, out var e), e);

		internal static string GetSsoTicket(IntPtr handle)
		{
			uint length = 4096;
			var buffer = new char[length];
			Check(RfcGetPartnerSSOTicket(handle, buffer, ref length, out var e), e);
			return new string(buffer, 0, (int)Math.Min(length, (uint)buffer.Length)).TrimEnd('\0');
		}

		#endregion

		#region transactions

		internal static IntPtr CallTransactional(IntPtr handle, IntPtr function, byte[] tid, string queue)
		{
			var transaction = Check(RfcCreateTransaction(handle, tid, queue, out var e), e);
			Check(RfcInvokeInTransaction(transaction, function, out e), e);
			Check(RfcSubmitTransaction(transaction, out e), e);
			return transaction;
		}

		internal static void ConfirmTransaction(ref IntPtr transaction)
		{
			Check(RfcConfirmTransaction(transaction, out var e), e);
			FreeTransaction(ref transaction);
		}

		internal static void FreeTransaction(ref IntPtr transaction)
		{
			if (IntPtr.Zero == transaction)
			{
				return;
			}

			RfcDestroyTransaction(transaction, out _);
			transaction = IntPtr.Zero;
		}

		#endregion

		#region functions and descriptions

		internal static IntPtr MakeFunctionDescription(string name) => Check(RfcCreateFunctionDesc(name, out var e), e);

		internal static void AddParameter(IntPtr description, RFC_PARAMETER_DESC parameter) => Check(RfcAddParameter(description, ref parameter, out var e), e);

		internal static void FreeFunctionDescription(ref IntPtr description)
		{
			if (IntPtr.Zero == description)
			{
				return;
			}

			RfcDestroyFunctionDesc(description, out _);
			description = IntPtr.Zero;
		}

		private static bool IsCharacterLike(RFCTYPE type) => type == RFCTYPE.CHAR || type == RFCTYPE.NUM || type == RFCTYPE.DATE || type == RFCTYPE.TIME;

		/// <summary>
		/// Byte length of a field in the other layout: character-like fields take two bytes a character in
		/// the Unicode layout and one in the non-Unicode layout; all others keep their length.
		/// </summary>
		internal static int OtherLayoutLength(RFCTYPE type, int length, bool fromUnicode)
			=> !IsCharacterLike(type) ? length : fromUnicode ? length / 2 : checked(length * 2);

		/// <summary>A copy of the columns with the lengths of the other layout, aligned for it.</summary>
		private static RFCTableColumnCollection OtherLayout(RFCTableColumnCollection columns, bool fromUnicode)
		{
			var copy = new RFCTableColumnCollection();
			foreach (var column in columns)
			{
				copy.Add(new RFCTableColumn(column.Name, OtherLayoutLength(column.Type, column.Length, fromUnicode), column.Decimals, column.Type)
				{
					NestedColumns = column.NestedColumns == null ? null : OtherLayout(column.NestedColumns, fromUnicode),
				});
			}

			foreach (var include in columns.Includes)
			{
				copy.Includes.Add(new IncludeStructure(include.FirstElementIndex, include.StructureName) { ElementsCount = include.ElementsCount });
			}

			copy.Align(!fromUnicode);
			return copy;
		}

		/// <summary>
		/// A type description of the columns with both layouts: the non-Unicode one (one byte a character)
		/// and the Unicode one (two bytes a character). <paramref name="unicode"/> tells which layout the
		/// column lengths are given in; columns with no row length yet are aligned for it.
		/// </summary>
		internal static IntPtr MakeTypeDescription(string name, RFCTableColumnCollection columns, bool unicode)
		{
			if (0 == columns.RowLength)
			{
				columns.Align(unicode);
			}

			var other = OtherLayout(columns, unicode);
			var uc = unicode ? columns : other;
			var nuc = unicode ? other : columns;
			var type = Check(RfcCreateTypeDesc(string.IsNullOrEmpty(name) ? "STRUCT" : name, out var e), e);
			for (int i = 0; i < columns.Count; i++)
			{
				var column = columns[i];
				var field = new RFC_FIELD_DESC
				{
					name = column.Name,
					type = column.NestedColumns != null && column.Type != RFCTYPE.ITAB ? RFCTYPE.STRUCTURE : column.Type,
					nucLength = (uint)nuc[i].Length,
					nucOffset = (uint)nuc[i].Offset,
					ucLength = (uint)uc[i].Length,
					ucOffset = (uint)uc[i].Offset,
					decimals = (uint)column.Decimals,
					typeDescHandle = column.NestedColumns == null ? IntPtr.Zero : MakeTypeDescription(column.Name, column.NestedColumns, unicode),
				};
				Check(RfcAddTypeField(type, ref field, out e), e);
			}

			Check(RfcSetTypeLength(type, (uint)nuc.RowLength, (uint)uc.RowLength, out e), e);
			return type;
		}

		internal static IntPtr MakeFunction(IntPtr description) => Check(RfcCreateFunction(description, out var e), e);

		internal static void FreeFunction(ref IntPtr function)
		{
			if (IntPtr.Zero == function)
			{
				return;
			}

			RfcDestroyFunction(function, out _);
			function = IntPtr.Zero;
		}

		internal static void CallFunction(IntPtr handle, IntPtr function) => Check(RfcInvoke(handle, function, out var e), e);

		internal static IntPtr DescribeFunction(IntPtr function) => Check(RfcDescribeFunction(function, out var e), e);

		internal static string GetFunctionName(IntPtr description)
		{
			var buffer = new char[31];
			Check(RfcGetFunctionName(description, buffer, out var e), e);
			return new string(buffer).TrimEnd('\0');
		}

		internal static void InstallServerFunction(IntPtr description, RFC_SERVER_FUNCTION function)
			=> Check(RfcInstallServerFunction(null, description, function, out var e), e);

		internal static void SetServerFunction(RFC_SERVER_FUNCTION function, RFC_FUNC_DESC_CALLBACK descriptionProvider)
			=> Check(RfcInstallGenericServerFunction(function, descriptionProvider, out var e), e);

		#endregion

		#region values

		internal static void SetValues(IntPtr function, NwParameterSet values)
		{
			foreach (var parameter in values.Parameters)
			{
				if (!parameter.IsSupplied)
				{
					Check(RfcSetParameterActive(function, parameter.Name, 0, out var e), e);
					continue;
				}

				SetValue(function, parameter.Name, parameter.Type, parameter.ParamValue);
			}

			AppendValues(function, values);
		}

		internal static void GetValues(IntPtr function, NwParameterSet values)
		{
			foreach (var parameter in values.Parameters)
			{
				parameter.SetValueInternal(GetValue(function, parameter.Name, parameter.Type, parameter.Length, parameter.ParamValue));
			}
		}

		internal static void GetValues(IntPtr function, NwParameterSet values, SAPEncodingInfo encoding)
		{
			GetValues(function, values);
			foreach (var table in values.Tables)
			{
				Check(RfcGetTable(function, table.Name, out var tableHandle, out var e), e);
				ReadRows(tableHandle, table);
			}
		}

		internal static void DeleteAllRows(IntPtr function, NwParameterSet values)
		{
			foreach (var table in values.Tables)
			{
				Check(RfcGetTable(function, table.Name, out var tableHandle, out var e), e);
				Check(RfcDeleteAllRows(tableHandle, out e), e);
			}
		}

		internal static void AppendValues(IntPtr function, NwParameterSet values)
		{
			foreach (var table in values.Tables)
			{
				Check(RfcGetTable(function, table.Name, out var tableHandle, out var e), e);
				AppendRows(tableHandle, table);
			}
		}

		private static void AppendRows(IntPtr tableHandle, RFCTable table)
		{
			foreach (var row in table.Rows)
			{
				var rowHandle = Check(RfcAppendNewRow(tableHandle, out var e), e);
				SetFields(rowHandle, row);
			}
		}

		private static void ReadRows(IntPtr tableHandle, RFCTable table)
		{
			table.Rows.Clear();
			Check(RfcGetRowCount(tableHandle, out var count, out var e), e);
			for (uint i = 0; i < count; i++)
			{
				Check(RfcMoveTo(tableHandle, i, out e), e);
				var rowHandle = Check(RfcGetCurrentRow(tableHandle, out e), e);
				GetFields(rowHandle, table.Rows.Add());
			}
		}

		private static void SetFields(IntPtr container, RFCStructure structure)
		{
			for (int i = 0; i < structure.Columns.Count; i++)
			{
				var column = structure.Columns[i];
				SetValue(container, column.Name, column.Type, structure[i]);
			}
		}

		private static void GetFields(IntPtr container, RFCStructure structure)
		{
			for (int i = 0; i < structure.Columns.Count; i++)
			{
				var column = structure.Columns[i];
				structure[i] = GetValue(container, column.Name, column.Type, column.Length, structure[i]);
			}
		}

		private static void SetValue(IntPtr container, string name, RFCTYPE type, object value)
		{
			RFC_ERROR_INFO e;
			switch (value)
			{
				case RFCStructure structure:
					Check(RfcGetStructure(container, name, out var structHandle, out e), e);
					SetFields(structHandle, structure);
					return;
				case RFCTable table:
					Check(RfcGetTable(container, name, out var tableHandle, out e), e);
					AppendRows(tableHandle, table);
					return;
			}

			switch (type)
			{
				case RFCTYPE.INT: Check(RfcSetInt(container, name, Convert.ToInt32(value, CultureInfo.InvariantCulture), out e), e); break;
				case RFCTYPE.INT1: Check(RfcSetInt1(container, name, Convert.ToByte(value, CultureInfo.InvariantCulture), out e), e); break;
				case RFCTYPE.INT2: Check(RfcSetInt2(container, name, Convert.ToInt16(value, CultureInfo.InvariantCulture), out e), e); break;
				case RFCTYPE.INT8: Check(RfcSetInt8(container, name, Convert.ToInt64(value, CultureInfo.InvariantCulture), out e), e); break;
				case RFCTYPE.FLOAT: Check(RfcSetFloat(container, name, Convert.ToDouble(value, CultureInfo.InvariantCulture), out e), e); break;
				case RFCTYPE.BYTE:
				case RFCTYPE.DECF16:
				case RFCTYPE.DECF34:
					{
						var bytes = (byte[])value;
						Check(RfcSetBytes(container, name, bytes, (uint)bytes.Length, out e), e);
						break;
					}

				case RFCTYPE.XSTRING:
					{
						var bytes = (byte[])value;
						Check(RfcSetXString(container, name, bytes, (uint)bytes.Length, out e), e);
						break;
					}

				default:
					{
						var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
						Check(RfcSetString(container, name, text, (uint)text.Length, out e), e);
						break;
					}
			}
		}

		private static object GetValue(IntPtr container, string name, RFCTYPE type, int length, object current)
		{
			RFC_ERROR_INFO e;
			switch (current)
			{
				case RFCStructure structure:
					Check(RfcGetStructure(container, name, out var structHandle, out e), e);
					GetFields(structHandle, structure);
					return structure;
				case RFCTable table:
					Check(RfcGetTable(container, name, out var tableHandle, out e), e);
					ReadRows(tableHandle, table);
					return table;
			}

			switch (type)
			{
				case RFCTYPE.INT: { Check(RfcGetInt(container, name, out var v, out e), e); return v; }
				case RFCTYPE.INT1: { Check(RfcGetInt1(container, name, out var v, out e), e); return v; }
				case RFCTYPE.INT2: { Check(RfcGetInt2(container, name, out var v, out e), e); return v; }
				case RFCTYPE.INT8: { Check(RfcGetInt8(container, name, out var v, out e), e); return v; }
				case RFCTYPE.FLOAT: { Check(RfcGetFloat(container, name, out var v, out e), e); return v; }
				case RFCTYPE.BYTE:
				case RFCTYPE.DECF16:
				case RFCTYPE.DECF34:
					{
						var size = type == RFCTYPE.DECF16 ? 8 : type == RFCTYPE.DECF34 ? 16 : length;
						var buffer = new byte[size];
						Check(RfcGetBytes(container, name, buffer, (uint)size, out e), e);
						return buffer;
					}

				case RFCTYPE.XSTRING:
					{
						var buffer = new byte[0];
						var rc = RfcGetXString(container, name, buffer, 0, out var xlength, out e);
						if (RFC_RC.RFC_OK != rc && 0 < xlength)
						{
							buffer = new byte[xlength];
							rc = RfcGetXString(container, name, buffer, xlength, out xlength, out e);
						}

						Check(rc, e);
						return buffer;
					}

				default:
					{
						Check(RfcGetStringLength(container, name, out var textLength, out e), e);
						var buffer = new char[textLength + 1];
						Check(RfcGetString(container, name, buffer, (uint)buffer.Length, out textLength, out e), e);
						var text = new string(buffer, 0, (int)textLength);
						switch (type)
						{
							case RFCTYPE.BCD: return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
							case RFCTYPE.UTCLONG: return AbapTimestamp.Parse(text.Length == 27 ? text.Substring(0, 10) + " " + text.Substring(11) : text);
							case RFCTYPE.CHAR: return text.TrimEnd();
							default: return text;
						}
					}
			}
		}

		#endregion
	}
}
